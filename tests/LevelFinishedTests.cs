/*
 * Drives the whole game to its level-finished screen and checks that screen's buttons, times,
 * coins, car prizes, fuel, interstitials and rate-us dialog. start() points the config environment
 * variables at files in a temporary directory, starts a GameHost and passes the consent and age
 * gates. It then uses reflection to reach the play screen's private events subject, so end() can
 * push a level-ended event without playing. playLevelToItsEnd() plays level 1 for real. Tests read
 * state through helpers: the visible buttons, the current screen taken from the log, and coins
 * from PlayerPrefs. Dispose restores the variables, resets the engine and deletes the directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Code;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.LevelFinish;
using Assets.modules.legacy_block_bar;
using com.beltelor.LORVARELLib.Components.animations;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using Example;
using UnityEngine;
using UnityEngine.UI;

namespace Tests {
  public class LevelFinishedTests : IDisposable {
    /// <summary>
    /// These variables are captured in before when the instance is built and restored in Dispose,
    /// so one test's config does not leak into later tests in the same process.
    /// </summary>
    static readonly string[] settings = { "GAME_FLAVOR", "LORVAREL_CONFIG_GAME", "LORVAREL_CONFIG_LORVAREL" };
    /// <summary>
    /// visible returns buttons in this array's order, so every expected array must follow the same
    /// order.
    /// </summary>
    static readonly string[] buttons =
      { "wonGO/homeOnWin", "wonGO/restartOnWin", "wonGO/next", "wonGO/continueOnWin", "lostGO/homeOnLose", "lostGO/restartOnLose", "lostGO/continueOnLose" };
    /// <summary>
    /// Reflection flags that reach the private instance fields of PlayScreen and of the object
    /// behind its delegate.
    /// </summary>
    const BindingFlags ANY = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    readonly string[] before = settings.Select(Environment.GetEnvironmentVariable).ToArray();
    readonly string dir = Directory.CreateTempSubdirectory("level-finished-tests").FullName;
    readonly List<string> log = new List<string>();
    readonly LogCallback onLog;
    GameHost host;
    Main main;
    object play;
    Subject<ScreenEvent> events;

    public LevelFinishedTests() {
      // The log is the only source for screen and for the fuel and ad checks, so every message is
      // kept.
      onLog = (message, _, __) => log.Add(message);
      Application.logMessageReceived += onLog;
    }

    public void Dispose() {
      Application.logMessageReceived -= onLog;
      for (var i = 0; i < settings.Length; i++) Environment.SetEnvironmentVariable(settings[i], before[i]);
      EngineHost.reset();
      Directory.Delete(dir, true);
    }

    /// <summary>A fresh game through the gates to Start; carChance/guaranteed write the game config (RC flavor).</summary>
    void start(bool rc = false, float carChance = 0, string guaranteed = "", string lorvarel = null) {
      // The log is cleared here as well, so screen and the log counts only see this start.
      EngineHost.reset(); AndroidDevice.reset(); PlayerPrefs.DeleteAll(); log.Clear();
      // A null value removes the variable, which leaves the game in the no-coins variant.
      Environment.SetEnvironmentVariable("GAME_FLAVOR", rc ? "OnlineFotos" : null);
      Environment.SetEnvironmentVariable("LORVAREL_CONFIG_GAME",
        file("game.json", $"{{\"game\": {{\"baseCarWinningChance\": {carChance}, \"guaranteedCarWinningAfter\": [{guaranteed}]}}}}"));
      Environment.SetEnvironmentVariable("LORVAREL_CONFIG_LORVAREL", lorvarel == null ? null : file("lorvarel.json", lorvarel));
      host = new GameHost();
      host.start();
      // The gates must be passed in this order before Main exists; looking it up any earlier would
      // fail.
      host.run("click Loader/consentGate/continueButton");
      host.run("type Loader/ageGate/dateInput 2000-01-01");
      host.run("click Loader/ageGate/confirm");
      main = EngineHost.find("Main").GetComponent<Main>();
      // fixedStep is a private delegate on PlayScreen, and its Target is the instance its method
      // is bound to; that instance owns the events subject read next. Renaming either field breaks
      // this lookup.
      play = ((Delegate) typeof(PlayScreen).GetField("fixedStep", ANY).GetValue(main.play)).Target;
      // Pushing into this subject feeds the same stream the play screen uses to report a level's
      // end.
      events = (Subject<ScreenEvent>) play.GetType().GetField("events", ANY).GetValue(play);
    }

    /// <summary>
    /// Returns the full path that the matching environment variable is then set to.
    /// </summary>
    string file(string name, string text) {
      File.WriteAllText(Path.Combine(dir, name), text);
      return Path.Combine(dir, name);
    }

    /// <summary>A level of the moto world ends (after a first play unless first) and its screen's workflow runs out.</summary>
    void end(bool won, int level = 0, bool first = false, int place = 0, int frames = 450) {
      // Place 0 becomes no finish place, which the RC tests expect to pay the base 100 coins with
      // no trophy.
      events.push(new ScreenEventLevelEnded(
        new WorldModel(main.worlds[0], RxVal.cached(0), RxVal.cached(0), null), new LevelId(level),
        new LevelCompletedData(won, place == 0 ? F.none<FinishPlace>() : new FinishPlace(place).some(), 12.5f, 2),
        F.none<AdvancedLevelResult>(), first
      ));
      // By default 450 frames pass, enough for the screen's workflow to run out; one test passes 1
      // frame to watch the buttons appear.
      EngineHost.step(frames);
    }

    /// <summary>Level 1 of the moto world (from Start or its level select): won with the gas held, lost upside down.</summary>
    void playLevelToItsEnd(bool win) {
      // Navigation runs only from Start; after Continue the game is already on the level select.
      if (screen == "Start") {
        host.run("click Main/startScreen/play");
        host.run("click Main/worldSelect/moto");
      }
      host.run("click Main/levelSelect/grid/carousel/page1/level1");
      // A win holds the right button down; a loss turns the car body to 180 degrees.
      if (win) EngineHost.pointerDown(EngineHost.find("Main/play/AdvancedPlayUI(Clone)/rightButton"));
      else EngineHost.find("Main/play/AdvancedCar(Clone)").GetComponent<BaseCar>().body.rotation = 180;
      // Steps in chunks of 10 frames, up to 600 frames, until the log names the level-finished
      // screen.
      for (var i = 0; i < 60 && screen != "Level Finished"; i++) EngineHost.step(10);
      Assert.Equal("Level Finished", screen);
      EngineHost.step(400);
    }

    static GameObject go(string path) => EngineHost.find("Main/levelFinished/" + path);
    static string text(string path) => go(path).GetComponent<Text>().text;
    /// <summary>
    /// activeInHierarchy counts a button as hidden when its wonGO or lostGO parent is inactive.
    /// </summary>
    static string[] visible => buttons.Where(b => go(b).activeInHierarchy).ToArray();
    /// <summary>
    /// 26 is the length of "ScreenController: showing ", so the substring is the screen's name. The
    /// value is null when no screen has been logged.
    /// </summary>
    string screen => log.LastOrDefault(l => l.StartsWith("ScreenController: showing "))?.Substring(26);
    static int coins => PlayerPrefs.GetInt("coins");

    [Fact]
    public void noCoinsVariantAfterAWonLevelAndALostOne() {
      start();
      playLevelToItsEnd(true);
      // A level played for the first time shows only Continue.
      Assert.Equal(new[] { "wonGO/continueOnWin" }, visible);
      var best = text("levelTime");
      // The time is formatted as minutes:seconds.hundredths, for example 0:02.41, and the first
      // win also sets the best time.
      Assert.Matches(@"^0:0\d\.\d\d$", best);
      Assert.Equal(best, text("bestTime"));
      Assert.Equal(1, new[] { "star1", "star2", "star3" }.Count(s => go("wonGO/" + s).activeSelf));
      host.run("click Main/levelFinished/wonGO/continueOnWin");
      // The win counts for the world: its star shows on the level select.
      Assert.Equal("1", EngineHost.find("Main/levelSelect/stars/text").GetComponent<Text>().text);
      Assert.Equal("Level Select", screen);

      playLevelToItsEnd(false);
      Assert.Equal(new[] { "lostGO/homeOnLose", "lostGO/restartOnLose" }, visible);
      // A loss shows its own time but leaves the best time unchanged.
      Assert.NotEqual(best, text("levelTime"));
      Assert.Equal(best, text("bestTime"));
    }

    [Fact]
    public void rcVariantPaysCoinsForAWinByItsPlaceAmongTheRivalsAndNothingForALoss() {
      start(rc: true);
      playLevelToItsEnd(true);
      // Level 1 is won in about 2.4 s; its rivals finish in 1.25, 2.5 and 3.3 s. Second place pays 3/2 of 100.
      var box = EngineHost.find("Main/levelFinished/winningBoxRc").GetComponent<WinningBoxRc>();
      Assert.Equal(("2", true), (box.placeText.text, box.placeTrophy.enabled));
      Assert.Equal(150, coins);
      Assert.Equal("+150", text("coinsText"));
      Assert.Equal(new[] { "wonGO/continueOnWin" }, visible);
      // The ad button doubles the winnings, from 150 to 300 coins.
      host.run("click Main/levelFinished/watchAdForMoreCoins");
      Assert.Equal((300, "+300"), (coins, text("coinsText")));
      host.run("click Main/levelFinished/wonGO/continueOnWin");

      playLevelToItsEnd(false);
      Assert.Equal(300, coins);
      // A loss pays nothing, and the coins panel stays hidden.
      Assert.False(go("coinsWon").activeSelf);
      Assert.Equal(new[] { "lostGO/homeOnLose", "lostGO/restartOnLose" }, visible);
    }

    [Fact]
    public void buttonsStayHiddenUntilTheirAnimationAndFirstPlayShowsOnlyContinue() {
      start();
      // The test adds the pulse component itself, so it can check whether the screen turns it on.
      go("wonGO/next").AddComponent<SinusoidScale>();
      foreach (var (won, first, expected) in new[] {
        (true, false, new[] { "wonGO/homeOnWin", "wonGO/restartOnWin", "wonGO/next" }),
        (false, false, new[] { "lostGO/homeOnLose", "lostGO/restartOnLose" }),
        (true, true, new[] { "wonGO/continueOnWin" }), (false, true, new[] { "lostGO/continueOnLose" })
      }) {
        end(won, first: first, frames: 1);
        // Steps one frame at a time, up to 150 frames, until the first button shows.
        for (var i = 0; i < 150 && visible.Length == 0; i++) EngineHost.step();
        Assert.Equal(expected, visible);
        // They pop in one after another from nothing; the last one then pulses.
        Assert.All(expected, b => Assert.InRange(go(b).transform.localScale.x, 0, 0.3f));
        EngineHost.step(40);
        Assert.All(expected, b => Assert.InRange(go(b).transform.localScale.x, 0.94f, 1.06f));
        // Only the last button of a repeated win, Next, pulses.
        Assert.Equal(won && !first, go("wonGO/next").GetComponent<SinusoidScale>().enabled);
      }
    }

    [Fact]
    public void buttonsPushTheirEventsAndTheControllerActs() {
      start();
      // Reads the private levelId of the play object to learn which level started.
      int playing() => ((LevelId) play.GetType().GetField("levelId", ANY).GetValue(play)).index;
      foreach (var (level, button, expected, expectedLevel) in new[] {
        (1, "wonGO/restartOnWin", "Play", 1), (1, "wonGO/next", "Play", 2), (2, "wonGO/next", "Level Select", -1),
        (1, "lostGO/restartOnLose", "Play", 1), (1, "lostGO/homeOnLose", "Start", -1), (1, "wonGO/homeOnWin", "Start", -1)
      }) {
        end(button.StartsWith("won"), level);
        host.run("click Main/levelFinished/" + button);
        // Screens other than Play compare the level as -1, so only Play checks it.
        Assert.Equal((expected, expectedLevel), (screen, expected == "Play" ? playing() : -1));
      }
      end(false, first: true);
      host.run("click Main/levelFinished/lostGO/continueOnLose");
      Assert.Equal("Level Select", screen);
    }

    [Fact]
    public void backAfterContinueGoesToWorldSelect() {
      start();
      playLevelToItsEnd(true);
      host.run("click Main/levelFinished/wonGO/continueOnWin");
      host.run("back");
      Assert.Equal("World Select", screen);
    }

    [Fact]
    public void everyLevelStartUsesFuelAndAWatchedRefillVideoFillsTheTank() {
      start();
      for (var i = 0; i < 6; i++) {
        end(false);
        host.run("click Main/levelFinished/lostGO/restartOnLose");
      }
      // The tank holds five starts: the sixth restart logs "no fuel" and stays on the level
      // select.
      Assert.Equal((5, 1, "Level Select"), (log.Count(l => l == "LevelSelect: moto Level#0: playing"), log.Count(l => l == "LevelSelect: moto Level#0: no fuel"), screen));
      host.run("click Main/levelSelect/grid/carousel/page1/level1");
      Assert.Equal((2, "Level Select"), (log.Count(l => l == "LevelSelect: moto Level#0: no fuel"), screen));
      host.run("click Main/levelSelect/fuel/refillButton");
      Assert.Contains("LevelSelect: refill video watched", log);
      // After the refill video the fuel bar shows five blocks again.
      Assert.Equal(5u, EngineHost.find("Main/levelSelect/fuel/bar").GetComponent<BlockBar>().activeActions);
    }

    [Fact]
    public void winningsAreACarOnAGuaranteedFinishOrByChanceWhileCarsAreLeftElseCoins() {
      start(rc: true, guaranteed: "2, 4");
      var won = new List<string>();
      // With guarantees after the 2nd and 4th wins, the loss is not counted: wins 1 and 3 pay
      // coins, wins 2 and 4 give cars.
      foreach (var (win, car) in new[] { (true, false), (false, false), (true, true), (true, false), (true, true) }) {
        var had = coins;
        end(win);
        // The car panel shows only for a car prize, and coins rise by 100 only for a win without a
        // car.
        Assert.Equal((car, win && !car ? had + 100 : had), (go("carWon").activeSelf, coins));
        if (car) won.Add(text("carText"));
      }
      // The two guaranteed cars differ, and the last one won becomes the selected car.
      Assert.Equal(2, won.Distinct().Count());
      Assert.Equal(won.Last(), PlayerPrefs.GetString("selected_car"));

      start(rc: true, carChance: 1);
      // With a chance of 1 every win gives a car; these three pay no coins.
      for (var i = 0; i < 3; i++) end(true);
      Assert.Equal(0, coins);
      end(true);
      // The fourth win finds no car left and pays 100 coins instead.
      Assert.Equal((false, 100), (go("carWon").activeSelf, coins));
    }

    [Fact]
    public void rcPlaceGivesTheTrophyAndItsMultiplierOverTheDenominator() {
      start(rc: true);
      // From a base of 100 coins, places 1, 2 and 4 pay 200, 150 and 50, and no place pays the
      // base. Only places 1 and 2 show the trophy.
      foreach (var (place, paid, trophy) in new[] { (1, 200, true), (2, 150, true), (4, 50, false), (0, 100, false) }) {
        var had = coins;
        end(true, place: place);
        var box = EngineHost.find("Main/levelFinished/winningBoxRc").GetComponent<WinningBoxRc>();
        Assert.Equal((paid, place == 0 ? "" : $"{place}", trophy), (coins - had, box.placeText.text, box.placeTrophy.enabled));
      }
    }

    [Fact]
    public void interstitialGoesThroughTheGameAdsWithTheFallbackPromoAndRateUsAsksUntilRated() {
      // With an empty network list and no cooldown or first delay, the first interstitial can only
      // be filled by the fallback promo.
      start(lorvarel: "{\"subversion\": 1, \"interstitials\": {\"waterfall\": {\"networks\": [], \"fetchTimeout\": 1, \"retryDelay\": 1}, " +
        "\"cooldownBetweenInterstitials\": 0, \"firstInterstitialDelay\": 0}}");
      end(true);
      Assert.Contains(log, l => l.Contains("TryShowAd(format=Interstitial, analyticsScreenName=Level Finished, filledWith=Some(Fallback))"));
      var rateUs = main.rateUs.gameObject;
      Assert.True(rateUs.activeSelf);
      // Later hides the dialog without rating, so it is shown again after the next level.
      EngineHost.click(main.rateUs.later.gameObject);
      Assert.False(rateUs.activeSelf);
      end(false);
      EngineHost.click(main.rateUs.rate.gameObject);
      Assert.Equal($"market://details?id={Application.identifier}", Application.openedURLs.Single());
      end(true);
      // Once the player has rated, the dialog no longer appears.
      Assert.False(rateUs.activeSelf);
    }
  }
}
