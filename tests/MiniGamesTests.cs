/*
 * Runs the game to its mini-games menu and tests opening games, the puzzle flow, locks, the
 * purchase of all content, rewarded videos and the car-count check. The constructor clears the
 * config variables and resets the engine, device and prefs; Dispose restores the variables and
 * deletes the temporary directory. menu() seeds the unlocked game and puzzle prefs, can write
 * config files whose paths go into environment variables, and starts a GameHost with a given car
 * count. It then passes the gates and opens the menu. Every read and write of log takes its lock,
 * and the current screen is parsed from the last "showing" message.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Code.MiniGames;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Data;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Game = Assets.Code.MiniGames.MiniGamesScreen.MiniGameType;

namespace Tests {
  public class MiniGamesTests : IDisposable {
    /// <summary>
    /// All four variables are cleared before each test and restored afterwards, so only what menu()
    /// writes reaches the game.
    /// </summary>
    static readonly string[] settings = { "GAME_FLAVOR", "LORVAREL_CONFIG_GAME_COMMON", "LORVAREL_CONFIG_LORVAREL", "UNITY_PLAYERPREFS" };
    readonly string[] before = settings.Select(Environment.GetEnvironmentVariable).ToArray();
    readonly string dir = Directory.CreateTempSubdirectory("minigames-tests").FullName;
    readonly List<string> log = new List<string>();

    // Aerserv's rewarded video that never plays to the end.
    class SilentAerserv : AndroidStandIns.AerservInterstitial {
      public SilentAerserv(string p, AndroidJavaProxy l, bool t) : base(p, l, t) { }
      public override void show() { }
    }

    public MiniGamesTests() {
      foreach (var s in settings) Environment.SetEnvironmentVariable(s, null);
      Application.logMessageReceived += onLog;
      EngineHost.reset();
      AndroidDevice.reset();
      PlayerPrefs.DeleteAll();
    }

    public void Dispose() {
      Application.logMessageReceived -= onLog;
      for (var i = 0; i < settings.Length; i++) Environment.SetEnvironmentVariable(settings[i], before[i]);
      AndroidDevice.reset();
      EngineHost.reset();
      Directory.Delete(dir, true);
    }

    void onLog(string m, string st, LogType t) { lock (log) log.Add(m); }
    /// <summary>
    /// 26 is the length of the "showing" prefix. Last throws if no screen has been logged yet.
    /// </summary>
    string screen { get { lock (log) return log.Last(l => l.StartsWith("ScreenController: showing ")).Substring(26); } }
    /// <summary>
    /// The type pattern treats a missing object as inactive.
    /// </summary>
    static bool active(string path) => EngineHost.find(path) is GameObject go && go.activeInHierarchy;
    static bool locked(string button) => active(button + "/lockedImage");
    /// <summary>
    /// The canvas camera is off while a mini-game scene runs and on again on the menu.
    /// </summary>
    static bool cameraOn => EngineHost.find("Main/canvasCamera").GetComponent<Camera>().enabled;

    /// <summary>The running game on the mini-games menu, with Memory as the unlocked game, rewarded videos fetched.</summary>
    GameHost menu(int cars = 6, int puzzle = 0, string gameCommon = null, string rewarded = null) {
      // Seeded before start, so Memory is the randomly unlocked game.
      PrefVal.player.custom("randomly-unlocked-minigame", Game.Memory, MiniGamesScreen.MiniGameType_.rw, true);
      // Only this puzzle index starts unlocked: with 1, the lock flags read true, false, true.
      PrefVal.player.integer("mini-games-unlocked-puzzle-index", puzzle, true);
      // The given JSON becomes the value of "miniGames" under "game".
      if (gameCommon != null) config("GAME_COMMON", "game-common.json", $"{{\"game\": {{\"miniGames\": {gameCommon}}}}}");
      // Swaps the shipped network list for the given one. Replace needs the list exactly as
      // written here, or the config is left unchanged.
      if (rewarded != null) config("LORVAREL", "lorvarel-game.json", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "configs", "lorvarel-game.json"))
        .Replace("\"UnityAds\", \"AdBuddiz\", \"AdColony\", \"Supersonic\", \"Aerserv\"", rewarded));
      var host = new GameHost { carCount = cars };
      host.start();
      foreach (var line in new[] {
        "click Loader/consentGate/continueButton", "type Loader/ageGate/dateInput 2000-01-01", "click Loader/ageGate/confirm",
        "click Main/startScreen/miniGames", "frames 360"
      }) host.run(line);
      Assert.Equal("Mini Games", screen);
      return host;
    }

    /// <summary>
    /// Writes the file to the temporary directory and sets LORVAREL_CONFIG_ plus the name to its
    /// path.
    /// </summary>
    void config(string name, string file, string text) {
      var path = Path.Combine(dir, file);
      File.WriteAllText(path, text);
      Environment.SetEnvironmentVariable("LORVAREL_CONFIG_" + name, path);
    }

    [Fact]
    public void opensAMiniGameAndComesBack() {
      var host = menu();
      host.run("click Main/miniGames/memory");
      Assert.Equal("Mini Game Memory", screen);
      Assert.True(SceneManager.GetSceneByName("memory").isLoaded);
      // Opening a mini game unloads the main scene and loads the game's own scene.
      Assert.False(SceneManager.GetSceneByName(GameHost.MAIN_SCENE).isLoaded);
      Assert.False(cameraOn);
      host.run("back");
      Assert.Equal("Mini Games", screen);
      Assert.True(active("Main/miniGames"));
      Assert.True(cameraOn);
    }

    [Fact]
    public void opensAPuzzleCompletesItAndGoesToTheNext() {
      var host = menu(puzzle: 1);
      host.run("click Main/miniGames/puzzle");
      // Index 1 is the only unlocked puzzle.
      Assert.Equal(new[] { true, false, true }, Enumerable.Range(0, GameHost.PUZZLES).Select(i => locked($"puzzle/puzzle{i}/button")));
      host.run("click puzzle/puzzle1/button");
      Assert.Equal("Puzzle Solve", screen);
      Assert.Equal("picture1", EngineHost.find("puzzleSolve/puzzleSolveBinding/picture").GetComponent<RawImage>().texture.name);
      host.run("click puzzleSolve/puzzleSolveBinding/part0");
      Assert.False(active("puzzleSolve/nextButton"));
      host.run("click puzzleSolve/puzzleSolveBinding/part1");
      // Both parts placed complete the picture and show Next and Retry.
      Assert.True(active("puzzleSolve/nextButton") && active("puzzleSolve/puzzleSolveBinding/retryButton"));
      host.run("click puzzleSolve/nextButton");
      Assert.Equal("Puzzle Solve", screen);
      Assert.Equal("picture2", EngineHost.find("puzzleSolve/puzzleSolveBinding/picture").GetComponent<RawImage>().texture.name);
      Assert.False(active("puzzleSolve/nextButton"));
    }

    [Fact]
    public void retryTakesThePartsOutAndNextWrapsAfterTheLastPuzzle() {
      var host = menu(puzzle: 2);
      host.run("click Main/miniGames/puzzle");
      host.run("click puzzle/puzzle2/button");
      host.run("click puzzleSolve/puzzleSolveBinding/part0");
      host.run("click puzzleSolve/puzzleSolveBinding/part1");
      host.run("click puzzleSolve/puzzleSolveBinding/retryButton");
      // Retry removes the placed parts and hides both buttons again.
      Assert.False(active("puzzleSolve/nextButton") || active("puzzleSolve/puzzleSolveBinding/retryButton"));
      host.run("click puzzleSolve/puzzleSolveBinding/part0");
      host.run("click puzzleSolve/puzzleSolveBinding/part1");
      host.run("click puzzleSolve/nextButton");
      // Next after the last puzzle, index 2, wraps to picture0.
      Assert.Equal("picture0", EngineHost.find("puzzleSolve/puzzleSolveBinding/picture").GetComponent<RawImage>().texture.name);
      host.run("back");
      Assert.Equal("Mini Game Puzzle", screen);
    }

    [Theory]
    [InlineData(true, true)]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void locksFollowRewardedMonetizationAndTheWholeGamePurchase(bool monetization, bool rewarded) {
      menu(gameCommon: $"{{\"monetizationEnabled\": {(monetization ? "true" : "false")}, \"rewardedVideoMonetizationEnabled\": {(rewarded ? "true" : "false")}}}");
      bool[] locks() => new[] { "memory", "matchShapes", "balloonPopping", "coloring", "puzzle" }.Select(g => locked("Main/miniGames/" + g)).ToArray();
      // Memory, coloring and puzzle stay open; match shapes and balloon popping are locked only
      // when rewarded videos are enabled.
      Assert.Equal(new[] { false, rewarded, rewarded, false, false }, locks());
      Assert.Equal(monetization, active("Main/miniGames/buyAllButton"));
      // Buying all_content unlocks every game: new bool[5] is all false.
      StandInIAB.last.purchase(new SubscriptionIAP("all_content"), new PurchaseDetails("all_content", "token"));
      Assert.Equal(new bool[5], locks());
    }

    [Fact]
    public void buyAllAsksTheStoreAndUnpaidKeepsTheLocks() {
      menu().run("click Main/miniGames/buyAllButton");
      Assert.Contains(log, l => l.Contains("MiniGames: SubscriptionIAP(all_content) not paid"));
      Assert.True(locked("Main/miniGames/matchShapes"));
    }

    [Fact]
    public void aLockedGameRunsOnlyWhenItsVideoIsWatchedAndClicksWaitForALoad() {
      // This class is registered before menu() starts the game, so the rewarded video it creates
      // never completes.
      AndroidDevice.registerJavaClass("com.beltelor.aerserv_wrapper.AerservInterstitial", typeof(SilentAerserv));
      var host = menu(rewarded: "\"Aerserv\"");
      host.run("click Main/miniGames/balloonPopping");
      host.run("frames 660");
      // After the timeout the locked game does not open.
      Assert.Contains(log, l => l.Contains("Rewarded show timeout"));
      Assert.Equal("Mini Games", screen);
      Assert.False(SceneManager.GetSceneByName("balloonPopping").isLoaded);
      EngineHost.click(EngineHost.find("Main/miniGames/memory"));
      // Both clicks land before any frame passes: the first opens Memory, and the second is
      // ignored while that load is pending.
      EngineHost.click(EngineHost.find("Main/miniGames/coloring"));
      host.run("frames 60");
      Assert.Equal("Mini Game Memory", screen);
      Assert.False(SceneManager.GetSceneByName("coloring").isLoaded);
    }

    [Fact]
    public void tooFewCarsShowTheErrorDialogAndEnoughOpenTheGame() {
      var host = menu(cars: 3);
      host.run("click Main/miniGames/memory");
      Assert.Equal("Mini Games", screen);
      Assert.True(cameraOn);
      Assert.True(active("Main/canvas/shortInfoDialog(Clone)"));
      // Memory needs six cars, so three cars give the error dialog and the menu stays.
      Assert.Contains(log, l => l.Contains("Memory was given insufficient number of cars (given 3, required 6)."));
      host.run("click Main/miniGames/matchShapes");
      // Match shapes opens with the same three cars.
      Assert.Equal("Mini Game Match Shapes", screen);
    }
  }
}
