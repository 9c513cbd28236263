// Stand-in for Unity's UnityEngine.UI components (values are stored; nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
  public abstract partial class Graphic : UIBehaviour {
    public static Material defaultGraphicMaterial { get; } = new Material(null);
    public virtual Color color { get; set; } = Color.white;
    public RectTransform rectTransform => (RectTransform)transform;
  }
  public partial class Image : Graphic {
    public Sprite sprite { get; set; }
  }
  public partial class RawImage : Graphic {
    public Texture texture { get; set; }
  }
  public partial class Text : Graphic {
    public virtual string text { get; set; } = "";
  }

  public partial class InputField : UIBehaviour {
    public string text { get; set; } = "";
  }

  public partial class Slider : UIBehaviour {
    float _value;
    /// <summary>
    /// Always clamped to 0 to 1; Unity clamps to minValue..maxValue, which default to 0 and 1.
    /// </summary>
    public float value { get => _value; set => _value = Mathf.Clamp01(value); }
  }

  public abstract partial class BaseMeshEffect : UIBehaviour { }
  public partial class Shadow : BaseMeshEffect {
    public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
    public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
  }
}
