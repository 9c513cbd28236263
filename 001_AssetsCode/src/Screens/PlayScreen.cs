/*
 * Runs one level of a world inside the play screen. Entering the screen spawns the level's
 * content, car and play UI. Each physics step then feeds the play UI's input to the car, adds play
 * time, collects stars and checks for the end. PlayScreen forwards Unity's FixedUpdate to Init
 * through the fixedStep delegate, which Init's constructor sets. prepare must come before the
 * screen is entered, because startLevel reads the world and level chosen there. Restart runs
 * startLevel again, and its first step clears everything spawned before. The end pushes a
 * ScreenEventLevelEnded with won or lost, place, time and stars.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Cars;
using Assets.Code.Models;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.LevelFinish;
using Assets.Code.Screens.PlayUI;
using Code.Blocks;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Code.Screens {
  /// <summary>Plays a level of a world: its car, its play UI variant, the time, the stars, won or lost.</summary>
  public partial class PlayScreen : ScreenBehaviour {
    /// <summary>The input that the car's physics step consumes.</summary>
    public struct CarInput {
      public readonly BaseCar.DriveMode driveMode;
      public readonly float tilt;
      public CarInput(BaseCar.DriveMode driveMode, float tilt) { this.driveMode = driveMode; this.tilt = tilt; }
    }

    [SerializeField] PausePanelBinding pausePanel;
    [SerializeField] UnityOptionGraphicStyle graphicStyle;
    /// <summary>The level's camera (the block levels' grid is under it).</summary>
    [SerializeField] Camera levelCamera;
    /// <summary>A car with wheels that stays flipped over this long can't go on (a boat rights itself).</summary>
    [SerializeField] float lostAfterFlippedSeconds = 2;

    /// <summary>
    /// Null until an Init's constructor sets it, so FixedUpdate does nothing before then.
    /// </summary>
    Action fixedStep;
    void FixedUpdate() => fixedStep?.Invoke();

    public partial class Init : DefaultScreen, IEphemeralScreen, IDisposable {
      public partial class LevelInit {
        /// <summary>Achievement stars collected in the level.</summary>
        public readonly IRxRef<int> achievementStars = RxRef.a(0);
        /// <summary>Seconds played in the current level.</summary>
        public float levelPlayTime;
      }

      /// <summary>
      /// Player prefs key: 0 or absent means no level has ended yet. end sets it to 1 on the first
      /// level end, won or lost.
      /// </summary>
      const string FIRST_PLAY_DONE = "firstPlayDone";
      readonly PlayScreen backing;
      readonly IObserver<ScreenEvent> events;
      /// <summary>
      /// Every object spawn creates; Dispose destroys them and clears the list.
      /// </summary>
      readonly List<GameObject> spawned = new List<GameObject>();
      /// <summary>
      /// Stars not yet collected in this run, refilled from the level data on each start.
      /// </summary>
      readonly List<Vector2> starsLeft = new List<Vector2>();
      WorldModel world;
      LevelId levelId;
      WorldBinding.Level levelData;
      bool running;
      /// <summary>
      /// Seconds the car has stayed flipped in a row; any step where it isn't flipped resets this
      /// to 0.
      /// </summary>
      float flippedFor;

      BaseCar car;
      PlayUI.PlayUI.Init playUI;
      LevelInit level;
      readonly Subject<Unit> _levelLoaded = new Subject<Unit>();
      /// <summary>Each level the screen loads (a start or a restart).</summary>
      public IObservable<Unit> levelLoaded => _levelLoaded;

      public Init(PlayScreen backing, IObserver<ScreenEvent> events) : base(ScreensEnum.Play) {
        this.backing = backing;
        this.events = events;
        // Plain assignment, so a second Init built on the same backing would replace this one's
        // step.
        backing.fixedStep = step;
      }

      public override GameObject gameObject => backing.gameObject;

      /// <summary>Chooses the level that showing the screen starts.</summary>
      public void prepare(WorldModel world, LevelId levelId) {
        this.world = world;
        this.levelId = levelId;
      }

      public override void onEnter() {
        base.onEnter();
        startLevel();
      }

      public bool handleBack() => playUI != null && playUI.handleBack();

      /// <summary>
      /// Instantiates under the screen's transform and activates the copy, so a prefab stored
      /// inactive still shows. The copy is recorded for Dispose.
      /// </summary>
      T spawn<T>(T prefab) where T : Component {
        var c = Instantiate(prefab, backing.transform);
        c.gameObject.SetActive(true);
        spawned.Add(c.gameObject);
        return c;
      }

      void startLevel() {
        // startLevel also runs on restart, so the previous car, UI, content and placed blocks are
        // cleared first.
        Dispose();
        var binding = world.binding;
        levelData = binding.levels[levelId.index];
        level = new LevelInit();
        starsLeft.AddRange(levelData.stars);
        flippedFor = 0;
        if (levelData.content) spawn(levelData.content.transform);
        car = spawn(binding.car);
        // The car gets health only when startingHealth is above 0: 3 gives PlayerHp(3), 0 gives
        // none. The level number passed is 1-based, so index 0 is level 1.
        car.init(
          true, levelData.startingHealth > 0 ? new WorldBinding.PlayerHp(levelData.startingHealth).some() : F.none<WorldBinding.PlayerHp>(),
          F.none<Tpl<CarBinding, CarSprites, AudioMixerGroup>>(), new LevelNumber(levelId.index + 1)
        );
        var ui = spawn(binding.playUI);
        var actionsEnabled = RxRef.a(true);
        var parameters = new StandardPlayUIConstructorParams(car, backing.graphicStyle, backing.pausePanel, actionsEnabled);
        // The play UI prefab's concrete type picks its Init. The advanced UI also takes the level
        // state and casts the car to AdvancedCar, so that UI needs a world whose car is an
        // AdvancedCar.
        switch (ui) {
          case AdvancedPlayUI a:
            playUI = new AdvancedPlayUI.Init(
              a, level, (AdvancedCar) car, levelData.achievements, backing.graphicStyle, backing.pausePanel,
              RxRef.a(true), RxRef.a(true), actionsEnabled
            );
            break;
          case MinecraftPlayUI m: playUI = new MinecraftPlayUI.Init(m, parameters, backing.levelCamera); break;
          case FirefighterPlayUI f: playUI = new FirefighterPlayUI.Init(f, parameters); break;
          default: playUI = new StandardPlayUI.Init((StandardPlayUI) ui, parameters); break;
        }
        playUI.restart.onClick.subscribeWhileAlive(ui.gameObject, _ => startLevel());
        playUI.home.onClick.subscribeWhileAlive(ui.gameObject, _ => events.push(ScreenEventHomeClicked.instance));
        // running gates step; end and Dispose clear it.
        running = true;
        _levelLoaded.push(F.unit);
      }

      /// <summary>One physics step: the play UI's input drives the car, then the time, the stars and the end.</summary>
      void step() {
        if (!running) return;
        car.updatePhysics(playUI.carInput);
        level.levelPlayTime += Time.deltaTime;
        var colliders = car.GetComponentsInChildren<Collider2D>();
        // A star counts when the bounding box of any of the car's 2D colliders contains its point.
        // The matches are copied with ToArray so removing them doesn't alter the list being
        // enumerated.
        foreach (var star in starsLeft.Where(s => colliders.Any(c => c.bounds.Contains(s))).ToArray()) {
          starsLeft.Remove(star);
          level.achievementStars.value++;
        }
        // A flipped boat never adds up time. With a 0.02 s step and the default 2 s limit, about
        // 100 flipped steps in a row lose the level.
        flippedFor = car.flippedOver && !(car is BoatCar) ? flippedFor + Time.deltaTime : 0;
        // The win is checked first, so reaching finishX wins even on a step where health hit 0.
        if (car.body.transform.position.x >= levelData.finishX) end(true);
        else if (car.health.exists(hp => hp.value == 0) || flippedFor >= backing.lostAfterFlippedSeconds) end(false);
      }

      void end(bool won) {
        running = false;
        if (won) playUI.completedLevel(level.levelPlayTime);
        // The place is 1 plus the number of rivals strictly faster than the player. Rival times
        // {30, 45, 60} with 50 s played give place 3. A loss, or no rival times, gives no place.
        var place = won && levelData.rivalTimes?.Length > 0
          ? new FinishPlace(1 + levelData.rivalTimes.Count(t => t < level.levelPlayTime)).some() : F.none<FinishPlace>();
        // The flag is read before it is written, so only the first level end reports a first play.
        var firstPlay = PlayerPrefs.GetInt(FIRST_PLAY_DONE, 0) == 0;
        PlayerPrefs.SetInt(FIRST_PLAY_DONE, 1);
        events.push(new ScreenEventLevelEnded(
          world, levelId, new LevelCompletedData(won, place, level.levelPlayTime, level.achievementStars.value),
          playUI is AdvancedPlayUI.Init ? new AdvancedLevelResult().some() : F.none<AdvancedLevelResult>(), firstPlay
        ));
      }

      /// <summary>Clears the level away (car, play UI, content, placed blocks).</summary>
      public void Dispose() {
        running = false;
        playUI?.resume(animate: false);
        (playUI as IDisposable)?.Dispose();
        playUI = null;
        // Placed blocks aren't in spawned, so every live Block is destroyed as well, iterating
        // over a copied array.
        foreach (var block in Block.live.ToArray()) Destroy(block.gameObject);
        foreach (var go in spawned) Destroy(go);
        spawned.Clear();
        starsLeft.Clear();
      }
    }
  }
}
