// Stand-in for Unity's UnityEngine.EventSystems (events are delivered by EngineHost.pointerDown/pointerUp/click).
namespace UnityEngine.EventSystems {
  public abstract partial class UIBehaviour : MonoBehaviour {
    protected virtual void Awake() { }
    protected virtual void OnEnable() { }
    protected virtual void OnRectTransformDimensionsChange() { }
  }

  public partial class EventSystem : UIBehaviour {
    public static EventSystem current { get; set; }
  }

  public partial class BaseEventData {
    public BaseEventData(EventSystem eventSystem) { }
  }
  public partial class PointerEventData : BaseEventData {
    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    public Vector2 position { get; set; }
    public GameObject pointerPress { get; set; }
  }

  public interface IEventSystemHandler { }
  public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
  public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
  public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
}
