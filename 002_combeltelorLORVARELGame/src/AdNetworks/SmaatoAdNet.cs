/*
 * Registers Smaato as an Android banner and interstitial ad network through an AdNetworkProvider
 * factory. The initializer forces the shared lazy setup, then creates one interstitial listener,
 * one banner ad listener and one banner state listener. It can attach logging to them, and it
 * packs them with the Smaato config into FactoryData. createBanner and createInterstitial receive
 * that data, so every ad built by this factory shares those listener objects and their events.
 * Debug console commands, added each time the console is shown, let developers create, load, show
 * and hide these ads by hand.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.LORVARELLib.Android.Droid;
using static com.beltelor.LORVARELLib.Functional.F;
using static com.beltelor.LORVARELGame.LORVARELGame;


namespace com.beltelor.LORVARELGame.AdNetworks {
internal class SmaatoAdNet : AdNetworkProviderHelpers {
  public const AdNetwork NETWORK = AdNetwork.Smaato;

  /// <summary>
  /// lazy ensures that setUnity is called on the object returned by BannerAnimator.getInstance no
  /// more than once; both this class and SmaatoVideoAdNet force it through getM before they build
  /// ads.
  /// </summary>
  public static readonly LazyVal<Unit> lazyInit = lazy(() => {
    csjo(javaClass("com.smaato.soma.bannerutilities.BannerAnimator"), "getInstance")
      .Call("setUnity", true);

    return unit;
  });

  /// <summary>
  /// Adds Create, Load and Show commands for one ad type. The Ref starts with an unfulfilled
  /// Future, and each Create replaces it. Load and Show read the Ref when run, so they act on the
  /// most recently created ad. The Ref is returned so callers can query it, as the interstitial
  /// check below does.
  /// </summary>
  public static Ref<Future<A>> registerDConsole<A>(
    DConsoleRegistrar r, string name, Fn<Future<A>> create
  ) 
    where A : SmaatoAd 
  {
    var ad = Ref.a(Future<A>.unfulfilled);
    r.register(string.Format("Create {0}", name),
      () => ad.value = create());
    var hasObj = new HasObjFn<A>(() => ad.value.value);
    r.register(string.Format("Load {0}",   name), hasObj, a => a.load());
    r.register(string.Format("Show {0}",   name), hasObj, a => a.show());
    return ad;
  }

  static readonly AdNetworkProvider.IFactory factory =
    new AdNetworkProvider.Factory<FactoryData>(
      AdNetwork.Smaato,
      new[] { RuntimePlatform.Android },
      initializer: initData => {
        // force lazy initialization
        lazyInit.getM();
        var config = initData.cfg;
        var interstitialListener = new SmaatoInterstitialAdListener();
        var bannerListener = new SmaatoBannerAdListener();
        var stateListener = new SmaatoBannerStateListener();

        // Logging handlers are attached only if adNetworkLogging is on when the initializer runs;
        // turning it on later adds none.
        if (adNetworkLogging.value) {
          bannerListener.bannerReady += logger0(AdNetwork.Smaato, "bannerReady");
          bannerListener.bannerLoadFailed += loggerAct<string>(
            AdNetwork.Smaato,
            string.Format("{0}", "bannerLoadFailed")
          );
          bannerListener.bannerNoFill += logger0(AdNetwork.Smaato, "bannerNoFill");
          stateListener.willOpenLandingPage += logger0(AdNetwork.Smaato, "willOpenLandingPage");
          stateListener.willCloseLandingPage += logger0(AdNetwork.Smaato, "willCloseLandingPage");
          interstitialListener.failedToLoadAd += logger0(AdNetwork.Smaato, "interstitial " + "failedToLoadAd");
          interstitialListener.readyToShow += logger0(AdNetwork.Smaato, "interstitial " + "readyToShow");
          interstitialListener.willOpenLandingPage +=
            logger0(AdNetwork.Smaato, "interstitial " + "willOpenLandingPage");
          interstitialListener.willClose += logger0(AdNetwork.Smaato, "interstitial " + "willClose");
          interstitialListener.willShow += logger0(AdNetwork.Smaato, "interstitial " + "willShow");
        }

        // Creates ref and events. 
        var interstitialShowing = RxRef.a(false);
        // The flag follows the interstitial's show and close events.
        interstitialListener.willShow += () => interstitialShowing.value = true;
        interstitialListener.willClose += () => interstitialShowing.value = false;

        // DConsole
        DConsole.instance.onShow += dc => {
          // This handler runs on each console show and builds new local banner and interstitial
          // references every time.
          var dcns = dc.registrarFor(AdNetwork.Smaato.ToString());
          foreach (var type in bannerTypes) {
            // banner is declared inside the loop, so each banner type keeps its own created
            // instance, and Create replaces it.
            Option<SmaatoBanner> banner = Option<SmaatoBanner>.None;
            Fn<Option<SmaatoBanner>> createBanner = () =>
              banner = some(new SmaatoBanner(config.smaato, type, stateListener, bannerListener));
            var hasObj = new HasObjFn<SmaatoBanner>(() => banner);
            dcns.register("Create banner " + type, createBanner);
            dcns.register("Show banner", hasObj, _ => _.setVisibility(true));
            dcns.register("Hide banner", hasObj, _ => _.setVisibility(false));
            // b is a foreach variable, so each registered lambda captures its own bool value.
            foreach (var b in DConsole.bools) dcns.register("banner autoReload = " + b, hasObj, a => a.setAutoReloadEnabled(b));
          }

          // interstitial
          var interstitial = registerDConsole(dcns, "interstitial", () => SmaatoInterstitial.a(config.smaato, interstitialListener));
          // exists gives false while the interstitial Future has no value yet, or when the ad is
          // not ready.
          dcns.register("Has interstitial?", () => interstitial.value.value.exists(_ => _.isInterstitialReady));
        };

        return createData(new FactoryData(
          config.smaato, interstitialListener, interstitialShowing, stateListener, bannerListener
        ));
      },

      // BANNER
      createBanner: (data, type) => {
        var cfg = data.cfg;
        // A reload frequency of zero turns auto-reload off.
        var autoReload = cfg.bannerReloadFrequency != 0;

        // Both paths build banners from the same shared state and ad listeners held in data.
        Fn<SmaatoBanner> createBanner = () => new SmaatoBanner(cfg, type, data.stateListener, data.adListener);

        // With preloading, one banner is made up front and kept, and show and hide only toggle its
        // visibility and auto-reload. Without preloading, a banner is created on each create call
        // and destroyed through destroy.
        if (data.cfg.preloadBanner) {
          // isShowing mutes availability pushes while the banner is visible, so load results that
          // arrive during display are not reported as cache changes.
          var isShowing = false;
          var banner = createBanner();
          var onAvailabilityChange = new Subject<CacheResult>();
          // data.adListener is shared, so this subject also receives events raised for any other
          // banner that uses the same listener.
          data.adListener.bannerReady += () => { if (!isShowing) onAvailabilityChange.push(CacheResult.Ad); };
          data.adListener.bannerLoadFailed += _ => { if (!isShowing) onAvailabilityChange.push(CacheResult.Fail); };
          data.adListener.bannerNoFill += () => { if (!isShowing) onAvailabilityChange.push(CacheResult.NoFill); };

          return bannerFns(
            AdNetwork.Smaato,
            load: () => banner.load(),
            show: () => {
              isShowing = true;
              banner.setVisibility(true);
              // Auto-reload is set up on each show and switched off on hide, so reloading is
              // enabled only while the banner is visible.
              banner.setAutoReloadFrequency((int) cfg.bannerReloadFrequency);
              banner.setAutoReloadEnabled(autoReload);
            },
            hide: () => {
              isShowing = false;
              banner.setVisibility(false);
              banner.setAutoReloadEnabled(false);
            },
            onAvailabilityChange,
            checkIfHasAdNow: none<CheckIfHasAdNow>()
          );
        }
        else return bannerFnsWithoutCachingCreateAndDestroy(
          AdNetwork.Smaato,
          create: () => {
            var banner = createBanner();
            // Load is requested before auto-reload is set up; a frequency of zero turns it off, as
            // in the preload path.
            banner.load();
            banner.setAutoReloadFrequency(cfg.bannerReloadFrequency.toIntClamped());
            banner.setAutoReloadEnabled(autoReload);
            return banner;
          },
          destroy: b => b.destroy()
        );
      },

      // INTERSTITIAL
      createInterstitial: data => {
        // Each createInterstitial call makes one interstitial, and load and show wait on its
        // Future through onComplete.
        var interstitial = SmaatoInterstitial.a(data.cfg, data.interstitialListener);
        var cacheResult = new Subject<CacheResult>();
        // These handlers join the shared interstitial listener, so every interstitial built from
        // the same data reports through each subject.
        data.interstitialListener.readyToShow += () => cacheResult.push(CacheResult.Ad);
        data.interstitialListener.failedToLoadAd += () => cacheResult.push(CacheResult.Fail);
        var events = new SingleSubscriberAdEventListeners();
        data.interstitialListener.willShow += () => events.shown.push(unit);
        data.interstitialListener.willClose += () => events.closed.push(unit);
        data.interstitialListener.willOpenLandingPage += () => events.clicked.push(unit);
        return interstitialFns(AdNetwork.Smaato,
          loadUncached: () => interstitial.onComplete(i => i.load()),
          showUncached: report => interstitial.onComplete(i => {
            // report is subscribed just before show so that the shown, closed and clicked events
            // reach this caller; opening the landing page counts as a click.
            events.subscribe(report);
            i.show();
          }),
          cacheResult: cacheResult,
          isReady: some(new CheckIfHasAdNow(() => interstitial.value.exists(i => i.isInterstitialReady)))
        );
      },
      createRewarded: null,
      unfocused: null
    );

  public static AdNetworkProvider.IFactory Factory =>
    factory;

  /// <summary>
  /// Carries the config and the listener objects created once in the initializer to every
  /// createBanner and createInterstitial call.
  /// </summary>
  internal struct FactoryData {
    public readonly SmaatoCfg cfg;
    public readonly SmaatoInterstitialAdListener interstitialListener;
    public readonly IRxRef<bool> interstitialShowing;
    public readonly SmaatoBannerStateListener stateListener;
    public readonly SmaatoBannerAdListener adListener;

    public FactoryData(
      SmaatoCfg cfg, SmaatoInterstitialAdListener interstitialListener, IRxRef<bool> interstitialShowing,
      SmaatoBannerStateListener stateListener, SmaatoBannerAdListener adListener
    ) {
      this.cfg = cfg;
      this.interstitialListener = interstitialListener;
      this.interstitialShowing = interstitialShowing;
      this.stateListener = stateListener;
      this.adListener = adListener;
    }
  }

  public class SmaatoBanner : StandardBanner {
    // must be int to prevent unboxing nulls
    private const int LEADERBOARD = 2;

    private const int BANNER_320_50 = 0;

    /// <summary>
    /// The Java constructor takes the activity, IDs, a top placement flag, a size code chosen by
    /// isTablet, the COPPA flag, the state listener, the preload flag and the ad listener, in that
    /// order.
    /// </summary>
    public SmaatoBanner(SmaatoCfg cfg, BannerCfg.Type type, SmaatoBannerStateListener stateListener, SmaatoBannerAdListener adListener)
      : base(new AndroidJavaObject(
          "com.beltelor.smaato.banner.Banner",
          AndroidActivity.current.java, 
          cfg.publisherId, cfg.bannerAdSpaceId, type == BannerCfg.Type.Top, isTablet ? LEADERBOARD : BANNER_320_50, 
          cfg.bannerEnableCoppa, stateListener, cfg.preloadBanner, adListener
        )
      ) 
    {
      // Location, keywords and search query are applied after construction, and the two Options
      // apply only when they hold a value.
      setLocationUpdateEnabled(cfg.locationUpdate);
      foreach (var keywords in cfg.bannerKeywordList) setKeywordList(keywords);
      foreach (var searchQuery in cfg.bannerSearchQuery) setSearchQuery(searchQuery);
    }

    public void setLocationUpdateEnabled(bool enabled) => 
      java.Call("setLocationUpdateEnabled", enabled);
    public void setAutoReloadEnabled(bool autoReloadEnabled) => 
      java.Call("setAutoReloadEnabled", autoReloadEnabled);
    public void setAutoReloadFrequency(int autoReloadFrequency) => 
      java.Call("setAutoReloadFrequency", autoReloadFrequency);
    public void setKeywordList(string keywords) => 
      java.Call("setKeywordList", keywords);
    public void setSearchQuery(string searchQuery) => 
      java.Call("setSearchQuery", searchQuery);
  }
}
}
