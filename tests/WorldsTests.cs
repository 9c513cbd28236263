/*
 * Covers the world select, the level select with its fuel and pages, and the unlocking of locked
 * worlds by rewarded ad, by store purchase or by coins. Some tests drive the whole game through
 * GameHost. Others build single components with EngineHost.create and feed them models made here.
 * Analytics records the events it is sent, and Ads lets a test set ad availability and decide how
 * each ad was watched. The constructor captures the Unity log into log. Dispose clears the two
 * settings that tests set and resets the device and the engine.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Code;
using Assets.Code.Models;
using Assets.Code.Screens.ScreenElements;
using Assets.Code.Screens.Unlock;
using Assets.modules.legacy_block_bar;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using Example;
using UnityEngine;
using UnityEngine.UI;

namespace Tests {
  public class WorldsTests : IDisposable {
    class Analytics : LORVARELAnalytics {
      public readonly List<string> events = new List<string>();
      public void report(AnalyticsEvent e) => events.Add(e.ToString());
    }

    // Rewarded ads: the test sets availability, whether there is an ad and how it was watched.
    class Ads : LORVARELAds {
      public readonly IRxRef<bool> available = RxRef.a(false);
      public bool hasAd = true;
      /// <summary>
      /// Replaced on every showRewarded call, so each watch() completes the promise of its own ad.
      /// </summary>
      public Promise<bool> watched;
      public Option<RewardedAdResult> showRewarded(string s) =>
        hasAd ? new RewardedAdResult(AdNetwork.UnityAds, Future<bool>.async(out watched)).some() : default;
      public IRxVal<bool> rewardedAdAvailable => available;
      public Option<AdNetwork> showInterstitial(string s) => default;
      public Option<AdNetwork> showBanner(string s) => default;
      public void hideBanner() { }
      public void suicide() { }
      public bool bannerLoaded => false;
      public bool suicided => false;
      public bool networkInitialized(AdNetwork n) => false;
      public IRxVal<Option<AdNetwork>> bannerShowing => null;
      public AdNetworkSignals signals => null;
      public Option<LazyVal<LorvarelOfferwall>> offerwall => default;
    }

    readonly List<string> log = new List<string>();
    readonly LogCallback onLog;

    public WorldsTests() {
      onLog = (message, _, __) => log.Add(message);
      Application.logMessageReceived += onLog;
      EngineHost.reset();
      AndroidDevice.reset();
      PlayerPrefs.DeleteAll();
    }

    public void Dispose() {
      Application.logMessageReceived -= onLog;
      foreach (var setting in new[] { "GAME_TESTING_SHORTCUTS", "UNITY_PLAYERPREFS" }) Environment.SetEnvironmentVariable(setting, null);
      AndroidDevice.reset();
      EngineHost.reset();
    }

    static GameObject at(string path) => EngineHost.find(path);
    static bool shown(string path) => at(path) is GameObject g && g.activeInHierarchy;
    static string text(string path) => at(path).GetComponent<Text>().text;
    static BlockBar bar(string path) => at(path).GetComponent<BlockBar>();

    // The running game at world select.
    static GameHost worldSelect() {
      var host = new GameHost();
      host.start();
      host.run("click Loader/consentGate/continueButton");
      host.run("type Loader/ageGate/dateInput 2000-01-01");
      host.run("click Loader/ageGate/confirm");
      host.run("click Main/startScreen/play");
      return host;
    }

    /// <summary>
    /// A world with a level count that the test can change, 0 when none is given, and a price that
    /// never arrives.
    /// </summary>
    static WorldModel world(IRxVal<int> levelsCompleted = null) => new WorldModel(
      EngineHost.create<WorldBinding>(), RxVal.a(0), levelsCompleted ?? RxVal.a(0),
      new IAPState(Future<IAPPrice>.unfulfilled, RxRef.a(F.none<Future<PurchaseDetails>>()))
    );

    [Fact]
    public void aWorldOpensItsLevelSelectWhereALevelUsesFuelAndPlays() {
      PlayerPrefs.SetInt("world.moto.stars", 7);
      var host = worldSelect();
      host.run("click Main/worldSelect/moto");
      Assert.True(shown("Main/levelSelect"));
      Assert.Equal("7", text("Main/levelSelect/stars/text"));
      // A full tank holds 5, and the refill button is hidden while the tank is full.
      Assert.Equal(5u, bar("Main/levelSelect/fuel/bar").activeActions);
      Assert.False(shown("Main/levelSelect/fuel/refillButton"));
      Assert.True(shown("Main/levelSelect/map/spot2/level2"));
      host.run("click Main/levelSelect/grid/carousel/page2/level3");
      // The log uses zero-based indexes: the button level3 is logged as Level#2. Playing it uses
      // up one unit of fuel and shows the refill button.
      Assert.Contains("LevelSelect: moto Level#2: playing", log);
      Assert.Equal(4u, bar("Main/levelSelect/fuel/bar").activeActions);
      Assert.True(at("Main/levelSelect/fuel/refillButton").activeSelf);
    }

    [Fact]
    public void aNewStartHasTheFuelLeftPlusWhatTheClockRefilledSince() {
      // Each run gets its own prefs file, so the fuel and the refill time survive the engine
      // reset.
      var prefs = Path.Combine(Path.GetTempPath(), $"worlds-tests-{Guid.NewGuid()}.json");
      Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", prefs);
      EngineHost.reset();
      var host = worldSelect();
      foreach (var line in new[] { "click Main/worldSelect/fire", "click Main/levelSelect/grid/carousel/page1/level1", "back",
        "click Main/play/pausePanel/home", "click Main/startScreen/play", "click Main/worldSelect/fire", "click Main/levelSelect/grid/carousel/page1/level1" })
        host.run(line);
      // Moving the last refill back ten minutes makes the next start add one refilled unit, giving
      // 5 − 2 + 1 = 4.
      PrefVal.player.dateTime("fuel_last_refill", DateTime.Now).value -= TimeSpan.FromMinutes(10);
      EngineHost.reset();
      host = new GameHost();
      host.start();
      // The gates are remembered in the prefs file, so the second start goes straight to the start
      // screen.
      host.run("click Main/startScreen/play");
      host.run("click Main/worldSelect/fire");
      Assert.Equal(4u, bar("Main/levelSelect/fuel/bar").activeActions);
      File.Delete(prefs);
    }

    [Fact]
    public void aLockedWorldUnlocksByWatchingARewardedAd() {
      var host = worldSelect();
      host.run("click Main/worldSelect/mountain");
      Assert.True(shown("Main/worldUnlock"));
      // Steps for up to 600 frames until the watch button shows.
      for (var i = 0; i < 600 && !shown("Main/worldUnlock/_watchAd"); i++) EngineHost.step();
      host.run("click Main/worldUnlock/_watchAd");
      Assert.Contains(log, l => l.Contains("IncentivizedView(network=UnityAds, fullView=True, analyticsScreenName=World Unlock)"));
      Assert.True(shown("Main/worldSelect"));
      host.run("click Main/worldSelect/mountain");
      Assert.True(shown("Main/levelSelect"));
    }

    [Fact]
    public void theStorePricesShowOnTheBuyButtonsAndOnlyAPaidPurchaseUnlocks() {
      var host = worldSelect();
      host.run("click Main/worldSelect/moon");
      Assert.Equal("$1.99", text("Main/worldUnlock/oneItemPrice"));
      Assert.Equal("$4.99", text("Main/worldUnlock/allContentPrice"));
      host.run("click Main/worldUnlock/_buyOneItem");
      // The buy click alone gives no payment. Only after the store reports the purchase does the
      // same click unlock the world.
      Assert.Contains("WorldUnlock: SubscriptionIAP(world.moon) not paid", log);
      Assert.True(shown("Main/worldUnlock"));
      StandInIAB.last.purchase(new SubscriptionIAP("world.moon"), new PurchaseDetails("world.moon", "token"));
      host.run("click Main/worldUnlock/_buyOneItem");
      Assert.True(shown("Main/worldSelect"));
      host.run("click Main/worldSelect/moon");
      Assert.True(shown("Main/levelSelect"));
    }

    [Fact]
    public void aPriceShowsOnlyOnceItArrivesAndAStaleOneIsIgnored() {
      var button = EngineHost.create<Image>();
      var label = EngineHost.create<Text>();
      button.gameObject.SetActive(false);
      var request = F.none<ISubscription>();
      var stale = Future<IAPPrice>.async(out var staleP);
      var latest = Future<IAPPrice>.async(out var latestP);
      // Each call replaces request, so the completion of an earlier price no longer reaches the
      // button or the label. The button stays hidden until the latest price arrives.
      ItemUnlockScreen.Init.setPrice(new IAPState(stale, null), button, label, ref request);
      ItemUnlockScreen.Init.setPrice(new IAPState(latest, null), button, label, ref request);
      staleP.complete(new IAPPrice("$9.99"));
      Assert.False(button.gameObject.activeSelf);
      Assert.Equal("", label.text);
      latestP.complete(new IAPPrice("$0.99"));
      Assert.True(button.gameObject.activeSelf);
      Assert.Equal("$0.99", label.text);
    }

    [Fact]
    public void aRewardedVideoUnlocksOnlyWhenWatchedToTheEnd() {
      var ads = new Ads();
      var analytics = new Analytics();
      var screen = new WorldUnlockScreen.Init(EngineHost.create<WorldUnlockScreen>(), Future.successful<LORVARELAds>(ads), analytics, RxVal.a(world()));
      var granted = 0;
      screen.watchedIncentivized.subscribe(_ => granted++);
      screen.buyWithCoins.gameObject.SetActive(false);
      screen.onEnter();
      Assert.False(screen.hasActiveButtons);
      ads.available.value = true;
      Assert.True(screen.hasActiveButtons);
      // The value before the first comma after "=" is taken from each IncentivizedButtonRender
      // event: first rendered off, then on once an ad is available.
      Assert.Equal(new[] { "False", "True" }, analytics.events.Where(e => e.Contains("IncentivizedButtonRender")).Select(e => e.Split('=', ',')[1]));

      // Clicks the watch button, then finishes that ad, watched to the end or not.
      void watch(bool toTheEnd) {
        EngineHost.click(screen.watchAd.gameObject);
        ads.watched.tryComplete(toTheEnd);
      }
      watch(false);
      Assert.Equal(0, granted);
      watch(true);
      Assert.Equal(1, granted);
      // No ad to show: nothing, unless testing shortcuts are on.
      ads.hasAd = false;
      watch(true);
      Assert.Equal(1, granted);
      // With testing shortcuts on, a click grants the reward even when there is no ad.
      Environment.SetEnvironmentVariable("GAME_TESTING_SHORTCUTS", "true");
      watch(true);
      Assert.Equal(2, granted);
    }

    [Fact]
    public void coinsBuyALockedWorldOnlyWhenThereAreEnough() {
      PlayerPrefs.SetInt("coins", 150);
      var host = worldSelect();
      host.run("click Main/worldSelect/moon");
      // 150 coins are not enough for the moon at 300, so nothing is taken. The mountain costs 100,
      // which leaves 50.
      Assert.Equal("300", text("Main/worldUnlock/_coinPrice"));
      host.run("click Main/worldUnlock/_buyWithCoins");
      Assert.True(shown("Main/worldUnlock"));
      Assert.Equal(150, PlayerPrefs.GetInt("coins"));
      host.run("back");
      host.run("click Main/worldSelect/mountain");
      host.run("click Main/worldUnlock/_buyWithCoins");
      Assert.Equal(50, PlayerPrefs.GetInt("coins"));
      host.run("click Main/worldSelect/mountain");
      Assert.True(shown("Main/levelSelect"));
    }

    [Fact]
    public void fogShowsTheBlocksWhoseInclusiveBoundsHoldTheLevelsCompleted() {
      var fog = EngineHost.create<AdvancedMapFog>();
      AdvancedMapFog.FogBlockData block(int min, int max, int width) =>
        new AdvancedMapFog.FogBlockData { go = new GameObject(), minLevel = min, maxLevel = max, scrollWidth = width };
      fog.blockDatas = new[] { block(3, 5, 300), block(5, 9, 500) };
      var levels = RxRef.a(2);
      fog.init(world(levels));
      // The blocks cover 3–5 and 5–9, both bounds included. At 2 neither shows and the width is
      // 100. At 3 the first shows with 300. At 5 both show with 500. At 9 only the second shows.
      // At 10 neither shows and the width stays 500.
      foreach (var (completed, first, second, width) in new[] { (2, false, false, 100), (3, true, false, 300), (5, true, true, 500), (9, false, true, 500), (10, false, false, 500) }) {
        levels.value = completed;
        Assert.Equal((first, second, width), (fog.blockDatas[0].go.activeSelf, fog.blockDatas[1].go.activeSelf, (int) fog.scrollContent.sizeDelta.x));
      }
    }

    [Fact]
    public void theRefillTimerCountsDownUntilTheTankIsFull() {
      (BlockBar, GameObject, Text) elements(AdvancedGameModel model) {
        var fuel = EngineHost.create<WorldFuel>();
        var timer = EngineHost.create<RefillTimer>();
        timer.prefix = "in ";
        fuel.initAdvanced(model);
        timer.initAdvanced(model);
        return (fuel.GetComponentInChildren<BlockBar>(), fuel.transform.Find("refillButton").gameObject, timer.timer);
      }
      // Two units, refilled one at a time every 65 seconds.
      var slow = new AdvancedGameModel(2, TimeSpan.FromSeconds(65));
      var (bar, refill, timer) = elements(slow);
      EngineHost.step(61);
      Assert.Equal((2u, 2u, false, ""), (bar.maxActions, bar.activeActions, refill.activeSelf, timer.text));
      Assert.True(slow.tryUse());
      EngineHost.step(90);
      // Once a unit is used, the refill button shows and the timer counts down, reading 1:04 after
      // 90 frames. The third use fails because the tank is empty.
      Assert.Equal((1u, true, "in 1:04"), (bar.activeActions, refill.activeSelf, timer.text));
      Assert.True(slow.tryUse());
      Assert.False(slow.tryUse());

      // A unit that refills at once: the next tick shows the tank full again.
      var quick = new AdvancedGameModel(2, TimeSpan.Zero);
      (bar, refill, timer) = elements(quick);
      quick.tryUse();
      Assert.True(refill.activeSelf);
      EngineHost.step(90);
      Assert.Equal((2u, false, ""), (bar.activeActions, refill.activeSelf, timer.text));
    }

    [Fact]
    public void theGridPagesItsLevelsWithNextAndPagination() {
      var host = worldSelect();
      host.run("click Main/worldSelect/moto");
      const string grid = "Main/levelSelect/grid/";
      var pagination = bar(grid + "pagination");
      Assert.True(at(grid + "carousel/page1/level2") && at(grid + "carousel/page2/level3"));
      // Two pages, with the first page active. Next moves to page 2, and block1 of the pagination
      // goes back to page 1.
      Assert.Equal((2u, 1u), (pagination.maxActions, pagination.activeActions));
      host.run($"click {grid}nextPage");
      Assert.Equal(2u, pagination.activeActions);
      host.run($"click {grid}pagination/block1");
      Assert.Equal(1u, pagination.activeActions);
      // Coming back builds the pages afresh.
      host.run("back");
      host.run("click Main/worldSelect/fire");
      // Another world gets a rebuilt carousel of two pages. Its first level is logged as Level#0.
      Assert.Equal(2, at(grid + "carousel").transform.childCount);
      host.run($"click {grid}carousel/page1/level1");
      Assert.Contains("LevelSelect: fire Level#0: playing", log);
    }
  }
}
