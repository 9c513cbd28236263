/*
 * Adapters that turn a network SDK's load and show calls and its stream of CacheResult values into
 * the BannerFns, InterstitialFns and RewardedFns wrappers the waterfall consumes. Most paths go
 * through cachedInit, which merges an immediate answer from the ready check with the mapped cache
 * results. The banner variants keep their own status subject and decide when a banner object is
 * created, loaded, shown, hidden or destroyed. Logging helpers prefix events with the network
 * name, and debug-console registrations expose manual actions on one banner or interstitial.
 * OGuryAdNetHelpers drops a load event that arrives too soon after a show.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using static com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>
  /// Turns a network's load/show calls and cache results (Ad, Expired, else Failure) into waterfall inits;
  /// a fetch is answered at once when the ready check says an ad is held.
  /// </summary>
  public abstract partial class AdNetworkProviderHelpers {
    /// <summary>
    /// Lets an initializer wrap its data without spelling out the type parameter.
    /// </summary>
    public static ProviderData<A> createData<A>(A data) => new ProviderData<A>(data);

    /// <summary>
    /// Fail and NoFill both become the shared Failure instance. Only Ad carries a value, and that
    /// is the same show-functions object each time.
    /// </summary>
    static IAdStatus<A> toStatus<A>(CacheResult r, A ad) =>
      r == CacheResult.Ad ? AdStatus<A>.GotAd.a(ad)
      : r == CacheResult.Expired ? AdStatus<A>.AdExpired.instance
      : AdStatus<A>.Failure.generalInstance;

    static AdWaterfallInit<A> cachedInit<A>(
      AdNetwork network, Action load, A ad, IObservable<CacheResult> cacheResult, Option<CheckIfHasAdNow> isReady
    ) {
      // now carries the answer startFetch pushes directly; joined with the mapped cacheResult, the
      // waterfall sees a single status stream. When isReady is None or returns false, startFetch
      // calls load and the answer arrives later through cacheResult. When it returns true, no load
      // happens.
      var now = new Subject<IAdStatus<A>>();
      return new AdWaterfallInit<A>(
        network,
        () => { if (isReady.exists(f => f())) now.push(AdStatus<A>.GotAd.a(ad)); else load(); },
        now.join(cacheResult.map(r => toStatus(r, ad)))
      );
    }

    /// <summary>
    /// show always reports success, whatever the SDK's show does.
    /// </summary>
    public static BannerFns bannerFns(
      AdNetwork network, Action load, Action show, Action hide, IObservable<CacheResult> cacheResult,
      Option<CheckIfHasAdNow> checkIfHasAdNow
    ) => new BannerFns(cachedInit(
      network, load, new BannerShowHideFns(() => { show(); return AdShowResult.success; }, hide),
      cacheResult, checkIfHasAdNow
    ));

    /// <summary>No caching: always has an ad; a banner is created on show and destroyed on hide.</summary>
    public static BannerFns bannerFnsWithoutCachingCreateAndDestroy<B>(
      AdNetwork network, Fn<B> create, Act<B> destroy
    ) where B : StandardBanner {
      // Holds the banner created by the last show. Hide destroys it and clears the slot; a hide
      // with nothing held does nothing.
      var current = F.none<B>();
      var fns = new BannerShowHideFns(
        () => {
          var b = create();
          b.setVisibility(true);
          current = b.some();
          return AdShowResult.success;
        },
        () => {
          foreach (var b in current) destroy(b);
          current = F.none<B>();
        }
      );
      // startFetch answers synchronously with GotAd for the shared fns, so this network never
      // reports a failure.
      var statuses = new Subject<IAdStatus<BannerShowHideFns>>();
      return new BannerFns(new AdWaterfallInit<BannerShowHideFns>(
        network, () => statuses.push(AdStatus<BannerShowHideFns>.GotAd.a(fns)), statuses
      ));
    }

    /// <summary>
    /// One banner, created on first need. With preload a fetch loads it hidden and waits for its cache
    /// result; without, it always has an ad and loads on show. destroyOnHide drops the banner on hide.
    /// </summary>
    public static BannerFns bannerFnsWithPreloading<B>(
      AdNetwork network, Fn<B> create, Fn<IObservable<CacheResult>> createCacheResult, bool preload,
      bool destroyOnHide
    ) where B : StandardBanner {
      // fns starts as null because the cache-result lambda in get captures it before it is
      // assigned. get only runs from show or startFetch, which both happen after fns is set.
      var statuses = new Subject<IAdStatus<BannerShowHideFns>>();
      B banner = null;
      BannerShowHideFns fns = null;
      // Creates the banner on first use and subscribes to its cache results at that moment. Those
      // results become statuses only when preload is set. After destroyOnHide clears banner, the
      // next get creates a new banner with its own subscription.
      Fn<B> get = () => {
        if (banner == null) {
          banner = create();
          createCacheResult().subscribe(r => { if (preload) statuses.push(toStatus(r, fns)); });
        }
        return banner;
      };
      fns = new BannerShowHideFns(
        () => {
          var b = get();
          // Without preload the banner is loaded only here, just before it becomes visible; with
          // preload, startFetch has already loaded it.
          if (!preload) b.load();
          b.setVisibility(true);
          return AdShowResult.success;
        },
        () => {
          // A hide before any show or fetch, or after a destroy, does nothing.
          if (banner == null) return;
          banner.setVisibility(false);
          if (destroyOnHide) { banner.destroy(); banner = null; }
        }
      );
      return new BannerFns(new AdWaterfallInit<BannerShowHideFns>(
        network,
        () => { if (preload) get().load(); else statuses.push(AdStatus<BannerShowHideFns>.GotAd.a(fns)); },
        statuses
      ));
    }

    /// <summary>
    /// The simple show function's outcome is never inspected, so showing always reports success;
    /// the report callback is passed straight to it.
    /// </summary>
    public static InterstitialFns interstitialFns(
      AdNetwork network, Action loadUncached, ShowInterstitialSimpleFn showUncached,
      IObservable<CacheResult> cacheResult, Option<CheckIfHasAdNow> isReady
    ) => new InterstitialFns(cachedInit(
      network, loadUncached,
      new ShowInterstitialFn(report => { showUncached(report); return AdShowResult.success; }),
      cacheResult, isReady
    ));

    /// <summary>load's future completes when the fetch settled; no new load starts before that.</summary>
    public static InterstitialFns interstitialFns(
      AdNetwork network, Fn<Future<Unit>> load, ShowInterstitialSimpleFn show,
      IObservable<CacheResult> cacheResult, Option<CheckIfHasAdNow> isReady
    ) {
      // Guards against overlapping loads. While a load's future is pending, further fetch requests
      // are dropped, not queued. The flag resets when the future completes, whatever the outcome.
      var loading = false;
      return interstitialFns(network, () => {
        if (loading) return;
        loading = true;
        load().onComplete(_ => loading = false);
      }, show, cacheResult, isReady);
    }

    /// <summary>show's future tells whether the video was watched fully.</summary>
    public static RewardedFns rewardedFns(
      AdNetwork network, Action load, Fn<Future<bool>> show, IObservable<CacheResult> cacheResult,
      Option<CheckIfHasAdNow> isReady
    ) => new RewardedFns(cachedInit(
      network, load, new ShowRewardedFn(() => new AdShowResult<Future<bool>>(show())), cacheResult, isReady
    ));

    /// <summary>
    /// The report callback is ignored, so this path reports no shown, clicked or closed events.
    /// With no ready check, every fetch calls load.
    /// </summary>
    public static InterstitialFns standardInterstitialFns(
      AdNetwork network, StandardInterstitial interstitial, IObservable<CacheResult> cacheResult
    ) => interstitialFns(network, interstitial.load, _ => interstitial.show(), cacheResult, F.none<CheckIfHasAdNow>());

    public static RewardedFns standardRewardedFns<R>(
      AdNetwork network, R rewarded, IObservable<CacheResult> cacheResult
    ) where R : StandardInterstitial, IStandardRewarded => rewardedFns(
      network, rewarded.load,
      () => Future<bool>.async((p, f) => {
        // Only the first adWatched value completes the promise. The handler is attached before
        // show, so an event raised during show is still caught, and it is detached once the future
        // completes.
        Action<bool> onWatched = watched => p.tryComplete(watched);
        rewarded.adWatched += onWatched;
        f.onComplete(_ => rewarded.adWatched -= onWatched);
        rewarded.show();
      }),
      cacheResult, F.none<CheckIfHasAdNow>()
    );

    /// <summary>
    /// The info-level check comes first, so the interpolated string is built only when it will be
    /// written.
    /// </summary>
    public static void log<A>(AdNetwork network, string evtName, A details) {
      if (Log.d.isInfo()) Log.d.info($"[{network}] {evtName}: {details}");
    }

    public static void log0(AdNetwork network, string evtName) {
      if (Log.d.isInfo()) Log.d.info($"[{network}] {evtName}");
    }

    public static Action logger0(AdNetwork network, string evtName) => () => log0(network, evtName);
    public static Action<T> logger<T>(AdNetwork network, string evtName) => a => log(network, evtName, a);
    /// <summary>
    /// Same as logger, but for the library's Act delegate type.
    /// </summary>
    public static Act<T> loggerAct<T>(AdNetwork network, string evtName) => a => log(network, evtName, a);

    /// <summary>
    /// Every BannerCfg.Type value, as Enum.GetValues returns them (sorted by underlying value).
    /// </summary>
    public static IEnumerable<BannerCfg.Type> bannerTypes =>
      (BannerCfg.Type[]) Enum.GetValues(typeof(BannerCfg.Type));

    /// <summary>
    /// Each command acts on the banner made by the last Create, which replaces any earlier one. The
    /// other commands look it up through hasObj, and Destroy clears it after destroying.
    /// </summary>
    public static void registerBannerDConsole<B>(DConsoleRegistrar r, string name, Fn<B> create) where B : StandardBanner {
      var banner = F.none<B>();
      HasObjFn<B> hasObj = () => banner;
      r.register($"Create {name}", () => banner = create().some());
      r.register($"Load {name}", hasObj, b => b.load());
      r.register($"Show {name}", hasObj, b => b.setVisibility(true));
      r.register($"Hide {name}", hasObj, b => b.setVisibility(false));
      r.register($"Destroy {name}", hasObj, b => { b.destroy(); banner = F.none<B>(); });
    }

    /// <summary>
    /// Same pattern as the banner registration, with no hide or destroy command.
    /// </summary>
    public static void registerInterstitialDConsole<I>(DConsoleRegistrar r, string name, Fn<I> create) where I : StandardInterstitial {
      var interstitial = F.none<I>();
      HasObjFn<I> hasObj = () => interstitial;
      r.register($"Create {name}", () => interstitial = create().some());
      r.register($"Load {name}", hasObj, i => i.load());
      r.register($"Show {name}", hasObj, i => i.show());
    }
  }

  public static partial class OGuryAdNetHelpers {
    /// <summary>The SDK repeats the load event for the ad just shown; such a repeat is no new ad.</summary>
    public static readonly TimeSpan IGNORE_LOADED_AFTER_SHOW = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Example: shown at t = 10 s and a load event at t = 13 s gives a gap under 5 s, so the event
    /// is only logged; at t = 16 s the gap is 6 s and emitAdFetched runs. With no lastShown every
    /// event is emitted. A negative gap also counts as inside the window.
    /// </summary>
    public static void onAdLoadedEvt(Option<DateTime> lastShown, Fn<DateTime> now, Action emitAdFetched, ILog log) {
      var at = now();
      if (lastShown.exists(shown => at - shown < IGNORE_LOADED_AFTER_SHOW)) {
        if (log.isDebug()) log.debug($"Ignoring ad loaded event at {at}, the last ad was shown at {lastShown}.");
      }
      else emitAdFetched();
    }
  }
}
