/*
 * Registers Unity Ads as an Android and iOS ad provider. Init starts the SDK with the game id and
 * adds console commands. Both creators pass a no-op load and a show function for their configured
 * zone. Cache state comes from polling each zone's placement state rather than from load
 * callbacks.
 */
using System;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.Advertisements;

namespace com.beltelor.LORVARELGame.AdNetworks {
  class UnityAdsAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.UnityAds;

    /// <summary>
    /// Polls the placement state every 5 seconds. changedValues passes on only changes, so a zone
    /// that stays Ready yields one Ad, not one per poll. States not listed push nothing.
    /// </summary>
    private static IObservable<CacheResult> initStateChecker(Fn<PlacementState> checkState, string type) {
      var adState = new Subject<PlacementState>();
      var cacheResult = new Subject<CacheResult>();
      var observable = adState.changedValues();
      observable.subscribe(state => {
        if (state == PlacementState.Ready) cacheResult.push(CacheResult.Ad);
        if (state == PlacementState.NotAvailable || state == PlacementState.Disabled) cacheResult.push(CacheResult.Fail);
        if (state == PlacementState.NoFill) cacheResult.push(CacheResult.NoFill);
      });
      // Logging is attached only if it is enabled when this checker is created.
      if (LORVARELGame.adNetworkLogging.value) {
        observable.subscribe(state => log(NETWORK, $"{type} state changed", state));
      }
      ASync.EveryXSeconds(5, () => {
        adState.push(checkState());
        return true;
      });
      return cacheResult;
    }

    /// <summary>
    /// Shared by the interstitial show and the console command. The callback only logs the result.
    /// </summary>
    private static readonly ShowOptions interstitialShowOptions = new ShowOptions {
      resultCallback = result => log(NETWORK, "Interstitial Result", result)
    };

    /// <summary>
    /// Each creator gets its own state checker, polling either zoneId or incZoneId.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<UnityAdsCfg>(
        NETWORK, new[] { RuntimePlatform.Android, RuntimePlatform.IPhonePlayer },
        initData => {
          var cfg = initData.cfg.unityAds;
          Advertisement.Initialize(cfg.gameId);
          DConsole.instance.onShow += dc => {
            var reg = dc.registrarFor(NETWORK.ToString());
            reg.register("Interstitial Ready?",       () => Advertisement.IsReady(cfg.zoneId));
            reg.register("Interstitial state",        () => Advertisement.GetPlacementState(cfg.zoneId));
            reg.register("Show Interstitial",         () => Advertisement.Show(cfg.zoneId, interstitialShowOptions));
            reg.register("Incentivized Ready?",       () => Advertisement.IsReady(cfg.incZoneId));
            reg.register("Incentivized state",        () => Advertisement.GetPlacementState(cfg.incZoneId));
            reg.register("Show Incentivized",         () => Advertisement.Show(cfg.incZoneId, new ShowOptions {
              resultCallback = result => log(NETWORK, "Incentivized result", result)
            }));
          };
          return createData(cfg);
        },
        createInterstitial: cfg => interstitialFns(NETWORK, () => { }, report =>
          Advertisement.Show(cfg.zoneId, interstitialShowOptions),
          initStateChecker(() => Advertisement.GetPlacementState(cfg.zoneId), "interstitial"), 
          isReady: F.some<CheckIfHasAdNow>(() => Advertisement.IsReady(cfg.zoneId))
        ),
        createRewarded: cfg => rewardedFns(NETWORK, () => { }, () => Future<bool>.async(p => {
          // The future resolves true only for ShowResult.Finished, so a skipped or failed video
          // gives false.
          Advertisement.Show(cfg.incZoneId, new ShowOptions {
            resultCallback = result => {
              log(NETWORK, "Incentivized result", result);
              p.tryComplete(result == ShowResult.Finished);
            }
          });
        }),
        initStateChecker(() => Advertisement.GetPlacementState(cfg.incZoneId), "incentivized"), 
        isReady: F.some<CheckIfHasAdNow>(() => Advertisement.IsReady(cfg.incZoneId))
      ));
  }
}
