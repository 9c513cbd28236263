/*
 * Tests the fallback interstitial promos as they load on Android. Each test resets the engine
 * host, the device and the player prefs, registers the module's assets and loads the module, then
 * gets a controller through tryLoadController with the test itself as the analytics sink. Every
 * analytics event lands in reported, and promoEvents narrows that list to (kind, SKU) pairs. Tests
 * request an interstitial, step frames and click objects under the controller's cloned canvas.
 * They then check the ad callbacks, the analytics pairs, the canvas state and the opened store
 * link.
 */
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.FallbackAds;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using UnityEngine;
using Kind = com.beltelor.LORVARELGame.Analytics.AE_LORVARELAds_FallbackInterstitial.Kind;

namespace Tests {
  public class FallbackAdsTests : LORVARELAnalytics {
    readonly List<AnalyticsEvent> reported = new List<AnalyticsEvent>();
    /// <summary>
    /// An explicit interface implementation that keeps events in report order, so tests can compare
    /// whole sequences.
    /// </summary>
    void LORVARELAnalytics.report(AnalyticsEvent evt) => reported.Add(evt);
    readonly FallbackAdsModule module;

    public FallbackAdsTests() {
      // xUnit builds a new instance for each test, so this reset runs before every test and no
      // state from an earlier test reaches the module.
      EngineHost.reset(); AndroidDevice.reset(); PlayerPrefs.DeleteAll();
      Application.platform = RuntimePlatform.Android;
      FallbackAdsAssets.register();
      // The load only finds the module because the register call above has already run.
      module = Resources.Load<FallbackAdsModule>("FallbackAdsModule");
    }

    string sku(int i) => module.interstitials[i].androidSKU;
    IEnumerable<(Kind, string)> promoEvents => reported.OfType<AE_LORVARELAds_FallbackInterstitial>().Select(e => (e.kind, e.androidSKU));
    /// <summary>
    /// tryLoadController still yields a controller when no promo can be shown; in that case only
    /// its interstitialFn is empty, as the last test checks.
    /// </summary>
    FallbackAdsController.Init load() => FallbackAdsModule.tryLoadController(this).get;
    /// <summary>
    /// Unity names instantiated copies with a "(Clone)" suffix; an empty path returns the canvas
    /// itself.
    /// </summary>
    static GameObject part(string path) => EngineHost.find("FallbackAdsController(Clone)/interstitialCanvas" + path);
    static int consoleCommands() {
      DConsole.instance.show();
      // Comparing this count before and after Dispose shows how many console commands the
      // controller owns.
      return DConsole.instance.commands.Count(c => c.prefix == nameof(FallbackAdsController));
    }

    [Fact] public void showsExitsAndRotatesPromosAcrossSessions() {
      var c = load();
      var events = new List<AdEvent>();
      Assert.Same(AdShowResult.success, c.interstitialFn.get(events.Add));
      Assert.True(c.isDisplaying);
      EngineHost.step(130); // the longest opening (scale, spin and punch) takes 2 s
      var exit = part("/interstitialBackground/exitButton");
      Assert.True(part("/interstitialBackground/imageToDisplay").activeSelf);
      Assert.True(exit.activeSelf);
      // The exit button is already active but still at zero scale; it grows in over the following
      // frames.
      Assert.Equal(Vector3.zero, exit.transform.localScale);
      EngineHost.step(210);
      Assert.Equal(Vector3.one, exit.transform.localScale);
      EngineHost.click(exit);
      EngineHost.step(65);
      Assert.Equal(new[] { AdEvent.Shown, AdEvent.Closed }, events);
      Assert.False(c.isDisplaying);
      Assert.False(part("").activeSelf);

      c.interstitialFn.get(events.Add);
      EngineHost.step(5);
      var n = consoleCommands();
      c.Dispose();
      // Dispose removes exactly two console commands.
      Assert.Equal(n - 2, consoleCommands());
      load().interstitialFn.get(_ => { });
      EngineHost.step(5);
      // The second request in a session shows the next promo, and a freshly loaded controller
      // starts again with sku(0).
      Assert.Equal(new[] { (Kind.Shown, sku(0)), (Kind.Shown, sku(1)), (Kind.Shown, sku(0)) }, promoEvents);
    }

    [Fact] public void downloadOpensStoreLinkAndRequestWhileDisplayingIsIgnored() {
      var c = load();
      List<AdEvent> events = new List<AdEvent>(), ignored = new List<AdEvent>();
      c.interstitialFn.get(events.Add);
      // This request arrives while the first promo is displaying, so its callback must never be
      // called.
      c.interstitialFn.get(ignored.Add);
      EngineHost.step(5);
      EngineHost.click(part("/interstitialBackground/imageToDisplay/downloadGameButton"));
      EngineHost.step(65);
      Assert.Empty(ignored);
      Assert.Equal(new[] { AdEvent.Shown, AdEvent.Clicked }, events);
      Assert.Equal(new[] { (Kind.Shown, sku(0)), (Kind.Clicked, sku(0)) }, promoEvents);
      // The referrer query is URL-encoded, so its own = and & appear as %3D and %26.
      Assert.StartsWith($"{(string) module.interstitials[0].link}&referrer=utm_source%3Dfallback_ads%26", Application.openedURLs.Single());
      Assert.False(c.isDisplaying);
    }

    [Fact] public void missingTextureLogsHidesAndFreesController() {
      // Registering a loader that returns null for sku(0)'s texture path makes the first promo
      // fail to load.
      Resources.register(FallbackAdsModule.interstitialRuntimePath(sku(0)).unityPath, () => null);
      var errors = new List<string>();
      LogCallback log = (m, _, t) => { if (t == LogType.Error) errors.Add(m); };
      Application.logMessageReceived += log;
      var c = load();
      var events = new List<AdEvent>();
      c.interstitialFn.get(events.Add);
      EngineHost.step(5);
      // The handler is removed before the asserts so it does not outlive this test.
      Application.logMessageReceived -= log;
      Assert.Contains(errors, m => m.Contains("Error while loading") && m.Contains(sku(0)));
      Assert.False(c.isDisplaying);
      Assert.False(part("").activeSelf);
      Assert.Empty(events);
      c.interstitialFn.get(events.Add);
      EngineHost.step(5);
      // After the failure the controller accepts the next request and shows sku(1), and the failed
      // promo reported no Shown event.
      Assert.Equal(new[] { AdEvent.Shown }, events);
      Assert.Equal(new[] { (Kind.Shown, sku(1)) }, promoEvents);
    }

    [Fact] public void allPromosInstalledGivesNoFallbackFunction() {
      // Once every promo's SKU is marked as installed, there is nothing left to promote.
      foreach (var i in module.interstitials) AndroidDevice.installedPackages.Add(i.androidSKU);
      Assert.True(load().interstitialFn.isNone);
    }
  }
}
