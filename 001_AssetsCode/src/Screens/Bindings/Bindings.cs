/*
 * Unity bindings that the screens fill in the inspector: a pause panel, trick pop-ups with their
 * tweens and sounds, small stars, achievement rows and graphic styles. Only BackflipEffectBinding,
 * SmallStarBinding and AchievementInfoBinding have behavior, and each of them is a single call on
 * its serialized references.
 */
using System;
using Assets.Code.Sounds;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.unity_serialization;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Bindings {
  public class PausePanelBinding : MonoBehaviour {
    /// <summary>Clicking it closes the panel.</summary>
    [NotNull] public Image tint;
    [NotNull] public RectTransform panel;
    [NotNull] public UIClickForwarder restart, home, resume;
    /// <summary>Optional close button.</summary>
    public UIClickForwarderOption close;
  }

  /// <summary>
  /// A serializable concrete form of UnityOption for an optional click forwarder; the tricks and
  /// graphic-style options below follow the same pattern.
  /// </summary>
  [Serializable] public class UIClickForwarderOption : UnityOption<UIClickForwarder> {}

  [Serializable] public class TricksBindingOption : UnityOption<TricksBinding> {}

  [Serializable]
  public class TricksBinding {
    [NotNull] public BackflipEffectBinding backFlipAnim, frontFlipAnim;
    [NotNull] public DOTweenAnimation wheelieAnim;
    public SoundInfo backFlipSound, frontFlipSound, wheelieSound;
    [NotNull] public GameObject container;
  }

  /// <summary>A pop-up: an animated icon and a text.</summary>
  public class BackflipEffectBinding : MonoBehaviour {
    [NotNull] public DOTweenAnimation iconAnim;
    [NotNull] public Graphic textGraphic;

    /// <summary>
    /// Activates the pop-up before collecting tweens, because GetComponentsInChildren skips
    /// inactive objects by default; with that order, the tweens of a hidden pop-up are found and
    /// restarted from the start.
    /// </summary>
    public void runAnimations() {
      gameObject.SetActive(true);
      foreach (var anim in GetComponentsInChildren<DOTweenAnimation>()) anim.DORestart();
    }
  }

  public class SmallStarBinding : MonoBehaviour {
    /// <summary>
    /// setActive toggles only this child, not the star's own object.
    /// </summary>
    [SerializeField, NotNull] GameObject filled;

    /// <summary>Shows the filled star.</summary>
    public void setActive(bool active) => filled.SetActive(active);
  }

  public class AchievementInfoBinding : MonoBehaviour {
    [NotNull] public Text text;
    [NotNull] public GameObject checkActive;
    [SerializeField, NotNull] Image icon;
    /// <summary>One per WorldBinding.AchievementType, in its order.</summary>
    [SerializeField, NotNull] Sprite[] icons;

    /// <summary>
    /// The enum value is used as an array index, so icons needs an entry for every AchievementType
    /// value; a missing entry throws.
    /// </summary>
    public void setIconAchievement(WorldBinding.AchievementType type) => icon.sprite = icons[(int) type];
  }

  [Serializable] public class UnityOptionGraphicStyle : UnityOption<GraphicStyle> {}

  [Serializable]
  public class GraphicStyle {
    public Color graphicColor, gradientColor, outlineColor;
  }
}
