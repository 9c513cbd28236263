/*
 * Connects the AdColony SDK to the ad-network provider on Android, for interstitial and rewarded
 * ads only. Init configures the SDK with an app id and two zone ids, and optionally adds logging
 * handlers. It also tracks the latest ad loaded for each zone so the debug console can report,
 * show and reload it. Both ad builders go through formWaterfallFn, which turns the SDK's static
 * request, expire and failure events for one zone into a status stream plus a request action.
 * Because the SDK events are global, most handlers compare zone ids to tell the two ad kinds
 * apart.
 */
using System;
using AdColony;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;
using InterstitialAd = AdColony.InterstitialAd;

namespace com.beltelor.LORVARELGame.AdNetworks {
  class AdColonyAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// Carries the AdColony config from init to the interstitial and rewarded builders.
    /// </summary>
    struct FactoryData {
      public readonly AdColonyCfg cfg;
      public FactoryData(AdColonyCfg cfg) { this.cfg = cfg; }
    }

    /// <summary>
    /// The arguments are, in order: the init step, a null banner builder, the interstitial builder,
    /// the rewarded builder, and a trailing null.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory = new AdNetworkProvider.Factory<FactoryData>(
      AdNetwork.AdColony, new[] { RuntimePlatform.Android },
      initData => {
        var cfg = initData.cfg.adColony;
        // Both zone ids are passed at configure time, and SDK logging stays off unless the game's
        // ad logging flag is set.
        AdColony.Ads.Configure(
          cfg.appId,
          new AppOptions { DisableLogging = !LORVARELGame.adNetworkLogging.value },
          cfg.interstitialZoneId, cfg.rewardedZoneId
        );
        if (LORVARELGame.adNetworkLogging.value) {
          // Any zone id that isn't the rewarded one is labelled Interstitial, including unknown
          // zones.
          Fn<string, string> rewardedOrInterstitial = 
            zoneId => zoneId == cfg.rewardedZoneId ?  "Rewarded" : "Interstitial";

          Fn<InterstitialAd, string> adToLog =
            ad => $"[{rewardedOrInterstitial(ad.ZoneId)}, "
                + $"{nameof(ad.Id)}={ad.Id}, {nameof(ad.ZoneId)}={ad.ZoneId}, {nameof(ad.Expired)}={ad.Expired}]";

          Ads.OnRewardGranted +=
            (zoneId, success, name, amount) =>
              log(AdNetwork.AdColony, "OnRewardGranted", $"[{nameof(zoneId)}={zoneId}, {nameof(success)}={success}]");
          Ads.OnRequestInterstitial +=
            ad => log(AdNetwork.AdColony, "OnRequestInterstitial", adToLog(ad));
          Ads.OnRequestInterstitialFailedWithZone +=
            zoneId => log(AdNetwork.AdColony, "OnRequestInterstitialFailedWithZone",
              $"[{rewardedOrInterstitial(zoneId)}, {nameof(zoneId)}={zoneId}]"
            );
          Ads.OnCustomMessageReceived +=
            (type, message) => log(AdNetwork.AdColony, "OnCustomMessageReceived", $"[{nameof(type)}={type}, {nameof(message)}={message}]");
          Ads.OnOpened +=
            ad => log(AdNetwork.AdColony, "OnOpened", adToLog(ad));
          Ads.OnClosed +=
            ad => log(AdNetwork.AdColony, "OnClosed", adToLog(ad));
        }
        // These options are only read by the debug console; the closures below capture and
        // overwrite them.
        var interstitialAdOpt = Option<InterstitialAd>.None;
        var rewardedAdOpt = Option<InterstitialAd>.None;
        Action<string, Option<InterstitialAd>> setAdOpts = (zoneId, adOpt) => {
          // Any zone other than the interstitial one is stored as the rewarded ad.
          if (zoneId == cfg.interstitialZoneId) interstitialAdOpt = adOpt;
          else rewardedAdOpt = adOpt;
        };
        Ads.OnRequestInterstitial += ad => setAdOpts(ad.ZoneId, ad.some());
        Ads.OnRequestInterstitialFailedWithZone += zoneId => setAdOpts(zoneId, Option<InterstitialAd>.None);
        // This runs each time the console is shown and registers the AdColony entries afresh.
        DConsole.instance.onShow += dc => {
          var registrar = dc.registrarFor(AdNetwork.AdColony.ToString());
          registrar.register("Interstitial zoneId", () => cfg.interstitialZoneId);
          registrar.register("Has interstitial?", () => interstitialAdOpt.isSome);
          registrar.register("Show interstitial", () => {
            // Iterating the option runs zero or one time, so nothing is shown when no ad is
            // loaded.
            foreach (var ad in interstitialAdOpt) Ads.ShowAd(ad);
          });
          registrar.register("Load interstitial", () => Ads.RequestInterstitialAd(cfg.interstitialZoneId));
          
          registrar.register("Rewarded zoneId", () => cfg.rewardedZoneId);
          registrar.register("Has rewarded?", () => rewardedAdOpt.isSome);
          registrar.register("Show rewarded", () => {
            foreach (var ad in rewardedAdOpt) Ads.ShowAd(ad);
          });
          registrar.register("Load rewarded", () => Ads.RequestInterstitialAd(cfg.rewardedZoneId));
        };
        return createData(new FactoryData(cfg));
      }, 
      null,
      data => {
        var interstitialZoneId = data.cfg.interstitialZoneId;
        var events = new SingleSubscriberAdEventListeners();
        // Only events from the interstitial zone reach the listeners, so opening or closing a
        // rewarded ad doesn't push here.
        Ads.OnOpened += interstitialAd => {
          if (interstitialAd.ZoneId == interstitialZoneId) events.shown.push(F.unit);
        };
        Ads.OnClosed += interstitialAd => {
          if (interstitialAd.ZoneId == interstitialZoneId) events.closed.push(F.unit);
        };
        return new InterstitialFns(formWaterfallFn<ShowInterstitialFn>(
          AdNetwork.AdColony, interstitialZoneId,
          ad => new ShowInterstitialFn(report => {
            // The report is subscribed before ShowAd so that opened and closed events caused by
            // the show reach it; success is returned without waiting for them.
            events.subscribe(report);
            Ads.ShowAd(ad);
            return AdShowResult.success;
          })
        ));
      }, 
      data => new RewardedFns(formWaterfallFn<ShowRewardedFn>(
        AdNetwork.AdColony, data.cfg.rewardedZoneId,
        ad => new ShowRewardedFn(() => {
          // The future completes with the reward event's success flag. That handler doesn't check
          // the zone id, and it is removed once the future completes so that later rewards don't
          // touch it.
          return new AdShowResult<Future<bool>>(Future<bool>.async((p, f) => {
            Action<string, bool, string, int> onComplete = (zoneId, success, name, amount) => p.complete(success);
            Ads.OnRewardGranted += onComplete;
            f.onComplete(_ => Ads.OnRewardGranted -= onComplete);
            Ads.ShowAd(ad);
          }));
        })
      )),
      null
    );
    
    /// <summary>
    /// Each call adds three SDK handlers that are never removed. It returns the network, an action
    /// that requests an ad for currentZoneId, and the subject those handlers push to.
    /// </summary>
    static AdWaterfallInit<A> formWaterfallFn<A>(
      AdNetwork network, string currentZoneId, Fn<InterstitialAd, A> getShowFn
    ) {
      var adStatusChanged = new Subject<IAdStatus<A>>();
      Ads.OnRequestInterstitial +=
        ad => {
          // For example, a loaded ad for the rewarded zone is ignored by the interstitial
          // waterfall, and the rewarded waterfall pushes it as GotAd.
          if (ad.ZoneId == currentZoneId) 
            adStatusChanged.push(AdStatus<A>.GotAd.a(getShowFn(ad)));
        };
      Ads.OnExpiring +=
        ad => {
          if (ad.ZoneId == currentZoneId) 
            adStatusChanged.push(AdStatus<A>.AdExpired.instance);
        };
      Ads.OnRequestInterstitialFailedWithZone +=
        zoneId => {
          if (zoneId == currentZoneId) 
            adStatusChanged.push(AdStatus<A>.Failure.generalInstance);
        };
      return AdWaterfallInit.a(
        network, () => Ads.RequestInterstitialAd(currentZoneId), adStatusChanged
      );
    }
  }
}
