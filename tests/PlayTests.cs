/*
 * Plays levels of each world end to end through GameHost script commands and EngineHost frame
 * steps. Each test checks one part of play: the car and play UI of each world, the pause and the
 * time scale, stars, flips, wheelies, the boat, block mining and placing, and the helper. The
 * constructor resets the engine, the device and the prefs. It also uses reflection to reset the
 * static pause state and the time-scale entries, so a test that stopped while paused does not
 * freeze the next one. play() gets through the gates and the world select, subscribes to the play
 * screen's events, and only then clicks the level, so the level's events land in events. Path
 * helpers are relative to Main/play.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Code;
using Assets.Code.Firefighters;
using Assets.Code.Screens;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.PlayUI;
using Assets.modules.legacy_block_bar;
using Code.Blocks;
using com.beltelor.LORVARELGame.Components.Controller;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using Example;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Tests {
  public class PlayTests : IDisposable {
    /// <summary>
    /// Collects every ScreenEvent of the level started by play(). Each test gets its own list,
    /// because xUnit builds a new instance for every test.
    /// </summary>
    readonly List<ScreenEvent> events = new List<ScreenEvent>();

    public PlayTests() {
      EngineHost.reset();
      AndroidDevice.reset();
      PlayerPrefs.DeleteAll();
      // The pause state and the time stop are static: a test that failed while paused must not leave them on.
      ((IRxRef<PlayUI.PauseState>) typeof(PlayUI.Init).GetField("_pauseState", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).value = PlayUI.PauseState.PLAYING;
      ((System.Collections.IList) typeof(TimeScaleMultiplier).GetField("actives", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
    }

    public void Dispose() {
      // The controller's b button is static input state, so a test that pressed it and then failed
      // would leave it pressed for the next test.
      InputController.playerActions.b.IsPressed = false;
      EngineHost.reset();
    }

    /// <summary>
    /// Walks from the runtime type up through its base types and returns the first instance field
    /// with this name, public or not. If no type in the chain declares the name, t ends as null and
    /// GetField throws, rather than get returning null.
    /// </summary>
    static object get(object o, string name) {
      for (var t = o.GetType(); ; t = t.BaseType)
        if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) is FieldInfo f) return f.GetValue(o);
    }

    /// <summary>
    /// The PlayScreen component keeps a fixedStep delegate whose Target is its PlayScreen.Init
    /// object, which is how the tests reach the screen's init state. It needs Main/play to exist.
    /// </summary>
    static PlayScreen.Init screen => (PlayScreen.Init) ((Delegate) get(EngineHost.find("Main/play").GetComponent<PlayScreen>(), "fixedStep")).Target;
    static GameObject at(string path) => EngineHost.find("Main/play/" + path);
    static string text(string path) => at(path).GetComponent<Text>().text;
    /// <summary>
    /// A star counts as filled when its "filled" child is active. The path is under AdvancedPlayUI,
    /// so this works only for the moto world.
    /// </summary>
    static bool filled(string star) => at($"AdvancedPlayUI(Clone)/{star}/filled").activeSelf;
    static T find<T>() where T : Object => Object.FindObjectOfType<T>();
    /// <summary>
    /// Stays null until the level ends. SingleOrDefault throws if the level recorded two end
    /// events.
    /// </summary>
    ScreenEventLevelEnded ended => events.OfType<ScreenEventLevelEnded>().SingleOrDefault();

    // The running game playing a world's level, started with its level button (the events are recorded).
    GameHost play(string world, int level = 1) {
      var host = new GameHost();
      host.start();
      // The consent gate, the age gate with a fixed birth date, and the start screen come first,
      // in this order, on every fresh start.
      host.run("click Loader/consentGate/continueButton");
      host.run("type Loader/ageGate/dateInput 2000-01-01");
      host.run("click Loader/ageGate/confirm");
      host.run("click Main/startScreen/play");
      host.run($"click Main/worldSelect/{world}");
      ((IObservable<ScreenEvent>) get(screen, "events")).subscribe(events.Add);
      // Each page holds two levels, so the page is (level + 1) / 2: levels 1 and 2 are on page1,
      // level 3 is on page2.
      host.run($"click Main/levelSelect/grid/carousel/page{(level + 1) / 2}/level{level}");
      return host;
    }

    /// <summary>
    /// Each row gives a world, its play UI prefab, its car class and the name of its gas button.
    /// </summary>
    [Theory]
    [InlineData("moto", "AdvancedPlayUI", "AdvancedCar", "rightButton")]
    [InlineData("fire", "FirefighterPlayUI", "Car", "gas")]
    [InlineData("blocks", "MinecraftPlayUI", "Car", "gas")]
    [InlineData("sea", "StandardPlayUI", "BoatCar", "gas")]
    public void aLevelButtonPlaysTheWorldsCarAndPlayUIToTheFinish(string world, string ui, string carKind, string gas) {
      play(world);
      Assert.Equal(carKind, find<BaseCar>().GetType().Name);
      Assert.Equal(ui, find<PlayUI>().GetType().Name);
      Assert.Equal(0, find<BaseCar>().body.velocity.x);
      // Holding the gas down for 150 frames has to carry the car to the finish.
      EngineHost.pointerDown(at($"{ui}(Clone)/{gas}"));
      EngineHost.step(150);
      var end = ended;
      Assert.True(end.data.won);
      // The level index is zero-based, so level button 1 gives index 0.
      Assert.Equal((world, 0), (end.world.binding.name, end.level.index));
      Assert.InRange(end.data.time, 1.5f, 3);
      Assert.Equal(1, end.data.stars);
      // Only the moto world gives an advanced result.
      Assert.Equal(world == "moto", end.advancedResult.isSome);
      Assert.True(end.firstPlayExperience);
      Assert.False(EngineHost.find("Main/play").activeSelf);
    }

    /// <summary>
    /// Gas alone drives forward and brake alone drives backward. Both at once, or neither, gives
    /// Nothing.
    /// </summary>
    [Theory]
    [InlineData(false, false, BaseCar.DriveMode.Nothing)]
    [InlineData(true, false, BaseCar.DriveMode.AccelerateForward)]
    [InlineData(false, true, BaseCar.DriveMode.AccelerateBackward)]
    [InlineData(true, true, BaseCar.DriveMode.Nothing)]
    public void gasAndBrakeGiveTheDriveMode(bool gas, bool brake, BaseCar.DriveMode mode) =>
      Assert.Equal(mode, BaseCar.driveMode(gas, brake));

    [Fact]
    public void pauseStopsTheLevelTimeUntilTheResumeAnimationEndsAndBackToggles() {
      var host = play("moto");
      EngineHost.click(at("AdvancedPlayUI(Clone)/pauseButton"));
      // Pausing sets Time.timeScale to 0, and the timer text stays the same over the 60 frames
      // after it.
      Assert.Equal(0, Time.timeScale);
      var time = text("AdvancedPlayUI(Clone)/timer");
      EngineHost.step(60);
      Assert.Equal(time, text("AdvancedPlayUI(Clone)/timer"));
      Assert.True(at("pausePanel").activeSelf);
      EngineHost.click(at("pausePanel/resume"));
      // Six frames after resume the close animation is still running, and time is still stopped.
      EngineHost.step(6);
      Assert.Equal(0, Time.timeScale);
      // Paused again while the panel closes: the close no longer hides it or restarts time.
      EngineHost.click(at("AdvancedPlayUI(Clone)/pauseButton"));
      EngineHost.step(30);
      Assert.Equal((0f, true), (Time.timeScale, at("pausePanel").activeSelf));
      EngineHost.click(at("pausePanel/resume"));
      // The second resume runs to its end within 18 frames. Only then does time restart and the
      // panel hide.
      EngineHost.step(18);
      Assert.Equal(1, Time.timeScale);
      Assert.False(at("pausePanel").activeSelf);
      // The first back pauses again and the second back resumes. The timer has moved on since the
      // first pause.
      host.run("back");
      Assert.Equal(0, Time.timeScale);
      host.run("back");
      Assert.Equal(1, Time.timeScale);
      Assert.NotEqual(time, text("AdvancedPlayUI(Clone)/timer"));
    }

    [Fact]
    public void restartAndGoingHomeWithTheControllerWhilePausedRestartTime() {
      play("moto");
      EngineHost.click(at("AdvancedPlayUI(Clone)/pauseButton"));
      EngineHost.click(at("pausePanel/restart"));
      EngineHost.step();
      // Restarting from the pause panel sets the time scale back to 1 and resets the timer to
      // 0:00.0.
      Assert.Equal(1, Time.timeScale);
      Assert.StartsWith("0:00.0", text("AdvancedPlayUI(Clone)/timer"));
      EngineHost.click(at("AdvancedPlayUI(Clone)/pauseButton"));
      // Pressing controller b and releasing it one frame later while paused goes home. Time
      // restarts, the start screen shows and the bike is gone.
      InputController.playerActions.b.IsPressed = true;
      EngineHost.step();
      InputController.playerActions.b.IsPressed = false;
      EngineHost.step();
      Assert.Equal(1, Time.timeScale);
      Assert.True(EngineHost.find("Main/startScreen").activeSelf);
      Assert.Null(at("AdvancedCar(Clone)"));
    }

    [Fact]
    public void homeOnThePausePanelOfTheMotorbikeResumesAndShowsStart() {
      var host = play("moto");
      host.run("click Main/play/AdvancedPlayUI(Clone)/pauseButton");
      host.run("click Main/play/pausePanel/home");
      Assert.Equal(1, Time.timeScale);
      Assert.True(EngineHost.find("Main/startScreen").activeSelf);
    }

    [Fact]
    public void gasPushesAgainAfterTheCarRolledBackFasterThanItsMaxSpeed() {
      play("fire");
      EngineHost.pointerDown(at("FirefighterPlayUI(Clone)/brake"));
      EngineHost.step(120);
      EngineHost.pointerUp(at("FirefighterPlayUI(Clone)/brake"));
      EngineHost.pointerDown(at("FirefighterPlayUI(Clone)/gas"));
      EngineHost.step(600);
      Assert.True(ended.data.won);
    }

    [Fact]
    public void achievementsFollowTheStarAndTheTimeAfterTheFinish() {
      play("moto");
      // At the start, achievement1 shows the time target 0:30 and achievement2 is empty.
      Assert.Equal(("0:30", ""), (text("AdvancedPlayUI(Clone)/achievement1/text"), text("AdvancedPlayUI(Clone)/achievement2/text")));
      Assert.False(filled("star2"));
      // Moving the body to x = 8 fills star2 within two frames.
      find<BaseCar>().body.transform.position = new Vector3(8, 0, 0);
      EngineHost.step(2);
      Assert.True(filled("star2"));
      Assert.False(filled("star1"));
      var ui = (PlayUI.Init) get(screen, "playUI");
      // A finish time of 30.9 fills star0 and star1, while a time of 31 clears star1. A hit on the
      // head clears star3 again.
      ui.completedLevel(30.9f);
      Assert.True(filled("star0") && filled("star1"));
      ui.completedLevel(31f);
      Assert.False(filled("star1"));
      Assert.True(filled("star3"));
      EngineHost.collisionEnter2D(at("AdvancedCar(Clone)/head"), new Collision2D { gameObject = new GameObject("rock") });
      Assert.False(filled("star3"));
    }

    [Fact]
    public void aFlipCountsOnlyAfterTheFullTurnAndStayingUpsideDownLoses() {
      play("moto", 2);
      var bike = find<AdvancedCar>();
      // A positive angular velocity counts toward backflips.
      bike.body.angularVelocity = 180;
      // A roll over the head on the ground is no flip.
      for (var i = 0; i < 125; i++) {
        // Each frame the head touches a rock, so 125 frames of turning while on the ground count
        // no flip.
        EngineHost.collisionEnter2D(at("AdvancedCar(Clone)/head"), new Collision2D { gameObject = new GameObject("rock") });
        EngineHost.step();
      }
      Assert.Equal((0, 0), (bike.backflips.value, bike.frontflips.value));
      // A partial turn forward and then 66 frames the other way cancel out, so no flip is counted.
      EngineHost.step(66);
      bike.body.angularVelocity = -180;
      EngineHost.step(66);
      Assert.Equal((0, 0), (bike.backflips.value, bike.frontflips.value));
      bike.body.angularVelocity = 180;
      // 125 uninterrupted frames at 180 count one backflip. It fills star1 and shows the backFlip
      // badge.
      EngineHost.step(125);
      Assert.Equal((1, 0), (bike.backflips.value, bike.frontflips.value));
      Assert.True(filled("star1") && !filled("star2"));
      Assert.True(at("AdvancedPlayUI(Clone)/backFlip").activeSelf);
      bike.body.angularVelocity = 0;
      // Upside down and not turning, the level is still running after 115 frames and lost after
      // 125.
      bike.body.rotation = 180;
      EngineHost.step(115);
      Assert.Null(ended);
      EngineHost.step(10);
      Assert.False(ended.data.won);
    }

    [Fact]
    public void aWheelieShowsAfterOneAndAHalfSecondsOnTheRearWheel() {
      play("moto");
      var bike = find<AdvancedCar>();
      // Sends a ground collision for each listed wheel on every frame, so those wheels count as
      // touching for the whole run.
      void ride(int frames, params string[] wheels) {
        for (var i = 0; i < frames; i++) {
          foreach (var w in wheels) EngineHost.collisionEnter2D(at("AdvancedCar(Clone)/" + w), new Collision2D { gameObject = new GameObject("ground") });
          EngineHost.step();
        }
      }
      ride(60, "leftWheel", "rightWheel");
      Assert.False(bike.wheelsInAir);
      // 80 frames on the left wheel alone give no wheelie yet. 24 more, 104 in all, give BACK and
      // show the badge. Ten frames on both wheels end it.
      ride(80, "leftWheel");
      Assert.Equal(BaseCar.WheelieState.NONE, bike.wheelieState.value);
      ride(24, "leftWheel");
      Assert.Equal(BaseCar.WheelieState.BACK, bike.wheelieState.value);
      Assert.True(at("AdvancedPlayUI(Clone)/wheelie").activeSelf);
      ride(10, "leftWheel", "rightWheel");
      Assert.Equal(BaseCar.WheelieState.NONE, bike.wheelieState.value);
    }

    [Fact]
    public void theBoatsMotorPushesOnlyInWaterUpToMaxSpeedItRightsItselfAndHealthZeroLoses() {
      play("sea");
      // Each frame advances by exactly one fixed step, so the speeds after a given number of steps
      // can be compared.
      EngineHost.frameDelta = Time.fixedDeltaTime;
      var boat = find<BaseCar>();
      // Both the health bar and the boat's health hold 3.
      Assert.Equal((3u, 3u), (at("StandardPlayUI(Clone)/healthBar").GetComponent<BlockBar>().maxActions, boat.health.get.value));
      EngineHost.pointerDown(at("StandardPlayUI(Clone)/gas"));
      EngineHost.step();
      // Out of the water, one step of gas gives a speed of 2.0. Once the motor's trigger is in the
      // water, one step gives 6.0.
      Assert.Equal(2, boat.body.velocity.x, 3);
      EngineHost.triggerEnter2D(at("BoatCar(Clone)/motor"), at("level1(Clone)/water").GetComponent<Collider2D>());
      EngineHost.step();
      Assert.Equal(6, boat.body.velocity.x, 3);
      EngineHost.step(10);
      Assert.InRange(boat.body.velocity.x, 20.1f, 24);
      // After 10 more steps the speed is between 20.1 and 24, and 20 steps later it has not
      // changed: that speed is the cap.
      var capped = boat.body.velocity.x;
      EngineHost.step(20);
      Assert.Equal(capped, boat.body.velocity.x);
      EngineHost.pointerUp(at("StandardPlayUI(Clone)/gas"));
      boat.body.velocity = Vector2.zero;
      boat.body.rotation = 180;
      // Stopped and upside down, the boat keeps its 180° rotation for 190 steps and is upright 80
      // steps later.
      EngineHost.step(190);
      Assert.Equal(180, boat.body.rotation);
      EngineHost.step(80);
      Assert.Equal(0, boat.body.rotation, 3);
      Assert.Null(ended);
      // Setting the health to 0 ends the level as a loss on the next step.
      boat.health.get.value = 0;
      EngineHost.step();
      Assert.False(ended.data.won);
    }

    [Fact]
    public void holdingTheZoneMinesTakenCellsAndPlacesBlocksOnlyWhenPaidAndClearOfTheCar() {
      var host = play("blocks");
      // Pressed at the screen point of a cell's centre: the level camera at the origin shows 72 pixels a unit.
      void hold(int x, int frames = 45) {
        host.run($"press Main/play/MinecraftPlayUI(Clone)/blockPlacementZone {640 + 72 * (x + 0.5f)} 396");
        host.run($"frames {frames}");
        host.run("release Main/play/MinecraftPlayUI(Clone)/blockPlacementZone");
        EngineHost.step();
      }
      // A cell is taken when any block's x, floored, equals the cell index.
      bool taken(int x) => Object.FindObjectsOfType<Block>().Any(b => Mathf.FloorToInt(b.transform.position.x) == x);
      string amount() => text("MinecraftPlayUI(Clone)/currentBlockAmountText");
      // A 20-frame press on empty cell 5 places a block there. A 45-frame hold on the same cell
      // mines it, and the amount becomes 1.
      hold(5, 20);
      Assert.True(taken(5));
      hold(5);
      Assert.Equal("1", amount());
      Assert.False(taken(5));
      // A 90-frame hold on cell 4 raises the amount to 2. The one block left of x = 5 after that
      // cannot be mined.
      hold(4, 90);
      Assert.Equal("2", amount());
      Assert.False(Object.FindObjectsOfType<Block>().Single(b => b.transform.position.x < 5).canBeMined);
      // Cell 0 gets no block and the amount stays 2. Cell 5 takes a block and uses up the last
      // one, so cell 7 then stays empty.
      hold(0);
      Assert.Equal("2", amount());
      Assert.False(taken(0));
      hold(5);
      Assert.Equal("0", amount());
      Assert.True(taken(5));
      hold(7);
      Assert.False(taken(7));
    }

    [Fact]
    public void theHelperComesOnlyWithATargetAndAfterItsCooldown() {
      play("fire");
      var changes = new List<string>();
      var ui = find<FirefighterPlayUI>();
      ((UnityEvent) get(ui, "monkeyOn")).AddListener(() => changes.Add("on"));
      ((UnityEvent) get(ui, "monkeyOff")).AddListener(() => changes.Add("off"));
      var monkey = at("FirefighterPlayUI(Clone)/monkey");
      int helpers() => Object.FindObjectsOfType<Transform>().Count(t => t.name == "monkey(Clone)");
      // Without a target the helper does not come.
      EngineHost.click(monkey);
      Assert.Equal(0, helpers());
      // After the cannon's trigger enters the fire, the first click sends one helper and the
      // second click adds nothing. After 62 more frames a click adds a second helper, and monkeyOn
      // fired only once.
      EngineHost.triggerEnter2D(at("FirefighterCar(Clone)/cannon"), at("level1(Clone)/fire").GetComponent<Collider2D>());
      EngineHost.step(2);
      EngineHost.click(monkey);
      EngineHost.click(monkey);
      Assert.Equal(1, helpers());
      EngineHost.step(62);
      EngineHost.click(monkey);
      Assert.Equal(2, helpers());
      Assert.Equal(new[] { "on" }, changes);
      var water = at("FirefighterCar(Clone)/cannon/water").GetComponent<ParticleSystem>();
      // Pressing the water button turns the cannon's emission on, and releasing it turns the
      // emission off.
      EngineHost.pointerDown(at("FirefighterPlayUI(Clone)/water"));
      Assert.True(water.emission.enabled);
      EngineHost.pointerUp(at("FirefighterPlayUI(Clone)/water"));
      Assert.False(water.emission.enabled);
    }
  }
}
