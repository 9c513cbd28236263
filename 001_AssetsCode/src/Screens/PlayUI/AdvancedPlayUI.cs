/*
 * Runs the in-level HUD. It turns touch buttons, controller actions and the accelerometer into one
 * car input value. It mirrors car and level state (perfect run, stars, head hits, flip counts,
 * running time) onto UI elements and tracks two achievements. The nested Init wires all of this in
 * its constructor through reactive subscriptions bound to the component, then starts a per-frame
 * timer coroutine. completedLevel records the final time, and TIME achievements cannot count as
 * met before it is called. DualButtonModule.Init turns a left/right button pair into a tilt of 1,
 * -1 or 0, which is added to the accelerometer tilt.
 */
using com.beltelor.LORVARELGame.Components.Controller;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using System;
using System.Collections;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Sounds;
using com.beltelor.LORVARELLib.unity_serialization;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.PlayUI {
  public class AdvancedPlayUI : PlayUI {
    /// <summary>
    /// Minimum number of seconds between two plays of headHitOther; head hits inside this window
    /// make no sound.
    /// </summary>
    [SerializeField] float headHitSoundDelay;
    /// <summary>
    /// setTilt moves the indicator toward an x of -tilt times this value, so a tilt of 1 aims at
    /// -tiltIndicatorMaxOffset.
    /// </summary>
    [SerializeField] float tiltIndicatorMaxOffset;
    [SerializeField, NotNull] GameObject tiltControlsParent;
    [SerializeField, NotNull] GameObject keyControlsParent;
    [SerializeField, NotNull] GameObject perfectRun;
    [SerializeField, NotNull] RectTransform tiltIndicator;
    [SerializeField, NotNull] BackflipEffectBinding headCrashAnim;
    [SerializeField, NotNull] BackflipEffectBinding starFoundAnim;
    [SerializeField, NotNull] Text timer;
    [SerializeField, NotNull] UIDownUp leftButton;
    [SerializeField, NotNull] UIDownUp rightButton;
    [SerializeField, NotNull] UIDownUp leftButton2;
    [SerializeField, NotNull] UIDownUp rightButton2;
    /// <summary>
    /// Used by index: 0 lights on level completion, 1 and 2 on the two achievements, 3 while the
    /// run is perfect, so at least four entries are needed.
    /// </summary>
    [SerializeField, NotNull] SmallStarBinding[] stars;
    [SerializeField, NotNull] AchievementInfoBinding achievement1;
    [SerializeField, NotNull] AchievementInfoBinding achievement2;
    [SerializeField, NotNull] SoundInfo headHitFirst;
    [SerializeField, NotNull] SoundInfo starCollectSound;
    [SerializeField] SoundInfoOption headHitOther;
    [SerializeField, AdvancedInspector.DontAllowSceneObject] DualButtonOption tiltPrefab;
    [SerializeField] Image[] goControllerImages;

    public class Init : PlayUI.Init {
      readonly AdvancedPlayUI backing;
      readonly PlayScreen.Init.LevelInit playScreen;
      readonly AdvancedCar car;
      readonly WorldBinding.LevelAchievments achievements;
      readonly Option<DualButtonModule.Init> tiltInitOpt;

      /// <summary>
      /// Set only by completedLevel; until then TIME achievements stay unmet.
      /// </summary>
      bool levelCompleted;
      /// <summary>
      /// Read every frame by the accelerometer tilt stream and written by setAccelerometer.
      /// </summary>
      bool useAccelerometer;
      float levelTime;
      readonly IRxRef<Boolean> tiltActive = RxRef.a(false);

      public Init(
        AdvancedPlayUI backing, PlayScreen.Init.LevelInit playScreen, AdvancedCar car, WorldBinding.LevelAchievments achievements, 
        UnityOptionGraphicStyle graphicStyleOpt, PausePanelBinding pausePanel,
        IRxRef<Boolean> goEnabled, IRxRef<bool> tiltEnabled, IRxRef<bool> actionsEnabled
      ) : base(backing, car, graphicStyleOpt, pausePanel, actionsEnabled) {
        this.backing = backing;
        this.playScreen = playScreen;
        this.car = car;
        this.achievements = achievements;

        // Controller go indicator
        goEnabled
          .zip(ControllerIsConnected.isConnected)
          .subscribeWhileAlive(backing.gameObject, 
          t => backing.goControllerImages.forEach(r => r.enabled = t._1 && t._2)
        );
        // Enables or disables the touch components of all four on-screen drive buttons together
        // with goEnabled.
        goEnabled.subscribeWhileAlive(backing.gameObject,
          enabled => {
            backing.leftButton.enabled = enabled;
            backing.rightButton.enabled = enabled;
            backing.leftButton2.enabled = enabled;
            backing.rightButton2.enabled = enabled;
          }
        );
        
        pausePlayUIButton.actions = new[] {
          InputController.playerActions.back,
          InputController.playerActions.start
        };
        // The home button listens to the b action, and the condition passed last is true only
        // while the game is paused.
        _home = new PlayUIButton(backing,
          new[] { pausePanel.home.gameObject },
          new[] { InputController.playerActions.b },
          null,
          () => _pauseState.value == PauseState.PAUSED
        );

        // Two on-screen buttons (one per control layout) plus the right trigger, a and the up key
        // all count as accelerate.
        var accelerateButton = new PlayUIButton(backing,
          new[] { backing.rightButton.gameObject, backing.rightButton2.gameObject },
          new[] {
            InputController.playerActions.rightTrigger,
            InputController.playerActions.a,
            InputController.playerActions.upKey
          },
          null, null
        );
        var brakeButton = new PlayUIButton(backing,
          new[] { backing.leftButton.gameObject, backing.leftButton2.gameObject },
          new[] {
            InputController.playerActions.leftTrigger,
            InputController.playerActions.b,
            InputController.playerActions.downKey
          },
          null, null
        );

        // True from a press of the accelerate (right) buttons until the release.
        var acceleratePressed = accelerateButton.onDown
          .map(_ => true)
          .join(accelerateButton.onUp.map(_ => false))
          .toRxVal(false);

        // The same for the brake (left) buttons.
        var brakePressed =
          brakeButton.onDown
            .map(_ => true)
            .join(brakeButton.onUp.map(_ => false))
            .toRxVal(false);

        // Each frame, negates and doubles the device's x acceleration; for example x = 0.3 gives
        // -0.6. It is 0 while accelerometer controls are off.
        var acceleroTilt = Observable
          .everyFrame
          .map(_ => useAccelerometer ? -Input.acceleration.x * 2f : 0f);

        // The tilt module is created under the key controls parent. When none is created,
        // dualButtonTilt falls back to a constant 0.
        tiltInitOpt = createTilt(backing, 
                                 backing.tiltPrefab,
                                 tiltEnabled, 
                                 () => _pauseState.value != PauseState.PAUSED && tiltEnabled.value, 
                                 backing.keyControlsParent.transform);

        var dualButtonTilt = tiltInitOpt
          .map(i => i.outputRx )
          .getOrElse(RxVal.a(0f));

        // Sums both tilt sources; for example, with the accelerometer off and only the left tilt
        // button held, the result is 1.
        var outputTilt = acceleroTilt
          .zip(dualButtonTilt)
          .map(t => t._1 + t._2)
          .toRxVal(0);

        // Any change to accelerate, brake or tilt rebuilds _carInput, with the drive mode taken
        // from the two pressed flags.
        acceleratePressed.zip(brakePressed, outputTilt).subscribeWhileAlive(backing,
          b => _carInput = new PlayScreen.CarInput(BaseCar.driveMode(b._1, b._2), b._3)
        );
        
        // Every star starts hidden and is lit only when its condition is met.
        foreach (var star in backing.stars) star.setActive(false);
        // Losing the perfect run hides its marker and star 3, then plays the crash animation and
        // the first-head-hit sound.
        car.perfectRun.subscribe(val => {
          backing.perfectRun.SetActive(val);
          backing.stars[3].setActive(val);
          if (val == false) {
            backing.headCrashAnim.runAnimations();
            backing.headHitFirst.playIfSet();
          }
        });
        // Every emitted star count above zero replays the star animation and sound.
        playScreen.achievementStars.subscribeWhileAlive(backing, stars => {
          if (stars > 0) {
            backing.starFoundAnim.runAnimations();
            backing.starCollectSound.playIfSet();
          }
        });

        {
          // Starting at float.MinValue makes the first hit always pass the delay check; the block
          // keeps the variable private to the handler.
          float lastHeadHit = float.MinValue;
          car.headHit.subscribeWhileAlive(backing, _ => {
            // With a delay of 0.5, hits at 1.0 and 1.3 play once and the 1.3 hit is silent; a hit
            // at 1.6 plays again.
            if (Time.time - lastHeadHit > backing.headHitSoundDelay) {
              foreach (var s in backing.headHitOther.value) s.play();
              lastHeadHit = Time.time;
            }
          });
        }
        
        // Subscribed after the input wiring, so the indicator follows the car's reported tilt and
        // not the raw input.
        car.tilt.subscribeWhileAlive(backing, setTilt);
        Settings.accelerometerControls.subscribeWhileAlive(backing, setAccelerometer);

        // Flip counts and collected stars can each change an achievement, so each triggers a full
        // refresh.
        car.backflips.subscribeWhileAlive(backing, _ => refreshAchievements());
        car.frontflips.subscribeWhileAlive(backing, _ => refreshAchievements());
        playScreen.achievementStars.subscribeWhileAlive(backing, _ => refreshAchievements());

        // Runs on backing for as long as that component keeps running coroutines.
        backing.StartCoroutine(ticker());
      }

      void refreshAchievements() {
        refreshAchievement(achievements.achievement1, backing.stars[1], backing.achievement1);
        refreshAchievement(achievements.achievement2, backing.stars[2], backing.achievement2);
      }

      /// <summary>
      /// Works out whether one achievement is met and its label, then shows either the label or the
      /// check mark and lights the matching star. A STAR achievement needs one collected star and
      /// has an empty label. Flip achievements show count over target, for example "3/5". Any other
      /// type throws.
      /// </summary>
      void refreshAchievement(WorldBinding.Achievment achievement, SmallStarBinding star, AchievementInfoBinding view) {
        var achieved = false;
        var text = "";
        switch (achievement.type) {
          case WorldBinding.AchievementType.TIME:
            if (levelCompleted) {
              // The cast truncates, so 59.9 seconds counts as 59 and meets a limit of 59.
              achieved = (int) levelTime <= achievement.value;
            }
            // The label is the formatted time limit, not the elapsed time.
            text = LevelFinishedScreenAdvanced.Init.timeFormat(achievement.value, false);
            break;
          case WorldBinding.AchievementType.STAR:
            achieved = playScreen.achievementStars.value >= 1;
            break;
          case WorldBinding.AchievementType.BACKFLIPS:
            achieved = car.backflips.value >= achievement.value;
            text = $"{car.backflips.value}/{achievement.value}";
            break;
          case WorldBinding.AchievementType.FRONTFLIPS:
            achieved = car.frontflips.value >= achievement.value;
            text = $"{car.frontflips.value}/{achievement.value}";
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
        view.text.text = text;
        view.setIconAchievement(achievement.type);
        view.text.enabled = !achieved;
        view.checkActive.SetActive(achieved);
        star.setActive(achieved);
      }

      /// <summary>
      /// Lights star 0 and re-evaluates both achievements, which is the only point where a TIME
      /// achievement can pass.
      /// </summary>
      public override void completedLevel(float time) {
        levelCompleted = true;
        levelTime = time;
        backing.stars[0].setActive(true);
        refreshAchievements();
      }

      /// <summary>
      /// Never ends on its own; it rewrites the timer text from the level play time once per frame.
      /// </summary>
      IEnumerator ticker() {
        while (true) {
          backing.timer.text = LevelFinishedScreenAdvanced.Init.timeFormat(playScreen.levelPlayTime, true);
          yield return null;
        }
      }

      /// <summary>
      /// Shows the tilt layout when the accelerometer is on and the key layout otherwise.
      /// </summary>
      void setAccelerometer(bool val) {
        useAccelerometer = val;
        backing.tiltControlsParent.SetActive(val);
        backing.keyControlsParent.SetActive(!val);
        tiltActive.value = !val;
      }

      public void setTilt(float tilt) {
        var indicatorPos = backing.tiltIndicator.anchoredPosition;
        // The factor deltaTime*7 closes about 12% of the remaining gap per frame at 60 fps;
        // Mathf.Lerp clamps it to 1 on long frames.
        indicatorPos.x = Mathf.Lerp(indicatorPos.x, -tilt * backing.tiltIndicatorMaxOffset, Time.deltaTime * 7);
        backing.tiltIndicator.anchoredPosition = indicatorPos;
      }
    }
  }

  [Serializable]
  public class BackButtonBinding {
    [NotNull] public BackButton backButton;

    /// <summary>
    /// Shows the back button by activating its game object.
    /// </summary>
    public void enable() => backButton.gameObject.SetActive(true);
  }

  [Serializable]
  public class BackButtonBindingOption : UnityOption<BackButtonBinding> { }

  /// <summary>
  /// Serializable wrapper so an optional tilt module prefab can be assigned in the inspector.
  /// </summary>
  [Serializable]
  public class DualButtonOption : UnityOption<DualButtonModule> { }

  [Serializable]
  public class DualButtonModule : MonoBehaviour {
    [SerializeField, NotNull] UIDownUp leftButton, rightButton;
    [SerializeField, NotNull] GameObject leftButtonVisual, rightButtonVisual;
    [SerializeField, NotNull] public Image leftImage, rightImage;
    public Image[] controllerTiltImages;

    public class Init {
      public readonly IRxVal<float> outputRx;
      public readonly DualButtonModule backing;

      public Init(MonoBehaviour coroutineBehaviour, 
          DualButtonModule backing, 
          System.Collections.Generic.IList<InControl.PlayerAction> leftActions,
          System.Collections.Generic.IList<InControl.PlayerAction> rightActions,
          System.Fn<bool> pauseState) {
        this.backing = backing;
        var leftButton = new PlayUI.PlayUIButton(coroutineBehaviour, new[] {backing.leftButton.gameObject},  
          leftActions, 
          null,
          pauseState
        );
        var rightButton = new PlayUI.PlayUIButton(coroutineBehaviour, new[] {backing.rightButton.gameObject},  
          rightActions, 
          null,
          pauseState
        );
        // The left button gives 1 while held and the right button gives -1, so holding both gives
        // 0.
        var leftButtonPressed = leftButton.onDown
          .map(_ => 1f)
          .join(leftButton.onUp.map(_ => 0f))
          .toRxVal(0);
        var rightButtonPressed = rightButton.onDown
          .map(_ => -1f)
          .join(rightButton.onUp.map(_ => 0f))
          .toRxVal(0);

       outputRx = leftButtonPressed.zip(rightButtonPressed)
          .map(t => t._1 + t._2);
      }

      /// <summary>
      /// Shows or hides only the button visuals; the button components themselves are untouched.
      /// </summary>
      public void enableButtons(bool enabled) {
        backing.leftButtonVisual.SetActive(enabled);
        backing.rightButtonVisual.SetActive(enabled);
      }
    }
  }
}
