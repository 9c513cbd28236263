/*
 * Registers the AdBuddiz network as an Android-only ad provider and connects the SDK's static
 * event delegates to the game's ad abstractions. The first factory callback configures the SDK
 * once: optional event logging, log level, publisher key and debug console entries. It then
 * returns empty factory data. The interstitial and rewarded callbacks each build their own
 * subjects and listeners from the same static SDK events and pass them to interstitialFns and
 * rewardedFns. Handlers added in the factory callbacks are never removed; only the per-show
 * handlers in the rewarded show function are detached.
 */
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  partial class AdBuddizAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.AdBuddiz;

    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<FactoryData>(
        AdNetwork.AdBuddiz,
        new [] { RuntimePlatform.Android },
        initData => {
          var cfg = initData.cfg;

          // Logging handlers are attached only if ad-network logging is enabled when this callback
          // runs.
          if (LORVARELGame.adNetworkLogging.value) {
            AdBuddizManager.didCacheAd +=
              () => log0(AdNetwork.AdBuddiz, "didCacheAd");
            AdBuddizManager.didClick +=
              () => log0(AdNetwork.AdBuddiz, "didClick");
            AdBuddizManager.didFailToShowAd +=
              err => log(AdNetwork.AdBuddiz, "didFailToShowAd", err);
            AdBuddizManager.didHideAd +=
              () => log0(AdNetwork.AdBuddiz, "didHideAd");
            AdBuddizManager.didShowAd +=
              () => log0(AdNetwork.AdBuddiz, "didShowAd");

            AdBuddizRewardedVideoManager.didFetch +=
              () => log0(AdNetwork.AdBuddiz, $"{"AdBuddizRewardedVideoManager"}.{"didFetch"}");
            AdBuddizRewardedVideoManager.didFail +=
              err => log(AdNetwork.AdBuddiz, $"{"AdBuddizRewardedVideoManager"}.{"didFail"}", err);
            AdBuddizRewardedVideoManager.didComplete +=
              () => log0(AdNetwork.AdBuddiz, $"{"AdBuddizRewardedVideoManager"}.{"didComplete"}");
            AdBuddizRewardedVideoManager.didNotComplete +=
              () => log0(AdNetwork.AdBuddiz, $"{"AdBuddizRewardedVideoManager"}.{"didNotComplete"}");
          }

          // Debug builds get Info-level SDK logs; otherwise only errors are logged.
          AdBuddizBinding.SetLogLevel(
            Log.d.isDebug()
            ? AdBuddizBinding.ABLogLevel.Info
            : AdBuddizBinding.ABLogLevel.Error
          );
          AdBuddizBinding.SetAndroidPublisherKey(cfg.adBuddiz.publisherKey);
          AdBuddizBinding.SetIOSPublisherKey(cfg.adBuddiz.publisherKey);

          // Entries are registered each time the console is shown, under a section named after the
          // network.
          DConsole.instance.onShow += delegate(DConsole dc) {
            var cons = dc.registrarFor(AdNetwork.AdBuddiz.ToString());
            cons.register("Test Mode On", AdBuddizBinding.SetTestModeActive);
            var logLevels = new [] {
              AdBuddizBinding.ABLogLevel.Error, AdBuddizBinding.ABLogLevel.Info, AdBuddizBinding.ABLogLevel.Silent
            };
            // Each loop iteration captures its own level, so the three entries set Error, Info and
            // Silent respectively.
            foreach (var level in logLevels) {
              cons.register($"Log Level={level}", () => AdBuddizBinding.SetLogLevel(level));
            }

            cons.register("Has Interstitial?", AdBuddizBinding.IsReadyToShowAd);
            cons.register("Show Interstitial", AdBuddizBinding.ShowAd);
            cons.register("Fetch Rewarded", AdBuddizBinding.RewardedVideo.Fetch);
            cons.register("Has Rewarded?", AdBuddizBinding.RewardedVideo.IsReadyToShow);
            cons.register("Show Rewarded", AdBuddizBinding.RewardedVideo.Show);
          };
          return createData<FactoryData>(new FactoryData());
        },
        null,
        data => {
          // Only didCacheAd feeds this stream, so interstitial caching reports CacheResult.Ad and
          // never a failure result.
          var cacheResult = new Subject<CacheResult>();
          AdBuddizManager.didCacheAd += () => cacheResult.push(CacheResult.Ad);
          var listeners = new SingleSubscriberAdEventListeners();
          AdBuddizManager.didShowAd += () => listeners.shown.push(F.unit);
          AdBuddizManager.didClick += () => listeners.clicked.push(F.unit);
          AdBuddizManager.didHideAd += () => listeners.closed.push(F.unit);
          return interstitialFns(
            AdNetwork.AdBuddiz, AdBuddizBinding.CacheAds,
            report => {
              // Listeners are subscribed before ShowAd so that shown, clicked and closed events
              // from this display reach the report callback.
              listeners.subscribe(report);
              AdBuddizBinding.ShowAd();
            },
            cacheResult,
            F.some<CheckIfHasAdNow>(AdBuddizBinding.IsReadyToShowAd)
          );
        },
        data => {
          // Each call returns a future that completes true when the video is watched to the end
          // and false when it is not.
          Fn<Future<bool>> show = () => Future<bool>.async((p, f) => {
            AdBuddizRewardedVideoManager.DidComplete didComplete = () => p.complete(true);
            AdBuddizRewardedVideoManager.DidNotComplete didNotComplete = () => p.complete(false);
            // Handlers are attached before Show is called, so a completion raised during the call
            // is still caught.
            AdBuddizRewardedVideoManager.didComplete += didComplete;
            AdBuddizRewardedVideoManager.didNotComplete += didNotComplete;
            // Once the future completes, both handlers are detached, so a later show cannot
            // complete this promise again.
            f.onComplete(_ => {
              AdBuddizRewardedVideoManager.didComplete -= didComplete;
              AdBuddizRewardedVideoManager.didNotComplete -= didNotComplete;
            });

            AdBuddizBinding.RewardedVideo.Show();
          });
          var cacheResult = new Subject<CacheResult>();
          // Fetch success and failure both feed the stream that the rewarded helper uses to track
          // caching.
          AdBuddizRewardedVideoManager.didFetch += () => cacheResult.push(CacheResult.Ad);
          AdBuddizRewardedVideoManager.didFail += _ => cacheResult.push(CacheResult.Fail);
          return rewardedFns(
            AdNetwork.AdBuddiz, AdBuddizBinding.RewardedVideo.Fetch, show,
            cacheResult, F.some<CheckIfHasAdNow>(AdBuddizBinding.RewardedVideo.IsReadyToShow)
          );
        },
        null
      );
  }
}
