/*
 * Tests the ad layer end to end on a simulated Android device. Most tests build ads from the
 * shipped JSON config, often with one section replaced, then drive time through EngineHost. They
 * check what gets shown, which analytics events were reported and which messages were logged.
 * Events and log messages collect in two lists owned by the instance, and failing Java ad classes
 * can be swapped in through AndroidDevice. The waterfall test drives an AdWaterfallController
 * directly instead, pushing statuses through Subjects by hand and counting fetches per network.
 * The constructor and Dispose reset the shared engine, device and prefs state around each test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using static com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using Age = com.beltelor.LORVARELGame.Data.Age;
using Gender = com.beltelor.LORVARELGame.Data.Gender;
using Overlay = com.beltelor.LORVARELGame.InfoOverlay.InfoOverlay;

namespace Tests {
  public class AdsTests : IDisposable {
    /// <summary>
    /// Stores each reported event as its ToString text. has matches by substring, so a test can
    /// check just an event's leading fields, as the Fetch assertions do with result=GotAd or
    /// result=Failure.
    /// </summary>
    class Analytics : LORVARELAnalytics {
      public readonly List<string> events = new List<string>();
      public void report(AnalyticsEvent e) => events.Add(e.ToString());
      public bool has(string s) => events.Any(e => e.Contains(s));
    }

    // Aerserv's Java interstitial (also its rewarded) with a show that never ends, or a load that throws.
    class SilentAerserv : AndroidStandIns.AerservInterstitial {
      public SilentAerserv(string p, AndroidJavaProxy l, bool t) : base(p, l, t) { }
      /// <summary>
      /// The empty body means the ad never reports a display or an end, so a rewarded show through
      /// it can only be settled by the timeout.
      /// </summary>
      public override void show() { }
    }
    class BrokenAerserv : AndroidStandIns.AerservInterstitial {
      public BrokenAerserv(string p, AndroidJavaProxy l, bool t) : base(p, l, t) { }
      /// <summary>
      /// Every fetch through this class throws; the last test expects each throw to be logged and
      /// the network skipped.
      /// </summary>
      public override void load() => throw new InvalidOperationException("load broke");
    }
    const string aerservJava = "com.beltelor.aerserv_wrapper.AerservInterstitial";

    readonly List<string> logs = new List<string>();
    readonly Analytics analytics = new Analytics();

    /// <summary>
    /// xUnit builds a new instance per test, so this reset runs before each one. The first test
    /// switches the platform to Linux to see the logger implementation chosen instead of real
    /// networks.
    /// </summary>
    public AdsTests() {
      EngineHost.reset(); AndroidDevice.reset(); PlayerPrefs.DeleteAll();
      Application.platform = RuntimePlatform.Android;
      Application.logMessageReceived += onLog;
    }

    // Clears the OGury stand-in's flag too, so its polling thread ends and the test process can exit.
    public void Dispose() {
      Application.logMessageReceived -= onLog;
      AndroidDevice.reset();
      Application.platform = RuntimePlatform.LinuxPlayer;
    }

    /// <summary>
    /// The lock keeps adds and counts from interleaving if a message is logged on another thread.
    /// </summary>
    void onLog(string m, string st, LogType t) { lock (logs) logs.Add(m); }
    int logged(string s) { lock (logs) return logs.Count(l => l.Contains(s)); }

    /// <summary>
    /// Walks up from the test binary's folder to the first ancestor holding 001_AssetsCode. When no
    /// ancestor has it, GetDirectoryName eventually yields null and Path.Combine throws.
    /// </summary>
    static LORVARELConfig shipped() {
      var dir = AppContext.BaseDirectory;
      while (!Directory.Exists(Path.Combine(dir, "001_AssetsCode"))) dir = Path.GetDirectoryName(dir);
      var json = File.ReadAllText(Path.Combine(dir, "001_AssetsCode", "configs", "lorvarel-game.json"));
      return CfgJson.parseJson(json, LORVARELConfig.parser(F.none<FallbackAdsCfg>())).rightValue.get;
    }

    /// <summary>
    /// The same ControllerCfg order the waterfall test uses, where 1 second acts as the fetch
    /// timeout and 5 seconds as the retry delay; here that means 15 and 30 seconds.
    /// </summary>
    static WaterfallCfg wf(params AdNetwork[] nets) =>
      new WaterfallCfg(nets, new ControllerCfg(Duration.fromSeconds(15), Duration.fromSeconds(30)));

    /// <summary>
    /// No age, gender or timing is given; purchased marks a user who paid for no ads.
    /// </summary>
    LORVARELAds create(LORVARELConfig cfg, bool purchased = false) => LORVARELAds_.create(
      cfg, analytics, new AdTargetingData(F.none<Age>(), F.none<Gender>()), F.none<ITiming>(), purchased
    );

    /// <summary>
    /// Steps until Time.time reaches seconds, so it relies on each step advancing time; with
    /// seconds already passed it steps nothing.
    /// </summary>
    static void at(float seconds) { while (Time.time < seconds) EngineHost.step(); }

    [Fact]
    public void shippedConfigServesBannerInterstitialAndRewarded() {
      var ads = create(shipped());
      Assert.IsType<LorvarelAdsImpl>(ads);
      // By second 6 the banner and a rewarded ad are loaded, yet an interstitial is still refused;
      // it is served only once time reaches 61.
      at(6);
      Assert.True(ads.bannerLoaded);
      Assert.True(ads.rewardedAdAvailable.value);
      Assert.Equal(F.some(AdNetwork.Smaato), ads.showBanner("Main"));
      Assert.Equal(F.none<AdNetwork>(), ads.showInterstitial("Main"));
      var rewarded = ads.showRewarded("Main").get;
      Assert.Equal(AdNetwork.UnityAds, rewarded.network);
      Assert.Equal("0b,7r", Overlay.instance.text.get);
      // The test expects the rewarded video to report a full view within two steps.
      EngineHost.step(2);
      Assert.Equal(F.some(true), rewarded.videoWatched.value);
      at(61);
      Assert.Equal(F.some(AdNetwork.Smaato), ads.showInterstitial("Main"));
      EngineHost.step(2);
      Assert.True(analytics.has("TryShowAd(format=Interstitial, analyticsScreenName=Main, filledWith=Some(Smaato))"));
      Assert.True(analytics.has("InterstitialDisplayed(network=Smaato, analyticsScreenName=Main, evt=Closed)"));
      Assert.True(analytics.has("IncentivizedView(network=UnityAds, fullView=True, analyticsScreenName=Main)"));

      // No ad sections or no ads part: nothing at all; no ad network on this platform: the logger.
      Assert.IsType<LorvarelAdsNoOpImpl>(create(new LORVARELConfig()));
      Application.platform = RuntimePlatform.LinuxPlayer;
      Assert.IsType<LorvarelAdsLoggerImpl>(create(shipped()));
    }

    [Fact]
    public void everyNetworkServesThroughItsStandIn() {
      // Only these five networks are expected to report Shown and Closed interstitial events; for
      // every other network both events must be absent.
      var reportsEvents = new[] { AdNetwork.Smaato, AdNetwork.AdBuddiz, AdNetwork.AdColony, AdNetwork.Supersonic, AdNetwork.OGury };
      foreach (var net in AdNetworkProvider.factories.Select(f => f.adNetwork)) {
        var cfg = shipped();
        // Each waterfall holds only the network under test, so any ad served must come from it.
        cfg.banner = new BannerCfg(BannerCfg.Type.Top, wf(net)).some();
        cfg.interstitials = new InterstitialsCfg(wf(net), F.none<FallbackAdsCfg>(), 0, 0).some();
        cfg.rewarded = new RewardedCfg(wf(net)).some();
        var factory = AdNetworkProvider.factories.First(f => f.adNetwork == net);
        var ads = create(cfg);
        EngineHost.step(6 * 60);
        Assert.True(ads.networkInitialized(net));
        var screen = net.ToString();
        if (factory.supports(AdType.Banner)) {
          Assert.Equal(F.some(net), ads.showBanner(screen));
          ads.hideBanner();
          Assert.Equal(F.none<AdNetwork>(), ads.bannerShowing.value);
        }
        Assert.Equal(F.some(net), ads.showInterstitial(screen));
        var rewarded = factory.supports(AdType.Rewarded) ? ads.showRewarded(screen).get : null;
        EngineHost.step(3);
        Assert.Equal(reportsEvents.Contains(net), analytics.has($"InterstitialDisplayed(network={net}, analyticsScreenName={screen}, evt=Shown)"));
        Assert.Equal(reportsEvents.Contains(net), analytics.has($"InterstitialDisplayed(network={net}, analyticsScreenName={screen}, evt=Closed)"));
        if (rewarded != null) Assert.Equal(F.some(true), rewarded.videoWatched.value);
        Assert.True(analytics.has($"Fetch(type=Interstitial, network={net}, result=GotAd"), net + " fetch");
        AndroidDevice.reset();
      }
    }

    [Fact]
    public void interstitialCooldownFirstDelayConsoleAndSuicide() {
      var cfg = shipped();
      // With 30 and 60 here, the test expects nothing before second 60. After that show at 60,
      // nothing comes until 90, 30 seconds later.
      cfg.interstitials = new InterstitialsCfg(cfg.interstitials.get.waterfallConfig, F.none<FallbackAdsCfg>(), 30, 60).some();
      var ads = create(cfg);
      at(59.9f);
      Assert.Equal(F.none<AdNetwork>(), ads.showInterstitial("s"));
      at(60);
      Assert.Equal(F.some(AdNetwork.Smaato), ads.showInterstitial("s"));
      at(89.9f);
      Assert.Equal(F.none<AdNetwork>(), ads.showInterstitial("s"));
      at(90);
      Assert.Equal(F.some(AdNetwork.Smaato), ads.showInterstitial("s"));
      Assert.Equal("0i", Overlay.instance.text.get);
      at(92);
      Assert.False(Overlay.instance.text.isSome);
      // The console's force show skips the cooldown.
      DConsole.instance.show();
      // Runs the last console command registered under prefix Default with that name, and returns
      // its result text.
      string run(string name) => DConsole.instance.commands.Last(c => c.prefix == "Default" && c.name == name).run();
      Assert.Equal("Some(Smaato)", run("Force show interstitial"));
      Assert.Equal("Some(Smaato)", run("Show banner"));
      Assert.Equal("False", run("suicided"));

      // After suicide the banner is hidden and never reloads, and banner and interstitial shows
      // return none, while a rewarded show still returns a value.
      ads.suicide();
      Assert.True(ads.suicided);
      Assert.Equal(F.none<AdNetwork>(), ads.bannerShowing.value);
      at(200);
      Assert.False(ads.bannerLoaded);
      Assert.Equal(F.none<AdNetwork>(), ads.showBanner("s"));
      Assert.Equal(F.none<AdNetwork>(), ads.showInterstitial("s"));
      Assert.True(ads.showRewarded("s").isSome);
    }

    [Fact]
    public void rewardedNeverEndingTimesOutToNotWatched() {
      // Aerserv shows now never end, so the rewarded result depends on the timeout alone.
      AndroidDevice.registerJavaClass(aerservJava, typeof(SilentAerserv));
      var cfg = shipped();
      cfg.rewarded = new RewardedCfg(wf(AdNetwork.Aerserv)).some();
      var ads = create(cfg);
      EngineHost.step(2);
      var rewarded = ads.showRewarded("s").get;
      // While the show is pending, UI input is off with a spinner. The result is still open at 9.9
      // s and settled as not watched by 10.2 s, with input back on, no IncentivizedView event and
      // one timeout log.
      Assert.Equal(AdNetworkSignals.DisableUIInput.WithSpinner, ads.signals.disableUIInput.value);
      Assert.Equal("4r", Overlay.instance.text.get);
      at(9.9f);
      Assert.False(rewarded.videoWatched.isCompleted);
      Assert.False(ads.rewardedAdAvailable.value);
      at(10.2f);
      Assert.Equal(F.some(false), rewarded.videoWatched.value);
      Assert.Equal(AdNetworkSignals.DisableUIInput.False, ads.signals.disableUIInput.value);
      Assert.False(analytics.has("IncentivizedView"));
      Assert.Equal(1, logged("Rewarded show timeout"));
      // Consumed at once, so the next one is fetched.
      EngineHost.step(2);
      Assert.True(ads.rewardedAdAvailable.value);
    }

    [Fact]
    public void waterfallOrderFallbackExpiryAndRefetch() {
      // fetches counts how often the controller started a fetch for each network index; statuses
      // carry each network's results, pushed by the test.
      var fetches = new int[3];
      var statuses = Enumerable.Range(0, 3).Select(_ => new Subject<IAdStatus<string>>()).ToArray();
      var nets = new[] { AdNetwork.Smaato, AdNetwork.AdColony, AdNetwork.OGury };
      var reports = new List<string>();
      var fallbacks = 0;
      // The last argument counts fallback calls and always offers one.
      var ctrl = new AdWaterfallController<string>(
        Enumerable.Range(0, 3).Select(i => AdWaterfallInit.a(nets[i], () => fetches[i]++, statuses[i])),
        new ControllerCfg(Duration.fromSeconds(1), Duration.fromSeconds(5)),
        (n, r, d) => reports.Add($"{n}:{r}"), Log.@default, () => { fallbacks++; return F.some("fallback"); }
      );
      void got(int i) => statuses[i].push(AdStatus<string>.GotAd.a(nets[i].ToString()));
      void fail(int i) => statuses[i].push(AdStatus<string>.Failure.generalInstance);
      // Only the first network is fetched at start. Failing it moves on to the second, whose
      // timeout after 1.1 s moves on to the third, giving [1,1,1].
      Assert.Equal(new[] { 1, 0, 0 }, fetches);
      fail(0);
      Assert.Equal(new[] { 1, 1, 0 }, fetches);
      at(1.1f);
      Assert.Equal(new[] { 1, 1, 1 }, fetches);
      Assert.Contains("AdColony:Timeout", reports);
      // The third and then the first network now hold an ad.
      got(2);
      got(0);
      Assert.True(ctrl.hasAd.value);
      // The earlier network wins; while an ad is taken the fallback serves and nothing is fetched.
      var ad = ctrl.retrieveAd().get;
      Assert.Equal(AdNetwork.Smaato, ad.network);
      Assert.False(ctrl.hasAd.value);
      var fb = ctrl.retrieveAd().get;
      Assert.Equal(AdNetwork.Fallback, fb.network);
      fb.consumed();
      Assert.Equal(new[] { 1, 1, 1 }, fetches);
      // Once the first network's ad is consumed, the third's held ad is served next. After that is
      // consumed too, only the first network has been fetched again: [2,1,1].
      ad.consumed();
      Assert.Equal(AdNetwork.OGury, ctrl.retrieveAd().get.network);
      ctrl.lastRetrievedAd.get.consumed();
      Assert.Equal(new[] { 2, 1, 1 }, fetches);
      // An expired ad is dropped, hasAd turns false and the first network is fetched again:
      // [3,1,1].
      got(0);
      statuses[0].push(AdStatus<string>.AdExpired.instance);
      Assert.False(ctrl.hasAd.value);
      Assert.Equal(new[] { 3, 1, 1 }, fetches);
      // All failed: nothing until retryDelay, then from the first again.
      fail(0); fail(1); fail(2);
      // Failing all three walks the rest of the waterfall once, [3,2,2], and the fallback count
      // stays at 1, from the single fallback served earlier.
      Assert.Equal(new[] { 3, 2, 2 }, fetches);
      Assert.Equal(1, fallbacks);
      var t = Time.time;
      at(t + 4.9f);
      Assert.Equal(3, fetches[0]);
      at(t + 5.1f);
      Assert.Equal(4, fetches[0]);
    }

    [Fact]
    public void offerwallOnlyWhenAllowedAndDeclared() {
      // Counts how often the "doesn't declare" warning is logged while building ads with a single
      // offerwall network; the offerwall is none in every case. Of the three cases, only
      // disableForNoAds together with a purchase logs nothing.
      Fn<bool, bool, int> selected = (disableForNoAds, purchased) => {
        var cfg = shipped();
        cfg.offerwalls = new OfferwallsCfg(disableForNoAds, new[] { AdNetwork.Supersonic });
        var before = logged("Supersonic offerwall selected from config, but it doesn't declare");
        Assert.Equal(F.none<LazyVal<LorvarelOfferwall>>(), create(cfg, purchased).offerwall);
        return logged("Supersonic offerwall selected from config, but it doesn't declare") - before;
      };
      Assert.Equal(1, selected(true, false));
      Assert.Equal(0, selected(true, true));
      Assert.Equal(1, selected(false, true));
    }

    [Fact]
    public void networkWhoseInitOrFetchThrowsIsPassedOver() {
      AndroidDevice.registerJavaClass(aerservJava, typeof(BrokenAerserv));
      var cfg = shipped();
      // The test expects the null adBuddiz section to end in one initialization error log and
      // Aerserv's fetch to throw, so the third network in the waterfall fills each interstitial.
      cfg.adBuddiz = null;
      cfg.banner = F.none<BannerCfg>();
      cfg.rewarded = F.none<RewardedCfg>();
      cfg.interstitials = new InterstitialsCfg(
        wf(AdNetwork.AdBuddiz, AdNetwork.Aerserv, AdNetwork.AdColony), F.none<FallbackAdsCfg>(), 0, 0
      ).some();
      var ads = create(cfg);
      EngineHost.step(2);
      Assert.Equal(F.some(AdNetwork.AdColony), ads.showInterstitial("s"));
      // After 70 more steps Aerserv has been tried twice, each failure logged, and the third
      // network still serves.
      EngineHost.step(70);
      Assert.Equal(F.some(AdNetwork.AdColony), ads.showInterstitial("s"));
      Assert.Equal(1, logged("Error while initializing AdBuddiz"));
      Assert.Equal(2, logged("Error while starting fetch for Aerserv"));
      Assert.True(analytics.has("Fetch(type=Interstitial, network=AdBuddiz, result=Failure"));
    }
  }
}
