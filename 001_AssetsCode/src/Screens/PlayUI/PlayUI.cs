/*
 * Builds the in-game HUD for the play screen and drives its pause flow. PlayUI only holds the
 * editor-set references; the nested Init wires them up. Init creates the restart, pause and home
 * buttons. It shows or hides action graphics from the actions-enabled and controller-connected
 * streams, and styles trick animations and plays them from car events. It also switches a static
 * pause state, a zero time-scale multiplier and tweened panel animations. PlayUIButton merges
 * pointer events from several game objects with controller actions polled each frame into down, up
 * and click streams. Every subscription is made with subscribeWhileAlive on the backing game
 * object.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using AdvancedInspector;
using Assets.Code.Screens.Bindings;
using Assets.Code.Sounds;
using Assets.Code.Utils;
using com.beltelor.LORVARELGame.Components.Controller;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.gradient;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.unity_serialization;
using com.beltelor.LORVARELLib.Utilities;
using DG.Tweening;
using InControl;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.PlayUI {
  public class PlayUI : MonoBehaviour {
    #region Editor bound properties

    /// <summary>
    /// Optional binding: when it holds no value, Init skips all trick styling and car
    /// subscriptions.
    /// </summary>
    [SerializeField, NotNull] TricksBindingOption tricksBindingOpt;

    [SerializeField, NotNull] UIClickForwarder pauseButton;

    /// <summary>
    /// Each image is enabled only while actions are enabled and a controller is connected; the game
    /// objects below follow just the actions flag.
    /// </summary>
    [SerializeField, NotNull, Help(HelpType.Info,
       "Game objects that are shown when actions are on and controller is connected.")]
    Image[] controllerActionImages;

    [SerializeField, NotNull, Help(HelpType.Info,
       "Game objects that are shown when actions are on.")]
    GameObject[] actionGOs;

    #endregion

    public enum PauseState : byte { PLAYING, PAUSED }

    public class Init {
      /// <summary>
      /// Static, so every Init instance reads and writes the same pause state, and a value left at
      /// PAUSED is still there for the next Init.
      /// </summary>
      protected static readonly RxRef<PauseState> _pauseState =
        new RxRef<PauseState>(PauseState.PLAYING);

      /// <summary>
      /// Default input for this base class is DriveMode.Nothing with 0; subclasses can override
      /// carInput to supply real input.
      /// </summary>
      protected PlayScreen.CarInput _carInput = new PlayScreen.CarInput(BaseCar.DriveMode.Nothing, 0); 
      public readonly PlayUI backing;

      public virtual PlayScreen.CarInput carInput => _carInput;
      public virtual PlayUIButton restart { get; }
      protected PlayUIButton _home; 
      public PlayUIButton home => _home;
      protected PlayUIButton pausePlayUIButton;
      public IRxVal<PauseState> pauseState => _pauseState;
      public GameObject pauseButtonGO => backing.pauseButton.gameObject;
      readonly PausePanelBinding pausePanel;
      /// <summary>
      /// Alpha and position are read once, while they still hold the editor values, and serve as
      /// the fully open target of the pause animation.
      /// </summary>
      readonly float pauseTintAlpha;
      readonly Vector3 pausePanelPos;
      /// <summary>
      /// Zero-factor multiplier: pause switches it on and resume switches it off, after the close
      /// animation when animated.
      /// </summary>
      readonly TimeScaleMultiplier stopTime = TimeScaleMultiplier.a(0);

      public Init(
        PlayUI backing, BaseCar car, UnityOptionGraphicStyle graphicStyleOpt,
        PausePanelBinding pausePanel, IRxVal<bool> actionsEnabled 
      ) {
        this.backing = backing;
        this.pausePanel = pausePanel;

        // The panel starts hidden; hiding it does not change the tint alpha or panel position
        // captured below.
        pausePanel.gameObject.SetActive(false);

        pauseTintAlpha = pausePanel.tint.color.a;
        pausePanelPos = pausePanel.panel.position;

        // In the zipped tuple, _1 is the actions flag and _2 is the controller connection, so both
        // must be true for the images to show.
        actionsEnabled
          .zip(ControllerIsConnected.isConnected)
          .subscribeWhileAlive(backing.gameObject, t => {
            foreach (var controllerImage in backing.controllerActionImages) {
              controllerImage.enabled = t._1 && t._2;
            }
          });

        actionsEnabled.subscribeWhileAlive(backing.gameObject, enabled => {
          foreach (var go in backing.actionGOs) {
            go.SetActive(enabled);
          }
        });

        restart = new PlayUIButton(
          backing, new[] { pausePanel.restart.gameObject }, new[] { InputController.playerActions.reset }
        );

        // Back and start both toggle pause; since onClick fires on controller release, the toggle
        // happens when the key is let go.
        pausePlayUIButton = new PlayUIButton(
          backing, new[] { backing.pauseButton.gameObject },
          new[] { InputController.playerActions.back, InputController.playerActions.start }
        );
        pausePlayUIButton.onClick.subscribeWhileAlive(backing.gameObject, _ => togglePause());

        // Home gets an empty action list, so only a pointer click on the panel's home button can
        // trigger it.
        _home = new PlayUIButton( 
          backing, new[] { pausePanel.home.gameObject }, new List<PlayerAction>()
        );

        // The close button is optional: without one an empty stream stands in. Its clicks are
        // merged with the resume button and a click on the tint, and all three resume with
        // animation.
        pausePanel.close.value.fold(
          () => Observable<Unit>.empty, close => close.onClick
        ).joinAll(new[] {
            pausePanel.resume.onClick,
            pausePanel.tint.uiClick()
          })
          .subscribeWhileAlive(backing.gameObject, _ => resume(animate: true));

        // Restart and home leave the screen at once, so they resume without the animation. Home
        // resumes when the play screen is left (PlayScreen.Init.Dispose), after the screen has heard it.
        restart.onClick
          .subscribeWhileAlive(backing.gameObject, _ => resume(animate: false));

        foreach (var tricks in backing.tricksBindingOpt.value) {
          // Tricks
          if (graphicStyleOpt.value.isSome) {
            var color = graphicStyleOpt.value.get;
            styleGameObjectWithGradientAndOutline(tricks.backFlipAnim.iconAnim.gameObject, color);
            styleGameObjectWithGradientAndOutline(tricks.backFlipAnim.textGraphic.gameObject, color);
            styleGameObjectWithGradientAndOutline(tricks.frontFlipAnim.iconAnim.gameObject, color);
            styleGameObjectWithGradientAndOutline(tricks.frontFlipAnim.textGraphic.gameObject, color);
            styleGameObjectWithGradientAndOutline(tricks.wheelieAnim.gameObject, color);

            // Only cars with wheels provide flip and wheelie streams; for other car types the
            // tricks are styled but never played.
            foreach (var carWithWheels in F.opt(car as BaseCarWithWheels)) {
              carWithWheels.flipPerformed
                .subscribeWhileAlive(backing.gameObject, t => {
                  // The first tuple element chooses the animation: true plays the back flip, false
                  // the front flip.
                  var facingBack = t._1;
                  if (facingBack) {
                    tricks.backFlipAnim.runAnimations();
                    tricks.backFlipSound.playIfSet();
                  } else {
                    tricks.frontFlipAnim.runAnimations();
                    tricks.frontFlipSound.playIfSet();
                  }
                });

              carWithWheels.wheelieState
                .subscribeWhileAlive(backing.gameObject, state => {
                  // The BACK and FRONT states both show the wheelie animation, restart it from its
                  // start and play the sound. Any other state hides it.
                  if (state == BaseCar.WheelieState.BACK || state == BaseCar.WheelieState.FRONT) {
                    tricks.wheelieAnim.gameObject.SetActive(true);
                    tricks.wheelieAnim.DORestart();
                    tricks.wheelieSound.playIfSet();
                  }
                  else {
                    tricks.wheelieAnim.gameObject.SetActive(false);
                  }
                });
            }
          }
          else {
            tricks.container.SetActive(false);
          }
        }
      }

      /// <summary>
      /// EnsureComponent reuses or adds each effect. The gradient runs from graphicColor at the top
      /// to gradientColor at the bottom, and the outline draws 20 copies offset by 5 units in the
      /// style's outline color.
      /// </summary>
      static void styleGameObjectWithGradientAndOutline(GameObject go, GraphicStyle tricksGraphicsStyle) {
        var gradient = go.EnsureComponent<GradientMultiply>();
        gradient.topColor = tricksGraphicsStyle.graphicColor;
        gradient.bottomColor = tricksGraphicsStyle.gradientColor;

        var outline = go.EnsureComponent<SuperOutline>();
        outline.effectDistance = new Vector2(5, 5);
        outline.count = 20;
        outline.effectColor = tricksGraphicsStyle.outlineColor;
      }

      /// <summary>
      /// Returns None when the tilt prefab option is empty; otherwise instantiates it under
      /// uiPositionTransform and ties its buttons and controller images to tiltEnabled. Left and
      /// right player actions drive the two sides.
      /// </summary>
      protected static Option<DualButtonModule.Init> createTilt(
        MonoBehaviour backing, DualButtonOption tiltPrefab,
        IRxRef<bool> tiltEnabled, Fn<bool> tiltActive,
        Transform uiPositionTransform
      ) {
        var tiltModule = tiltPrefab.value.map(
          module => {
            var go = UnityEngine.Object.Instantiate(module, uiPositionTransform);
            // Moving it to first sibling makes the UI draw it before, and so behind, the other
            // children.
            go.transform.SetAsFirstSibling();
            return go;
          }
        );

        var tiltInit = tiltModule.fold(
          () => Option<DualButtonModule.Init>.None,
          module => new DualButtonModule.Init(
            backing, module, 
            new[] { InputController.playerActions.left },
            new[] { InputController.playerActions.right },
            tiltActive
          ).some()
        );

        foreach (var init in tiltInit) {
          tiltEnabled
            .zip(ControllerIsConnected.isConnected)
            .subscribeWhileAlive(backing.gameObject, t => {
              foreach (var controllerImage in init.backing.controllerTiltImages) {
                controllerImage.enabled = t._1 && t._2;
              }
            });
        }

        foreach (var init in tiltInit) {
          tiltEnabled.subscribeWhileAlive(
            backing.gameObject, enabled => { init.enableButtons(enabled); }
          );
        }

        return tiltInit;
      }

      /// <summary>
      /// Back input always toggles pause and reports the event as handled, even when the panel is
      /// already open.
      /// </summary>
      public virtual bool handleBack() {
        togglePause();
        return true;
      }

      public virtual void completedLevel(float totalTime) { }

      void togglePause() {
        // Resuming from here always animates; only restart and home resume instantly.
        if (_pauseState.value == PauseState.PAUSED) resume(animate: true);
        else if (_pauseState.value == PauseState.PLAYING) pause();
      }

      void pause() {
        // The guard makes a second pause while paused do nothing, so the open animation is not
        // restarted.
        if (_pauseState.value == PauseState.PLAYING) {
          _pauseState.value = PauseState.PAUSED;
          stopTime.active = true;

          pausePanel.gameObject.SetActive(true);
          animatePause(true, F.none<Action>());
        }
      }

      public void resume(bool animate) {
        if (_pauseState.value == PauseState.PAUSED) {
          // The state switches to PLAYING before the animation ends, so a second resume during the
          // close animation does nothing; a pause then stops the close (animatePause).
          _pauseState.value = PauseState.PLAYING;

          if (animate) {
            // Time stays stopped for the whole 0.2 s close and restarts only when the scale tween
            // completes.
            animatePause(false, F.some<Action>(() => stopTime.active = false));
          } else {
            // Without animation the panel disappears at once and time resumes in the same call.
            pausePanel.gameObject.SetActive(false);
            stopTime.active = false;
          }
        }
      }

      void animatePause(bool animateIn, Option<Action> onAnimationComplete) {
        // A close still running when pause is pressed again is killed, so it can't hide the panel
        // or restart time later.
        pausePanel.tint.DOKill();
        pausePanel.panel.DOKill();
        pausePanel.gameObject.SetActive(true);
        // The pause button's position is where the panel flies out from on open and back to on
        // close.
        var pausePos = backing.pauseButton.transform.position;

        pausePanel.tint.gameObject.SetActive(true);
        // The tint is set to its start alpha, then fades over 0.15 s; SetUpdate(true) makes every
        // tween here ignore Unity's time scale, so they run while time is stopped.
        pausePanel.tint.applyAlpha(animateIn ? 0 : pauseTintAlpha);
        pausePanel.tint.DOFade(animateIn ? pauseTintAlpha : 0, 0.15f)
          .SetUpdate(true)
          .OnComplete(() => pausePanel.tint.gameObject.SetActive(animateIn));

        // Open moves from the pause button to the stored position in 0.2 s; close reverses the
        // path.
        pausePanel.panel.transform.position = animateIn ? pausePos : pausePanelPos;
        pausePanel.panel.transform.DOMove(animateIn ? pausePanelPos : pausePos, 0.2f)
          .SetUpdate(true)
          .SetEase(Ease.InOutQuad);

        // The scale tween (0 to 1 on open) is the longest at 0.2 s, so its OnComplete hides the
        // panel after a close and then runs the caller's callback.
        pausePanel.panel.localScale = animateIn ? Vector3.zero : Vector3.one;
        pausePanel.panel.DOScale(animateIn ? 1f : 0, 0.2f)
          .SetUpdate(true)
          .SetEase(Ease.InOutQuad)
          .OnComplete(() => {
            if (!animateIn) pausePanel.gameObject.SetActive(false);
            foreach (var action in onAnimationComplete) action();
          });
      }
    }

    /// <summary> Small wrapper class for actual on-screen button with multiple sensors. </summary>
    public class PlayUIButton {
      /// <summary>
      /// Each object may lack the scale or rotation effect, so both lists hold an Option per object
      /// in the order of objects.
      /// </summary>
      readonly ImmutableList<Option<UIDownScaleWithSound>> uiDownScales;
      readonly ImmutableList<Option<UIRotation>> uiRotations;
      readonly ImmutableList<UIDownUpForwarder> downUpForwarders;
      readonly Fn<bool> isActive;
      public readonly IObservable<Unit> onUp;
      public readonly IObservable<Unit> onDown;
      public readonly IObservable<Unit> onClick;
      public IList<PlayerAction> actions;
      /// <summary>
      /// Last polled controller state; transitions are detected against it, so holding a key emits
      /// one down and one up.
      /// </summary>
      bool isControllerDown;

      public PlayUIButton(
        MonoBehaviour mono, ICollection<GameObject> objects, IList<PlayerAction> actions,
        IList<Fn<bool>> others = null, Fn<bool> isActive = null
      ) {
        this.actions = actions;
        // With no predicate given the button is always active.
        isActive = isActive ?? (() => true);
        this.isActive = isActive;
        others = others ?? ImmutableList<Fn<bool>>.Empty;

        var onControllerUp = new Subject<Unit>();
        var onControllerDown = new Subject<Unit>();

        downUpForwarders = 
          objects.Select(go => { return go.EnsureComponent<UIDownUpForwarder>(); })
            .ToImmutableList();

        // Downs and clicks are dropped while inactive; ups are not filtered, so a release is still
        // reported after the button turns inactive.
        var downs = 
          downUpForwarders.Select(forwarder => forwarder.onDown).ToList()
            .joinAll().filter(_ => isActive());
        var ups = downUpForwarders.Select(forwarder => forwarder.onUp).ToList().joinAll();
        var clicks =
          objects.Select(go => go.EnsureComponent<UIClickForwarder>().onClick).ToList()
            .joinAll().filter(_ => isActive());

        uiDownScales = objects
          .Select(go => F.opt(go.GetComponent<UIDownScaleWithSound>()))
          .ToImmutableList();

        uiRotations = objects.Select(go => F.opt(go.GetComponent<UIRotation>())).ToImmutableList();

        // Controller releases feed both onUp and onClick, so a controller press counts as a click
        // when it is released.
        onUp = ups.join(onControllerUp);
        onDown = downs.join(onControllerDown);
        onClick = clicks.join(onControllerUp);

        // watch over controller
        ASync.EveryFrame(mono, () => {
          // A key counts as down if any action converts to true or any extra predicate returns
          // true, and only while the button is active. Deactivating while held therefore produces
          // an up on the next frame.
          var keyDown = isActive() && (
                          this.actions.anyGCFree(a => a) ||
                          others.anyGCFree(a => a())
                        );

          if (keyDown) {
            // Down is pushed only on the transition from up; simulateUITouch then mirrors it on
            // the visual effects.
            if (!isControllerDown) {
              onControllerDown.push(F.unit);
              isControllerDown = true;
              simulateUITouch(isControllerDown);
            }
          }
          else {
            if (isControllerDown) {
              onControllerUp.push(F.unit);
              isControllerDown = false;
              simulateUITouch(isControllerDown);
            }
          }

          return true;
        });
      }

      /// <summary>
      /// True when active and either any forwarder reports a pointer down or the controller key is
      /// held.
      /// </summary>
      public bool isDown =>
        isActive() && (
          downUpForwarders.anyGCFree(f => f.isDown) ||
          isControllerDown
        );

      /// <summary>
      /// Makes controller presses look like touches: active-and-enabled scale effects get
      /// pointerDown or pointerUp, and rotation effects follow the down state.
      /// </summary>
      void simulateUITouch(bool isDown) {
        foreach (var scaleOpt in uiDownScales) {
          foreach (var scale in scaleOpt) {
            if (scale.isActiveAndEnabled) {
              if (isDown) scale.pointerDown();
              else scale.pointerUp();
            }
          }
        }

        foreach (var uiRotationOpt in uiRotations) {
          foreach (var uiRotation in uiRotationOpt) {
            if (uiRotation.isActiveAndEnabled) uiRotation.rotate = isDown;
          }
        }
      }
    }
  }
}
