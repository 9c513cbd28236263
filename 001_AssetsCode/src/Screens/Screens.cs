/*
 * Defines what ScreenController switches between and the DefaultScreen base for screens backed by
 * a GameObject. By default, entering activates that object and disabling deactivates it, with no
 * associated scene and the background in use. DefaultScreen also builds the name reported to
 * analytics from its ScreensEnum. The loading cover toggles its object and an observable active
 * flag together.
 */
using System.Text.RegularExpressions;
using Assets.Code.Screens.enums;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens {
  /// <summary>Base of the screen prefabs' bindings.</summary>
  public abstract class ScreenBehaviour : MonoBehaviour {}

  /// <summary>What ScreenController switches between.</summary>
  public interface IUsableScreen {
    GameObject gameObject { get; }
    void onEnter();
    void disable();
    Option<IScreenAssociatedScene> associatedScene { get; }
    bool useBackground { get; }
  }

  /// <summary>Thrown away when left: disposed if IDisposable, its associated scene unloaded.</summary>
  public interface IEphemeralScreen : IUsableScreen {}

  /// <summary>The scene a screen lives in.</summary>
  public interface IScreenAssociatedScene {
    RuntimeSceneRef sceneRef { get; }
  }

  public class ScreenAssociatedScene : IScreenAssociatedScene {
    public RuntimeSceneRef sceneRef { get; }
    public ScreenAssociatedScene(RuntimeSceneRef sceneRef) { this.sceneRef = sceneRef; }
  }

  public abstract class DefaultScreen : IUsableScreen {
    public readonly ScreensEnum screen;
    readonly string nameSuffix;

    protected DefaultScreen(ScreensEnum screen, string nameSuffix = null) {
      this.screen = screen;
      this.nameSuffix = nameSuffix;
    }

    public abstract GameObject gameObject { get; }
    public virtual void onEnter() => gameObject.SetActive(true);
    public virtual void disable() => gameObject.SetActive(false);
    public virtual Option<IScreenAssociatedScene> associatedScene => F.none<IScreenAssociatedScene>();
    public virtual bool useBackground => true;

    /// <summary>The screen's display name ("LevelFinished" gives "Level Finished"), then the suffix.</summary>
    public string analyticsScreenName() {
      // Inserts a space wherever a lowercase letter is followed by an uppercase one, so
      // "WorldSelect" becomes "World Select".
      var name = Regex.Replace(screen.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
      // A null suffix is left off; with the suffix "Ads", "World Select" becomes "World Select
      // Ads".
      return nameSuffix == null ? name : name + " " + nameSuffix;
    }
  }

  /// <summary>Loading overlay.</summary>
  public partial class LoadingCoverBinding : MonoBehaviour {
    public partial class Init {
      readonly LoadingCoverBinding backing;
      readonly IRxRef<bool> _isActive = RxRef.a(false);
      /// <summary>True while a load is running.</summary>
      public IRxVal<bool> isActive => _isActive;

      public Init(LoadingCoverBinding backing) {
        this.backing = backing;
        // The cover starts hidden.
        backing.gameObject.SetActive(false);
      }

      /// <summary>
      /// The bool argument is ignored.
      /// </summary>
      public void startedLoading(bool _) {
        _isActive.value = true;
        backing.gameObject.SetActive(true);
      }

      public void finishedLoading() {
        _isActive.value = false;
        backing.gameObject.SetActive(false);
      }
    }
  }

  public class BackButton : MonoBehaviour {}
}
