// Stand-in for Unity's UnityEngine.UI components (values are stored; nothing is drawn).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
  public abstract partial class Graphic : UIBehaviour {
    public static Material defaultGraphicMaterial { get; } = new Material(null);
    public virtual Color color { get; set; } = Color.white;
    public RectTransform rectTransform => (RectTransform)transform;
  }
  public abstract partial class MaskableGraphic : Graphic { }

  public partial class Image : MaskableGraphic {
    public Sprite sprite { get; set; }
  }
  public partial class RawImage : MaskableGraphic {
    public Texture texture { get; set; }
  }
  public partial class Text : MaskableGraphic {
    public virtual string text { get; set; } = "";
  }

  public partial class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler {
    public bool interactable { get; set; } = true;
    public virtual void OnPointerDown(PointerEventData eventData) { }
    public virtual void OnPointerUp(PointerEventData eventData) { }
  }

  public partial class Button : Selectable, IPointerClickHandler {
    public ButtonClickedEvent onClick = new ButtonClickedEvent();
    public virtual void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
    [System.Serializable] public partial class ButtonClickedEvent : UnityEvent { }
  }

  public partial class InputField : Selectable {
    public string text { get; set; } = "";
  }

  public partial class Slider : Selectable {
    float _value;
    public float minValue { get; set; }
    public float maxValue { get; set; } = 1;
    public float value { get => _value; set => _value = Mathf.Clamp(value, minValue, maxValue); }
  }

  public abstract partial class BaseMeshEffect : UIBehaviour { }
  public partial class Shadow : BaseMeshEffect {
    public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
    public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
  }
}
