// Stand-in for Unity's UnityEngine.EventSystems (events are delivered by EngineHost.pointerDown/pointerUp/click).
namespace UnityEngine.EventSystems {
  public abstract partial class UIBehaviour : MonoBehaviour {
    protected virtual void Awake() { }
    protected virtual void OnEnable() { }
    protected virtual void OnRectTransformDimensionsChange() { }
  }

  public partial class PointerEventData { }

  public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
  public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
  public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}
