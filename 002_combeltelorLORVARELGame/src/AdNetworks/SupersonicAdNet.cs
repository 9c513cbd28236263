/*
 * Registers the IronSource SDK, under the Supersonic network id, as an Android ad provider through
 * a factory. The init step adds the SDK's event component to a new GameObject, starts the agent,
 * can attach loggers to the rewarded, interstitial and offerwall events, and adds debug console
 * commands. It then wraps the config for the two creators. Both creators turn IronSource's static
 * events into CacheResult streams and show functions, which they hand to the shared helpers. State
 * lives in those static events and in closure variables.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Concurrent;
using UnityEngine;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;

namespace com.beltelor.LORVARELGame.AdNetworks {
  class SupersonicAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// Carries the IronSource config section from init to the interstitial and rewarded creators
    /// through createData.
    /// </summary>
    private struct SupersonicFactoryData {
      public readonly SupersonicCfg cfg;

      public SupersonicFactoryData(SupersonicCfg cfg) {
        this.cfg = cfg;
      }
    }

    const AdNetwork NETWORK = AdNetwork.Supersonic;
    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<SupersonicFactoryData>(
        NETWORK, new[] {RuntimePlatform.Android},
        initData => {
          // Only the IronSource section is kept. It supplies the app key here and the placement
          // names later.
          var cfg = initData.cfg.supersonic;
          
          
          // Add Supersonic events component to the scene.
          new GameObject().AddComponent<IronSourceEvents>();
          
          // Initialize the Supersonic SDK with the configured app key.
          IronSource.Agent.init(cfg.appKey);
          
          // The flag is read once at init, so turning it on later attaches no loggers. logger0
          // handles events without arguments and logger<T> handles events with one.
          if (LORVARELGame.adNetworkLogging.value) {
            IronSourceEvents.onRewardedVideoAdOpenedEvent += logger0(NETWORK, "onRewardedVideoAdOpenedEvent");
            IronSourceEvents.onRewardedVideoAdClosedEvent += logger0(NETWORK, "onRewardedVideoAdClosedEvent");
            IronSourceEvents.onRewardedVideoAdStartedEvent += logger0(NETWORK, "onRewardedVideoAdStartedEvent");
            IronSourceEvents.onRewardedVideoAdEndedEvent += logger0(NETWORK, "onRewardedVideoAdEndedEvent");
            IronSourceEvents.onRewardedVideoAdRewardedEvent += logger<IronSourcePlacement>(NETWORK, "onRewardedVideoAdRewardedEvent");
            IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += logger<bool>(NETWORK, "onRewardedVideoAvailabilityChangedEvent");
            IronSourceEvents.onRewardedVideoAdShowFailedEvent += logger<IronSourceError>(NETWORK, "onRewardedVideoAdShowFailedEvent");
          
            IronSourceEvents.onInterstitialAdLoadFailedEvent += logger<IronSourceError>(NETWORK, "onInterstitialAdLoadFailedEvent");
            IronSourceEvents.onInterstitialAdReadyEvent += logger0(NETWORK, "onInterstitialAdReadyEvent");
            IronSourceEvents.onInterstitialAdShowSucceededEvent += logger0(NETWORK, "onInterstitialAdShowSucceededEvent");
            IronSourceEvents.onInterstitialAdShowFailedEvent += logger<IronSourceError>(NETWORK, "onInterstitialAdShowFailedEvent");
            IronSourceEvents.onInterstitialAdClickedEvent += logger0(NETWORK, "onInterstitialAdClickedEvent");
            IronSourceEvents.onInterstitialAdClosedEvent += logger0(NETWORK, "onInterstitialAdClosedEvent");
            IronSourceEvents.onInterstitialAdOpenedEvent += logger0(NETWORK, "onInterstitialAdOpenedEvent");
            IronSourceEvents.onInterstitialAdRewardedEvent += logger0(NETWORK, "onInterstitialAdRewardedEvent");
            
            IronSourceEvents.onOfferwallAvailableEvent += logger<bool>(NETWORK, "onOfferwallAvailableEvent");
            IronSourceEvents.onOfferwallOpenedEvent += logger0(NETWORK, "onOfferwallOpenedEvent");
            IronSourceEvents.onOfferwallShowFailedEvent += logger<IronSourceError>(NETWORK, "onOfferwallShowFailedEvent");
            IronSourceEvents.onOfferwallClosedEvent += logger0(NETWORK, "onOfferwallClosedEvent");
            IronSourceEvents.onGetOfferwallCreditsFailedEvent += logger<IronSourceError>(NETWORK, "onGetOfferwallCreditsFailedEvent");
            IronSourceEvents.onOfferwallAdCreditedEvent += logger<Dictionary<string, object>>(NETWORK, "onOfferwallAdCreditedEvent");
          }

          // Commands are registered each time the console is shown. Each closes over cfg, so the
          // placement entries use the configured names.
          DConsole.instance.onShow += dc => {
            var reg = dc.registrarFor(NETWORK.ToString());
            reg.register("Validate integration",          IronSource.Agent.validateIntegration);
            reg.register("Enable adapter debug",          () => IronSource.Agent.setAdaptersDebug(true));
            reg.register("Disable adapter debug",         () => IronSource.Agent.setAdaptersDebug(false));
            reg.register("Has Interstitial?",             IronSource.Agent.isInterstitialReady);
            reg.register("Load Interstitial",             IronSource.Agent.loadInterstitial);
            reg.register("Show Interstitial",             IronSource.Agent.showInterstitial);
            reg.register("Has Rewarded?",                 IronSource.Agent.isRewardedVideoAvailable);
            reg.register("Show Rewarded",                 IronSource.Agent.showRewardedVideo);
            reg.register("Show Rewarded cfg.incentivizedName",  () => IronSource.Agent.showRewardedVideo(cfg.incentivizedName));
            reg.register("Show Rewarded cfg.videoName",   () => IronSource.Agent.showRewardedVideo(cfg.videoName));
            reg.register("Rewarded capped? cfg.incentivizedName", () => IronSource.Agent.isRewardedVideoPlacementCapped(cfg.incentivizedName));
            reg.register("Rewarded capped? cfg.videoName", () => IronSource.Agent.isRewardedVideoPlacementCapped(cfg.videoName));
            reg.register("Has Offerwall?",                IronSource.Agent.isOfferwallAvailable);
            reg.register("Show Offerwall",                IronSource.Agent.showOfferwall);
          };
          return createData(new SupersonicFactoryData(cfg));
        },
        createInterstitial: data => {
          // Ready maps to Ad and any load failure maps to Fail. The error detail is dropped.
          var cacheResult = new Subject<CacheResult>();
          IronSourceEvents.onInterstitialAdReadyEvent += () => cacheResult.push(CacheResult.Ad);
          IronSourceEvents.onInterstitialAdLoadFailedEvent += _ => cacheResult.push(CacheResult.Fail);

          // The show function subscribes each caller's report to these show, click and close
          // streams just before it shows the ad.
          var events = new SingleSubscriberAdEventListeners();
          IronSourceEvents.onInterstitialAdShowSucceededEvent += () => events.shown.push(F.unit);
          IronSourceEvents.onInterstitialAdClickedEvent += () => events.clicked.push(F.unit);
          IronSourceEvents.onInterstitialAdClosedEvent += () => events.closed.push(F.unit);

          // isReady lets the helper ask the SDK directly instead of waiting for the next
          // cacheResult push.
          return interstitialFns(NETWORK, IronSource.Agent.loadInterstitial, report => {
            events.subscribe(report);
            IronSource.Agent.showInterstitial();
          }, cacheResult, isReady: F.some<CheckIfHasAdNow>(() => IronSource.Agent.isInterstitialReady()));
        },
        createRewarded: data => {
          // Each call builds a new future. It resolves true on a reward event and false on a close
          // or show-failure event.
          Fn<Future<bool>> showFn = () => Future<bool>.async((p, f) => {
            Action<IronSourcePlacement> didComplete = _ => p.complete(true);
            Action didNotComplete = () => p.complete(false);
            Action<IronSourceError> showFailed = _ => didNotComplete();
            // Handlers are attached before showRewardedVideo, so an event raised during that call
            // is not missed.
            IronSourceEvents.onRewardedVideoAdRewardedEvent += didComplete;
            IronSourceEvents.onRewardedVideoAdClosedEvent += didNotComplete;
            IronSourceEvents.onRewardedVideoAdShowFailedEvent += showFailed;
            // Detaching once a result exists keeps these handlers from reacting to a later show.
            f.onComplete(_ => {
              IronSourceEvents.onRewardedVideoAdRewardedEvent -= didComplete;
              IronSourceEvents.onRewardedVideoAdClosedEvent -= didNotComplete;
              IronSourceEvents.onRewardedVideoAdShowFailedEvent -= showFailed;
            });
            // Shows the incentivized placement. cfg.videoName is used only by the console
            // commands.
            IronSource.Agent.showRewardedVideo(data.cfg.incentivizedName);
          });

          var cacheResult = new Subject<CacheResult>();
          // Remembers the last known availability, so a drop to unavailable can be told apart from
          // never having had an ad.
          var hasAdCached = false;
          IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += available => {
            // Example: true pushes Ad; a following false pushes Expired; a second false pushes
            // Fail, because hasAdCached is false by then.
            cacheResult.push(available ? CacheResult.Ad : (hasAdCached ? CacheResult.Expired : CacheResult.Fail));
            hasAdCached = available;
          };
          // Load does nothing here, because rewarded availability arrives only through the
          // availability event above.
          return rewardedFns(NETWORK, () => {}, () => {
            // Clearing the flag before a show means an availability false that follows reports
            // Fail rather than Expired.
            hasAdCached = false;
            return showFn();
          }, cacheResult, isReady: F.some<CheckIfHasAdNow>(() => {
              // The direct check also refreshes hasAdCached, so the next availability event is
              // compared with the SDK's current answer.
              hasAdCached = IronSource.Agent.isRewardedVideoAvailable();
              return hasAdCached;
            }));
        }
      );
  }
}
