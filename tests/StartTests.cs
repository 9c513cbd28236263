/*
 * Starts the whole game under different environment settings and checks where it ends up, using
 * captured Unity log messages and active scene objects. The settings are the flavor, the paths of
 * config files and a prefs file. The constructor clears the five settings after they are saved in
 * before, and hooks the log. Dispose unhooks the log, restores the settings and deletes the temp
 * folder. start() can stop before the consent and age gates, so tests can check what a second
 * start remembers.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Overlay = com.beltelor.LORVARELGame.InfoOverlay.InfoOverlay;

namespace Tests {
  public class StartTests : IDisposable {
    static readonly string[] settings = { "GAME_FLAVOR", "LORVAREL_CONFIG_GAME_COMMON", "LORVAREL_CONFIG_GAME", "LORVAREL_CONFIG_LORVAREL", "UNITY_PLAYERPREFS" };
    /// <summary>
    /// Field initializers run before the constructor body, so these are the values from before the
    /// constructor clears the settings.
    /// </summary>
    readonly string[] before = settings.Select(Environment.GetEnvironmentVariable).ToArray();
    readonly string dir = Directory.CreateTempSubdirectory("start-tests").FullName;
    readonly List<string> log = new List<string>();
    readonly LogCallback onLog;

    public StartTests() {
      foreach (var s in settings) Environment.SetEnvironmentVariable(s, null);
      onLog = (message, _, __) => log.Add(message);
      Application.logMessageReceived += onLog;
      EngineHost.reset();
      AndroidDevice.reset();
      PlayerPrefs.DeleteAll();
    }

    public void Dispose() {
      Application.logMessageReceived -= onLog;
      for (var i = 0; i < settings.Length; i++) Environment.SetEnvironmentVariable(settings[i], before[i]);
      EngineHost.reset();
      Directory.Delete(dir, true);
    }

    GameHost start(bool answerGates = true) {
      var host = new GameHost();
      host.start();
      if (!answerGates) return host;
      host.run("click Loader/consentGate/continueButton");
      host.run("type Loader/ageGate/dateInput 2000-01-01");
      host.run("click Loader/ageGate/confirm");
      return host;
    }

    /// <summary>
    /// Both the log line and the active start screen are needed, so neither a screen that was built
    /// but is hidden nor a log line alone counts.
    /// </summary>
    bool onStartScreen =>
      logged("ScreenController: showing Start") && EngineHost.find("Main/startScreen") is GameObject s && s.activeInHierarchy;
    bool logged(string part) => log.Any(l => l.Contains(part));

    string file(string text) {
      var path = Path.Combine(dir, "config.json");
      // With null nothing is written, so the path names a missing file, which is how the "neither
      // fetched nor cached" case is made.
      if (text != null) File.WriteAllText(path, text);
      return path;
    }

    [Fact]
    public void startsThroughTheGatesToTheStartScreen() {
      start();
      Assert.True(onStartScreen);
      Assert.False(SceneManager.GetSceneByName("Loader").isLoaded);
    }

    [Fact]
    public void consentAndAgeAreRememberedOnASecondStart() {
      // The prefs live in a file, so they survive the engine reset. The second start can then skip
      // both gates.
      Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(dir, "prefs.json"));
      EngineHost.reset();
      start();
      Assert.True(logged("ConsentShown"));
      EngineHost.reset();
      log.Clear();
      start(answerGates: false);
      Assert.True(onStartScreen);
      Assert.False(logged("ConsentShown"));
      // The age comes from the remembered birth date 2000-01-01 and the current year.
      Assert.True(logged($"playerAge=Some(Age({DateTime.Now.Year - 2000}))"));
    }

    [Fact]
    public void aStoredDateThatGivesNoAgeCountsAsAgeZero() {
      // A birth date one year in the future yields no age. It is counted as age 0, and data
      // monetization is turned off. The consent gate is still shown, because only the date was
      // stored.
      PrefVal.player.custom("date_of_birth", Option<DateTime>.None, SerializedRW.opt(SerializedRW.dateTime))
        .value = DateTime.Now.AddYears(1).some();
      start(answerGates: false).run("click Loader/consentGate/continueButton");
      Assert.True(onStartScreen);
      Assert.True(logged("playerAge=Some(Age(0))"));
      Assert.True(logged("Data monetization disabled"));
    }

    [Fact]
    public void theConsoleOpensInTheRunningGameAndShowsABanner() {
      var host = start();
      host.run("console");
      // The console is static, so earlier tests' games have commands too: the running game's come last.
      host.run($"console {DConsole.instance.commands.Select(c => c.ToString()).ToList().LastIndexOf("Default/Show banner") + 1}");
      // The overlay shows bannerShowing: the network's number and "b".
      Assert.Equal($"{(ushort) AdNetwork.Smaato}b", Overlay.instance.text.get);
    }

    [Theory]
    [InlineData("GAME_COMMON", "{\"game\": {\"targetFPS\": 30}}", 30, "showing Start")]
    [InlineData("GAME_COMMON", null, 60, "Config game-common is neither fetched nor cached, using the default")]
    [InlineData("GAME_COMMON", "{oops", 60, "Config game-common is bad, using the default")]
    [InlineData("LORVAREL", null, 60, "Ads: LorvarelAdsNoOpImpl")]
    public void aMissingOrBadConfigFallsBackToItsDefault(string config, string text, int fps, string message) {
      Environment.SetEnvironmentVariable("LORVAREL_CONFIG_" + config, file(text));
      // The frame rate is reset before the start, so the check sees the value set by the config,
      // or the default of 60.
      Application.targetFrameRate = -1;
      start();
      Assert.True(onStartScreen);
      Assert.Equal(fps, Application.targetFrameRate);
      Assert.True(logged(message));
    }

    [Fact]
    public void withInitAtTheFirstLevelLoadTheAdsStartThereAndNotBefore() {
      Environment.SetEnvironmentVariable("LORVAREL_CONFIG_GAME_COMMON", file("{\"game\": {\"init\": {\"initLORVARELConfigAtNthLevelLoad\": 1}}}"));
      var host = start();
      host.run("click Main/startScreen/play");
      host.run("click Main/worldSelect/moto");
      // Without the fallback, ads would start before a level. With
      // initLORVARELConfigAtNthLevelLoad = 1 they start only when the first level loads.
      Assert.False(logged("Ads: Lorvarel"));
      host.run("click Main/levelSelect/grid/carousel/page1/level1");
      Assert.True(logged("Ads: LorvarelAdsImpl"));
    }

    [Theory]
    [InlineData("Moto", "AdvancedMotoGameConfig")]
    [InlineData("Ponies", "PonyGameConfig")]
    [InlineData("OnlineFotos", "guaranteedCarWinningAfter=[2,5]")]
    [InlineData("Bogus", null)]
    public void eachFlavorStartsWithItsGameConfig(string flavor, string config) {
      Environment.SetEnvironmentVariable("GAME_FLAVOR", flavor);
      Environment.SetEnvironmentVariable("LORVAREL_CONFIG_GAME", file("{\"game\": {\"guaranteedCarWinningAfter\": [2, 5]}}"));
      start();
      if (config == null) {
        Assert.False(onStartScreen);
        // An unknown flavor never reaches the start screen. The log reports it as -1.
        Assert.True(logged("Unknown game flavor: -1"));
        return;
      }
      Assert.True(onStartScreen);
      DConsole.instance.show();
      // The last parseConfigsStage/game command belongs to this start. Its output shows the config
      // class chosen for the flavor, or, for OnlineFotos, the value from the game config file.
      Assert.Contains(config, DConsole.instance.commands.Last(c => c.ToString() == "parseConfigsStage/game").run());
    }
  }
}
