/*
 * Binds Java-backed ad objects to the ad-network provider on Android for banner, interstitial and
 * rewarded ads. The factory takes a network id and a config getter, so one implementation can be
 * registered under several ids. Init creates one listener for each ad kind, optionally attaches
 * logging to them, and adds debug console entries that build ads on demand. It then passes the
 * listeners and the config on to the builders. Each builder wraps a Java object and a cache-result
 * stream fed by that kind's listener, so ads built in the console and those built by the builders
 * share the same listener events.
 */
using System;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using static com.beltelor.LORVARELLib.Android.Droid;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public class AerservAdNet : AdNetworkProviderHelpers {
    struct FactoryData {
      public readonly AerservAdListener bannerListener, interstitialListener, rewardedListener;
      public readonly AerservCfg cfg;

      public FactoryData(
        AerservAdListener bannerListener, AerservAdListener interstitialListener,
        AerservAdListener rewardedListener, AerservCfg cfg
      ) {
        this.bannerListener = bannerListener;
        this.interstitialListener = interstitialListener;
        this.rewardedListener = rewardedListener;
        this.cfg = cfg;
      }
    }

    /// <summary>
    /// setupDebugListeners always tags its logs with this constant, not with the network passed to
    /// factory.
    /// </summary>
    public const AdNetwork NETWORK = AdNetwork.Aerserv;

    private static void setupDebugListeners(string prefix, AerservAdListener listener) {
      listener.adLoaded += logger0(NETWORK, $"{prefix} {nameof(listener.adLoaded)}");
      listener.adFailedToLoad += logger0(NETWORK, $"{prefix} {nameof(listener.adFailedToLoad)}");
      listener.adReward += logger0(NETWORK, $"{prefix} {nameof(listener.adReward)}");
      // logger0 is built per event and invoked immediately so the event text becomes part of the
      // logged message.
      listener.otherEvent += evt => logger0(NETWORK, $"{prefix} {nameof(listener.otherEvent)} | {evt}")();
    }

    /// <summary>
    /// The same factory serves any network id that uses this config shape.
    /// </summary>
    public static AdNetworkProvider.IFactory factory(AdNetwork network, Fn<LORVARELConfig, AerservCfg> getCfg) =>
      new AdNetworkProvider.Factory<FactoryData>(
        network, new[] { RuntimePlatform.Android },
        initData => {
          var config = getCfg(initData.cfg);

          // These three listeners live for the whole provider, and every ad of a kind reports
          // through the same one.
          var bannerListener = new AerservAdListener();
          var interstitialListener = new AerservAdListener();
          var rewardedListener = new AerservAdListener();

          if (LORVARELGame.adNetworkLogging.value) {
            setupDebugListeners("banner", bannerListener);
            setupDebugListeners("interstitial", interstitialListener);
            setupDebugListeners("rewarded", rewardedListener);
          }

          DConsole.instance.onShow += dc => {
            {
              // preload & isTopBanner need to be set before we click on the Create banner
              // or the setting will have no effect.
              var registrar = dc.registrarFor(network.ToString());
              // These locals reset to false on each console show, and the Create banner closure
              // reads them only when it runs.
              var isTopBanner = false;
              var preloadBanner = false;
              // Each value in DConsole.bools gets one entry that sets the top flag and one that
              // sets the preload flag.
              foreach (var b in DConsole.bools) {
                registrar.register($"top banner={b}", () => { isTopBanner = b; });
                registrar.register($"preload banners={b}", () => { preloadBanner = b; });
              }
              registerBannerDConsole(registrar, "banner", () =>
                new AerservBanner(config.bannerPlacementId, isTopBanner, preloadBanner, bannerListener)
              );
              registerInterstitialDConsole(registrar, "interstitial", () =>
                new AerservInterstitial(config.interstitialPlacementId, interstitialListener, LORVARELGame.adNetworkTestMode.value)
              );
              registerInterstitialDConsole(registrar, "rewarded", () =>
                new AerservRewarded(config.rewardedPlacementId, rewardedListener, LORVARELGame.adNetworkTestMode.value)
              );
            }
          };

          return createData(
            new FactoryData(bannerListener, interstitialListener, rewardedListener, config)
          );
        },
        (FactoryData data, BannerCfg.Type type) => {
          // Only BannerCfg.Type.Top gives a top banner; every other type passes false.
          var isTopBanner = type == BannerCfg.Type.Top;
          // The cache-result function runs each time it is invoked, and every call attaches a new
          // subject to the shared banner listener.
          return bannerFnsWithPreloading(
            network, 
            () => new AerservBanner(data.cfg.bannerPlacementId, isTopBanner, data.cfg.preloadBanners, data.bannerListener),
            () => createCacheResult(data.bannerListener),
            data.cfg.preloadBanners, false
          );
        },
        data => {
          // The interstitial object and its cache stream are created once, when this builder runs.
          return standardInterstitialFns(
            network,
            new AerservInterstitial(
              data.cfg.interstitialPlacementId, data.interstitialListener, LORVARELGame.adNetworkTestMode.value
            ),
            createCacheResult(data.interstitialListener)
          );
        },
        data => {
          return standardRewardedFns(
            network,
            new AerservRewarded(data.cfg.rewardedPlacementId, data.rewardedListener, LORVARELGame.adNetworkTestMode.value),
            createCacheResult(data.rewardedListener)
          );
        }, null
      );

    /// <summary>
    /// The loaded event maps to CacheResult.Ad and the failed event maps to CacheResult.Fail. The
    /// handlers are never removed, so the subject keeps receiving events for as long as the
    /// listener exists.
    /// </summary>
    private static Subject<CacheResult> createCacheResult(AerservAdListener listener) {
      var cacheResult = new Subject<CacheResult>();
      listener.adLoaded += () => cacheResult.push(CacheResult.Ad);
      listener.adFailedToLoad += () => cacheResult.push(CacheResult.Fail);
      return cacheResult;
    }

    /// <summary>
    /// The private handlers are marked UsedImplicitly because no C# here calls them; the base is
    /// given the Java listener interface name instead. Each handler forwards through invoke to the
    /// matching C# event.
    /// </summary>
    public class AerservAdListener : BaseAdListener {
      public event Action adLoaded;
      public event Action adFailedToLoad;
      public event Action adReward;
      public event Act<string> otherEvent;

      public AerservAdListener() : base("com.beltelor.aerserv_wrapper.IAdListener") {}

      [UsedImplicitly]
      private void onAdLoaded() => invoke(() => adLoaded);
      [UsedImplicitly]
      private void onAdFailedToLoad() => invoke(() => adFailedToLoad);
      [UsedImplicitly]
      private void onReward() => invoke(() => adReward);
      [UsedImplicitly]
      private void onOtherEvent(string s) => invoke(() => otherEvent, s);
    }

    /// <summary>
    /// Creates the Java banner with its placement, top flag, preload flag and listener.
    /// </summary>
    class AerservBanner : StandardBanner {
      public AerservBanner(
        string placement, bool isTopBanner, bool preloadBanners, AerservAdListener listener
      ) : base(javaObject(
          "com.beltelor.aerserv_wrapper.Banner", 
          placement, isTopBanner, preloadBanners, listener
        ))
      {}
    }

    class AerservInterstitial : StandardInterstitial {
      public AerservInterstitial(string placement, AerservAdListener listener, bool testMode) 
      : base(javaObject(
          "com.beltelor.aerserv_wrapper.AerservInterstitial", placement, listener, testMode
        ))
      {}
    }

    /// <summary>
    /// Reuses the interstitial Java class, and the shared listener's reward event becomes
    /// adWatched(true); nothing here raises it with false.
    /// </summary>
    class AerservRewarded : AerservInterstitial, IStandardRewarded {
      public AerservRewarded(string placement, AerservAdListener listener, bool testMode) 
      : base(placement, listener, testMode) {
        // Since the listener is shared, every rewarded object built with it, including ones made
        // from the console, subscribes here and gets each reward.
        listener.adReward += () => adWatched?.Invoke(true);
      }

      public event Action<bool> adWatched;
    }
  }
}
