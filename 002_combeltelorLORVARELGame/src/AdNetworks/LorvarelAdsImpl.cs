/*
 * Builds the game's ad layer from configuration. The constructor asks each ad network provider
 * factory for a provider, stores each provider's lazy banner, interstitial and rewarded function
 * sets in per-network dictionaries, then builds one waterfall controller per configured ad type,
 * in the configured network order. Each network in a waterfall is wrapped so that its SDK is
 * initialised on the first fetch, and init or fetch exceptions become failure statuses. The show
 * methods take an ad from a controller, record the showing network in reactive refs, report to
 * analytics and consume the ad. Those refs drive the native info overlay and the UI-input signal.
 * A debug console hook registers inspection and manual-trigger commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.InfoOverlay;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Threads;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using static com.beltelor.LORVARELLib.Reactive.RxVal;
using static com.beltelor.LORVARELLib.Functional.F;
using static com.beltelor.LORVARELLib.Reactive.Observable;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public class LorvarelAdsImpl : LORVARELAds {
    /// <summary>
    /// Filled by setup for every provider, whatever ad types it supplies; networkInitialized only
    /// reads it.
    /// </summary>
    readonly HashSet<AdNetwork> initializedNetworks = new HashSet<AdNetwork>();
    /// <summary>
    /// Keyed by network and written with the indexer, so a second provider for the same network
    /// replaces the first. The values stay lazy, so a network's SDK objects are built only when its
    /// waterfall first fetches.
    /// </summary>
    readonly IDictionary<AdNetwork, LazyVal<BannerFns>> bannerFns = new
      Dictionary<AdNetwork, LazyVal<BannerFns>>();
    readonly IDictionary<AdNetwork, LazyVal<InterstitialFns>> interstitialFns = new
      Dictionary<AdNetwork, LazyVal<InterstitialFns>>();
    readonly IDictionary<AdNetwork, LazyVal<RewardedFns>> rewardedFns = new
      Dictionary<AdNetwork, LazyVal<RewardedFns>>();
    public AdNetworkSignals signals { get; }
    public Option<LazyVal<LorvarelOfferwall>> offerwall { get; }
    public IRxVal<bool> rewardedAdAvailable { get; }
    /// <summary>
    /// Set only by suicide. Banner showing and the cooldown-gated showInterstitial check it.
    /// </summary>
    public bool suicided { get; private set; }
    public IRxVal<Option<AdNetwork>> bannerShowing { get; }
    /// <summary>
    /// Each suffix is appended to the numeric network value in the overlay text. For example, a
    /// banner from a network whose value is 3 appears as "3b".
    /// </summary>
    const string bannerPostfix = "b";
    const string interstitialPostfix = "i";
    const string rewardedPostfix = "r";
    readonly Option<waterfall_controller.AdWaterfallController<BannerShowHideFns>> banner;
    readonly Option<waterfall_controller.AdWaterfallController<ShowRewardedFn>> rewarded;
    readonly Option<waterfall_controller.AdWaterfallController<ShowInterstitialFn>> interstitial;
    /// <summary>
    /// Holds the banner ad currently on screen, so hideBanner can hide and consume it.
    /// bannerShowing is derived from it.
    /// </summary>
    readonly IRxRef<Option<waterfall_controller.AdWaterfallController<BannerShowHideFns>.Ad>>
      activeBanner = RxRef.a(F.none<waterfall_controller.AdWaterfallController<BannerShowHideFns>.Ad>());
    readonly int cooldownBetweenInterstitials;
    readonly LORVARELAnalytics analytics;
    readonly IRxRef<Option<AdNetwork>> interstitialShowing;
    readonly IRxRef<Option<AdNetwork>> rewardedShowing;
    /// <summary>
    /// Whole seconds of Time.time when an interstitial was last taken from the waterfall.
    /// </summary>
    int lastInterstitial;

    public LorvarelAdsImpl(
      LORVARELConfig config,
      LORVARELAnalytics analytics,
      AdTargetingData targetingData,
      Option<ITiming> timing,
      bool somethingEverPurchased
    ) {
      this.analytics = analytics;
      bannerShowing = activeBanner.map(opt => opt.map(cr => cr.network));
      interstitialShowing = RxRef.a(F.none<AdNetwork>());
      rewardedShowing = RxRef.a(F.none<AdNetwork>());

      var initDeps = new AdNetworkProvider.FactoryInitDependencies(
        config, analytics, targetingData
      );
      // timing is an Option, so each foreach runs zero or one time. Every openScope is matched by
      // a closeScope, with a nested scope per factory.
      foreach (var t in timing) t.openScope("provider create");
      var networkProviders = AdNetworkProvider.factories
        .collect(f => {
          foreach (var t in timing) t.openScope(Str.s(f.adNetwork, AdNetwork_.str));
          var result = f.create(initDeps, timing);
          foreach (var t in timing) t.closeScope();
          return result;
        })
        .ToArray();
      foreach (var t in timing) t.closeScope();

      foreach (var t in timing) t.openScope("provider setup");
      // Must run before the waterfalls are built, because unlazyfy looks networks up in the
      // dictionaries that setup fills.
      foreach (var provider in networkProviders) {
        foreach (var t in timing) t.openScope(Str.s(provider.network, AdNetwork_.str));
        setup(provider);
        foreach (var t in timing) t.closeScope();
      }
      foreach (var t in timing) t.closeScope();

      foreach (var t in timing) t.openScope("signals");
      // Every provider's signals and one local signal are folded into a single AdNetworkSignals.
      // The local signal disables UI input with a spinner while a rewarded ad is showing.
      signals = networkProviders.Select(p => p.signals)
        .Concat(new AdNetworkSignals(
          rewardedShowing.map(showing => showing.isSome ?
            AdNetworkSignals.DisableUIInput.WithSpinner :
            AdNetworkSignals.DisableUIInput.False
          ),
          cached(false)
        ))
        .ToList()
        .fold();
      foreach (var t in timing) t.closeScope();

      foreach (var wfTiming in timing) wfTiming.openScope("banner WF");
      var bannerWFLog = Log.@default.withScope("banner WF");
      // A banner waterfall exists only when config.banner is present. unlazyfy drops configured
      // networks that have no banner functions, so the waterfall holds only the networks it can
      // use.
      banner = config.banner.map(cfg => 
        new waterfall_controller.AdWaterfallController<BannerShowHideFns>(
        cfg.waterfallConfig.networks.collect(n => unlazyfy(
          n, bannerFns, a => a.init, bannerWFLog, config.subVersionIsLatest
        )),
        cfg.waterfallConfig.controllerConfig,
        waterfall_controller.AdFetchReport_.create(analytics, AdType.Banner),
        bannerWFLog
      ));
      foreach (var wfTiming in timing) wfTiming.closeScope();

      foreach (var wfTiming in timing) wfTiming.openScope("interstitial WF");
      var interstitialWFLog = Log.@default.withScope("interstitial WF");
      // The fallback interstitial function is passed as null when there is no fallback config.
      interstitial = config.interstitials.map(cfg =>
        new waterfall_controller.AdWaterfallController<ShowInterstitialFn>(
          cfg.waterfallConfig.networks.collect(n => unlazyfy(
            n, interstitialFns, a => a.init, interstitialWFLog, config.subVersionIsLatest
          )),
          cfg.waterfallConfig.controllerConfig,
          waterfall_controller.AdFetchReport_.create(analytics, AdType.Interstitial),
          interstitialWFLog,
          cfg.fallbackCfg.map(fallbackCfg =>
            fallbackCfg.fallbackInterstitialFn
          ).getOrNull()
        )
      );
      foreach (var wfTiming in timing) wfTiming.closeScope();

      foreach (var wfTiming in timing) wfTiming.openScope("rewarded WF");
      var rewardedWFLog = Log.@default.withScope("rewarded WF");
      rewarded = config.rewarded.map(cfg =>
        new waterfall_controller.AdWaterfallController<ShowRewardedFn>(
          cfg.waterfallConfig.networks.collect(n => unlazyfy(
            n, rewardedFns, a => a.init, rewardedWFLog, config.subVersionIsLatest
          )),
          cfg.waterfallConfig.controllerConfig,
          waterfall_controller.AdFetchReport_.create(analytics, AdType.Rewarded),
          rewardedWFLog
        )
      );
      foreach (var wfTiming in timing) wfTiming.closeScope();

      // Without rewarded config this is a constant false.
      rewardedAdAvailable = rewarded.fold(cached(false), a => a.hasAd);

      foreach (var t in timing) t.openScope("offerwall");
      var offerwallProviders = networkProviders
        .collect(p => p.offerwall.map(fns => F.t(p.network, fns)))
        .ToDictionary(t => t._1, t => t._2);
      // With disableForNoAds set, an offerwall is considered only when nothing was ever purchased;
      // otherwise the config is always used. randomType picks a type. If no provider declared
      // offerwall support for that type, an error is logged and offerwall stays none.
      offerwall = (config.offerwalls.disableForNoAds ? 
          (!somethingEverPurchased).opt(config) : 
          F.some(config)
      ).flatMap(cfg => cfg.offerwalls.randomType.flatMap(type => {
        Log.d.debug($"Offerwall {type} selected.");
        var fns = offerwallProviders.get(type);
        if (fns.isNone)
          Log.d.error(
            $"{type} offerwall selected from config, but it doesn't declare offerwall support!"
          );
        return fns;
      }));
      foreach (var t in timing) t.closeScope();

      // Starting value chosen so the first interstitial becomes allowed exactly at
      // firstInterstitialDelay seconds: with cooldown 30 and delay 60, lastInterstitial is 30 and
      // the cooldown check now >= lastInterstitial + cooldown first passes at now >= 60.
      // Without interstitial config it is int.MinValue, and the cooldown is 0.
      lastInterstitial = 
        config.interstitials.map(a => 
          a.firstInterstitialDelay - a.cooldownBetweenInterstitials
        ).getOrElse(() => int.MinValue);

      // Without interstitial config the cooldown is 0, so the gate in showInterstitial never
      // blocks.
      cooldownBetweenInterstitials = config.interstitials
        .map(a => a.cooldownBetweenInterstitials)
        .getOrElse(() => 0);

      // Turns one showing slot into the network's numeric value plus a suffix, or none when
      // nothing of that type is showing.
      Fn<Option<AdNetwork>, string, Option<string>> createStr =
        (ad, postfix) => ad.map(a => $"{(ushort) a}{postfix}");
      Fn<string, string, string> strJoiner = (a, b) => $"{a},{b}";
      // Recomputed whenever any of the three showing refs changes. Slots are joined with commas,
      // and a none result hides the overlay.
      var overlayText = bannerShowing
        .zip(interstitialShowing, rewardedShowing)
        .map(tpl => tpl.ua((b, i, r) => {
          var result = createStr(b, bannerPostfix);
          result = result.join(createStr(i, interstitialPostfix), strJoiner);
          return result.join(createStr(r, rewardedPostfix), strJoiner);
        }));
      var nativeOverlay = InfoOverlay.InfoOverlay.instance;
      // The subscription is not stored, so it lives as long as the observables do.
      overlayText.subscribe(textOpt => textOpt.voidFold(
        () => nativeOverlay.hideInfo(),
        text => nativeOverlay.showInfo(text)
      ));

      registerToDConsole(networkProviders);
    }

    /// <summary>
    /// Looks up the network's lazy function set and maps it to its waterfall init, returning on the
    /// first (only) match. A missing network is logged at ERROR when subVersionIsLatest is set and
    /// at INFO otherwise, and yields none. The known networks are attached to the log entry.
    /// </summary>
    static Option<waterfall_controller.AdWaterfallInit<B>> unlazyfy<A, B>(
      AdNetwork network, IDictionary<AdNetwork, LazyVal<A>> dict, Fn<A, waterfall_controller.AdWaterfallInit<B>> extractor,
      ILog log, bool subVersionIsLatest
    ) {
      foreach (var lazy in dict.get(network)) {
        return unlazyfy(network, lazy.map(extractor), log).some();
      }
      var llevel = subVersionIsLatest ? Log.Level.ERROR : Log.Level.INFO;
      if (log.willLog(llevel))
        log.log(llevel, new LogEntry(
          $"{nameof(AdNetwork)}: [{network}] is not in the dictionary",
          ImmutableArray.Create(F.t("subVersionIsLatest", subVersionIsLatest.ToString())),
          ImmutableArray.Create(F.t("known-networks", dict.asDebugString()))
        ));
      return Option<waterfall_controller.AdWaterfallInit<B>>.None;
    }

    /// <summary>
    /// Wraps a lazy network init as a waterfall entry whose fetch callback initialises the network
    /// on first use. If initialisation throws, initFailed stays true. Every later fetch then pushes
    /// a failure status at once without trying to initialise again.
    /// </summary>
    public static waterfall_controller.AdWaterfallInit<A> unlazyfy<A>(
      AdNetwork network, LazyVal<waterfall_controller.AdWaterfallInit<A>> initLazy, ILog log
    ) {
      var initFailed = RxRef.a(false);

      var failureEventSource = new Subject<waterfall_controller.IAdStatus<A>>();
      // The status stream stays empty until the lazy value is initialised, then follows that
      // network's adStatusChanged. Failures pushed locally are joined in, so the waterfall sees
      // both.
      var statusChanges =
        initLazy.asFuture().toRxVal().flatMap(opt => opt.fold(
          empty<waterfall_controller.IAdStatus<A>>(), a => a.adStatusChanged)
        );

      Action fetchFailed = () => failureEventSource.push(waterfall_controller.AdStatus<A>.Failure.generalInstance);
      return new waterfall_controller.AdWaterfallInit<A>(
        network,
        () => {
          // The initialized check keeps getM from running again once the value exists.
          if (!initFailed.value && !initLazy.initialized) {
            try { initLazy.getM(); }
            catch (Exception ex) {
              log.error($"Error while initializing {network} {typeof(waterfall_controller.AdWaterfallInit<A>)}", ex);
              initFailed.value = true;
            }
          }

          if (initFailed.value) fetchFailed();
          else {
            // A fetch that throws is reported as a general failure instead of propagating into the
            // waterfall controller.
            try { initLazy.get.startFetch(); }
            catch (Exception ex) {
              log.error($"Error while starting fetch for {network} {typeof(waterfall_controller.AdWaterfallInit<A>)}", ex);
              fetchFailed();
            }
          }
        },
        failureEventSource.join(statusChanges)
      );
    }

    void registerToDConsole(IAdNetworkProvider[] providers) {
      // Commands are registered each time the console is shown, through its onShow event.
      DConsole.instance.onShow += r => {
        r.register(
          "ad networks",
          () => AdNetworkProvider.factories
            .Select(f => {
              var supported = EnumUtils.GetValues<AdType>()
                .Where(f.supports)
                .mkStringEnum(", ", "[", "]");
              return $"{f.adNetwork} [supported={supported}]";
            })
            .asDebugString()
        );

        // Registers one command listing the networks whose providers match the predicate.
        void predicateRegisterFn(string name, Func<IAdNetworkProvider, bool> predicate)
          => r.register($"Show {name} providers", () =>
            providers
              .Where(predicate)
              .Select(p => p.network)
              .ToArray()
              .asDebugString()
          );
        predicateRegisterFn("all", p => true);
        predicateRegisterFn("banner", p => p.bannerFns.isSome);
        predicateRegisterFn("interstitial", p => p.interstitialFns.isSome);
        predicateRegisterFn("rewarded", p => p.rewardedFns.isSome);
        predicateRegisterFn("offerwall", p => p.offerwall.isSome);

        Act<LorvarelOfferwall, string> registerOfferwall = (ow, type) =>
          ow.fns.voidFold(
            gameHandled => {
              r.register($"[Game] {type} offerwall ready?", () => gameHandled.isReady.value);
              r.register($"[Game] {type} offerwall show", gameHandled.show); 
            },
            sdkHandled => {
              r.register($"[SDK] Enable {type} offerwall", sdkHandled.enable);
              r.register($"[SDK] Disable {type} offerwall", sdkHandled.disable);
            }
          );

        // Offerwall commands are added only for providers that declare an offerwall. The double
        // get unwraps the Option and then the lazy value.
        multipleRegisterDConsole(
          providers,
          p => p.offerwall.isSome,
          p => registerOfferwall(p.offerwall.get.get, p.network.ToString()));

        // ReSharper disable once ConvertToLocalFunction
        Act<BannerShowHideFns> 
          show = a => a.show(),
          hide = a => a.hide();
        // Interstitials started from the console get a no-op display-event callback, so nothing is
        // reported for them.
        Act<ShowInterstitialFn> interstitialRun = fn => fn(evt => { });
        Act<ShowRewardedFn> rewardedRun = fn => fn();

        // register waterfall
        foreach (var b in banner)
          dcAdNetworkWaterfall("banner", r, b, show, F.some(F.t("hide", hide)));
        foreach (var i in interstitial)
          dcAdNetworkWaterfall("interstitial", r, i, interstitialRun);
        foreach (var rw in rewarded)
          dcAdNetworkWaterfall("rewarded", r, rw, rewardedRun);

        r.register("suicided", () => suicided);
        r.register(
          "Show banner",
          () => showBanner("DConsole")
        );
        r.register(
          "Show interstitial",
          () => showInterstitial("DConsole")
        );
        r.register(
          "Force show interstitial",
          () => forceShowInterstitial("DConsole")
        );
        r.register(
          "Show rewarded",
          () => {
            var f = showRewarded("DConsole");
            foreach (var res in f) { 
              res.videoWatched.onComplete(completed =>
                Log.d.debug($"Show Rewarded {res.network} watched {completed}")
              );
            }
            return f;
          }
        );
      };
    }

    /// <summary>
    /// The registered commands share lastLocalConsume through closures. The retrieve command stores
    /// an ad there, the run commands (and the optional second action, such as hide) act on the
    /// stored ad, and the consumed command marks it consumed. All of these do nothing while no ad
    /// has been retrieved.
    /// </summary>
    static void dcAdNetworkWaterfall<A>(
      string name, DConsoleRegistrar r, waterfall_controller.IAdWaterfallController<A> ctrl,
      Act<A> run,
      Option<Tpl<string, Act<A>>> run2 = default(Option<Tpl<string, Act<A>>>)
    ) {
      r.register($"{name} ctrl last retrieved ad", () => ctrl.lastRetrievedAd);
      r.register($"{name} ctrl last consumed ad", () => ctrl.lastConsumedAd);
      r.register($"{name} states", ctrl.debugState);
      r.register($"{name} adNetStates", () => ctrl.debugAdNetStates.asDebugString());

      var lastLocalConsume = Option<waterfall_controller.AdWaterfallController<A>.Ad>.None;
      r.register($"{name} {nameof(lastLocalConsume)}", () => lastLocalConsume);
      r.register($"{name} has ad", () => ctrl.hasAd);
      r.register($"{name} {nameof(ctrl.retrieveAd)}", () => lastLocalConsume = ctrl.retrieveAd());
      r.register($"{name} run {nameof(lastLocalConsume)}", () => {
        foreach (var ad in lastLocalConsume) {
          run(ad.value);
        }
      });
      foreach (var t in run2) {
        r.register($"{name} {t._1} {nameof(lastLocalConsume)}", () => {
          foreach (var ad in lastLocalConsume) {
            t._2(ad.value);
          }
        });
      }
      r.register($"{name} consumed {nameof(lastLocalConsume)}", () => {
        foreach (var ad in lastLocalConsume) {
          ad.consumed();
        }
      });
    }

    /// <summary>
    /// Registers each item that passes the predicate.
    /// </summary>
    static void multipleRegisterDConsole<A>(
      IEnumerable<A> items, Func<A, bool> predicate, Act<A> register
    ) {
      foreach (var item in items.Where(predicate)) {
        register(item);
      }
    }

    public bool networkInitialized(AdNetwork network) => initializedNetworks.Contains(network);

    /// <summary>
    /// The banner is hidden before the flag is set, because showBanner would otherwise be the only
    /// path that hides a banner.
    /// </summary>
    public void suicide() {
      Log.d.debug($"{nameof(LORVARELAds)} suicided");
      hideBanner();
      suicided = true;
    }

    /// <summary>
    /// Records only the ad types the provider offers. The network is marked initialized in every
    /// case.
    /// </summary>
    void setup(IAdNetworkProvider provider) {
      foreach (var b in provider.bannerFns) {
        bannerFns[provider.network] = b;
        Log.d.debug($"{provider.network} banners initialized.");
      }
      foreach (var interstitial in provider.interstitialFns) {
        interstitialFns[provider.network] = interstitial;
        Log.d.debug($"{provider.network} interstitials initialized.");
      }
      foreach (var rewarded in provider.rewardedFns) {
        rewardedFns[provider.network] = rewarded;
        Log.d.debug($"{provider.network} rewarded initialized.");
      }
      initializedNetworks.Add(provider.network);
    }

    /// <summary>
    /// True only when not suicided and the banner waterfall has an ad ready.
    /// </summary>
    public bool bannerLoaded => !suicided && banner.fold(false, w => w.hasAd.value);

    /// <summary>
    /// Any current banner is hidden and consumed first, so at most one banner is active. When
    /// suicided, it returns none after that hide. Analytics gets the attempt even when no ad was
    /// available, as an unfilled report.
    /// </summary>
    public Option<AdNetwork> showBanner(string analyticsScreenName) {
      hideBanner();
      if (suicided) return Option<AdNetwork>.None;
      return 
        banner.flatMap(ctrl => 
          ctrl.retrieveAd().map(cr => {
            var result = cr.value.show();
            activeBanner.value = cr.some();
            return t(cr.network, result);
          }).tap(
            tplOpt => reportToAnalytics(AdFormat.Banner, analyticsScreenName, tplOpt)
          ).map(tpl => tpl._1));
    }

    public void hideBanner() {
      Log.d.debug($"hideBanner: activeBanner={activeBanner}");
      // activeBanner holds at most one ad. It is hidden, consumed and then cleared, so a second
      // call does nothing.
      foreach (var adToHide in activeBanner.value) {
        adToHide.value.hide();
        adToHide.consumed();
        activeBanner.value = activeBanner.value.none;
      }
    }

    /// <summary>
    /// Marks the network as showing, which turns on the UI-input spinner, and starts the ad. A
    /// result without a future counts as not watched. The wait is capped at 10 seconds of play-mode
    /// time, and rewardedShowing is cleared either way. On timeout the error is logged and the ad
    /// is consumed at once. On completion the view is reported and the ad is consumed 60 frames
    /// later.
    /// </summary>
    public Option<RewardedAdResult> showRewarded(string analyticsScreenName) =>
      rewarded.flatMap(ctrl => 
        ctrl.retrieveAd().map(ad => {
          rewardedShowing.value = ad.network.some();
          var result = ad.value();
          var fResult = result.result.getOrElse(Future.successful(false));
          var timeout = DurationExts.seconds(10);
          var fTimeout = Future.timeout(fResult, timeout, TimeContext.playMode);
          fTimeout.onComplete(e => {
            rewardedShowing.value = F.none<AdNetwork>();
            e.voidFold(
              _ => {
                Log.d.error($"Rewarded show timeout ({timeout}) for network {ad.network}");
                consumeAd(ad);
              },
              fullView => {
                analytics.report(
                  new AE_LORVARELAds_IncentivizedView(ad.network, fullView, analyticsScreenName));
                consumeAdDelayed(ad);
              }
            );
          });
          // The returned videoWatched future yields false when the timeout fired.
          return t(ad.network, result, fTimeout.map(e => e.getOrElse(false)));
        }).tap(
          tplOpt => reportToAnalytics(
            AdFormat.Rewarded, analyticsScreenName,
            tplOpt.map(t => F.t(t._1, t._2))
          )
        ).map<RewardedAdResult>(tpl => 
          new RewardedAdResult(tpl._1, tpl._3)));

    public Option<AdNetwork> showInterstitial(string analyticsScreenName) {
      if (suicided) {
        Log.d.debug($"Interstitial now shown at {lastInterstitial}, because ads are suicided");
        return F.none<AdNetwork>();
      }
      // For example, with lastInterstitial 100 and a cooldown of 30, allowedFrom is 130. A call at
      // Time.time 120 returns none, and one at 130 goes through.
      var allowedFrom = lastInterstitial + cooldownBetweenInterstitials;
      var now = (int) Time.time;
      if (now < allowedFrom) {
        Log.d.debug($"Last interstitial shown at {lastInterstitial}, now is {now}, needed at least {allowedFrom}");
        return F.none<AdNetwork>();
      }

      return forceShowInterstitial(analyticsScreenName);
    }

    /// <summary>
    /// Skips the cooldown and suicided checks. lastInterstitial is updated only when the waterfall
    /// supplied an ad, before the ad is started. Display events are moved to the main thread before
    /// they are reported. interstitialShowing is cleared together with the delayed consume, 60
    /// frames later.
    /// </summary>
    Option<AdNetwork> forceShowInterstitial(string analyticsScreenName) =>
      interstitial.flatMap(ctrl =>
        ctrl.retrieveAd().map(ad => {
          interstitialShowing.value = ad.network.some();
          lastInterstitial = (int)Time.time;
          var result = ad.value(evt =>
            OnMainThread.run(
              () => reportInterstitialDisplayed(analyticsScreenName, ad.network, evt),
              true
            ));
          consumeAdDelayed(ad, 
            () => interstitialShowing.value = F.none<AdNetwork>());
          return t(ad.network, result);
        }).tap(
          tplOpt => reportToAnalytics(
            AdFormat.Interstitial, analyticsScreenName, tplOpt
          )).map(t => t._1));

    /// <summary>
    /// A none argument is reported as a try without fill. Otherwise the network and the left value
    /// of the show result are attached.
    /// </summary>
    void reportToAnalytics<A>(
      AdFormat format,
      string analyticsScreenName,
      Option<Tpl<AdNetwork, AdShowResult<A>>> adAndResult
    ) => analytics.report(new AE_LORVARELAds_TryShowAd(
      format, analyticsScreenName,
      adAndResult.map(a =>
        new AE_LORVARELAds_TryShowAd.FilledWith(
          a._1, a._2.result.leftValue
        )))
    );

    void reportInterstitialDisplayed(
      string analyticsScreenName, AdNetwork ad, AdEvent evt
    ) => analytics.report(new AE_LORVARELAds_InterstitialDisplayed(ad, analyticsScreenName, evt));

    /// <summary>
    /// Consumes the ad 60 frames later, then runs onConsume when one is given.
    /// </summary>
    void consumeAdDelayed(waterfall_controller.AdWaterfallController.Ad ad, Action onConsume = null) =>
      ASync.AfterXFrames(60, () => {
        consumeAd(ad);
        onConsume?.Invoke();
      });

    void consumeAd(waterfall_controller.AdWaterfallController.Ad ad) => ad.consumed();
  }
}
