using UnityEngine;
using UnityEngine.UI;

namespace com.beltelor.LORVARELLib.Components.gradient {
  /// <summary>UI mesh effect: multiplies vertex colors from bottomColor at the bottom to topColor at the top.</summary>
  public partial class GradientMultiply : BaseMeshEffect {
    public Color topColor = Color.white;
    public Color bottomColor = Color.white;
  }

  /// <summary>Outline drawn as count copies of the graphic around it, effectDistance away.</summary>
  public partial class SuperOutline : Shadow {
    public int count = 8;
  }
}
