/*
 * Shared vocabulary of the ad layer: enums for network, type, event and cache result, delegates
 * for showing and for ready checks, and small immutable holders that pair each ad format with the
 * AdWaterfallInit that fetches it. AdNetworkSignals merges per-network requests to block input or
 * mark the app unfocused, and its helpers fold a list of them into one. LORVARELAds is the
 * game-facing ads surface, and IAdNetworkProvider is what each network contributes, with every
 * function set optional and lazy.
 */
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using static com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>
  /// Fallback is not an SDK: the waterfall controller tags ads from its fallback function with it
  /// and skips its reset logic when they are consumed.
  /// </summary>
  public enum AdNetwork : ushort { Smaato, SmaatoVideo, AdBuddiz, AdColony, Aerserv, OGury, Supersonic, UnityAds, Fallback }

  public static partial class AdNetwork_ {
    /// <summary>
    /// Formats a network by its enum name, e.g. AdNetwork.UnityAds becomes "UnityAds".
    /// </summary>
    public static readonly Str<AdNetwork> str = new Str.LambdaStr<AdNetwork>(name);
    public static string name(AdNetwork network) => network.ToString();
  }

  public enum AdType { Banner, Interstitial, Rewarded }
  public enum AdFormat { Banner, Interstitial, Rewarded }
  public enum AdEvent { Shown, Clicked, Closed }
  /// <summary>
  /// In the waterfall, only Expired clears every failure mark, while Fail and NoFill are treated
  /// alike.
  /// </summary>
  public enum CacheResult { Ad, Fail, NoFill, Expired }

  public delegate void ReportAdEvents(AdEvent evt);
  public delegate AdShowResult<Unit> ShowInterstitialFn(ReportAdEvents report);
  public delegate void ShowInterstitialSimpleFn(ReportAdEvents report);
  public delegate AdShowResult<Future<bool>> ShowRewardedFn();
  /// <summary>
  /// cachedInit calls this on each fetch and answers at once, with no load, when it returns true.
  /// </summary>
  public delegate bool CheckIfHasAdNow();

  public static partial class AdShowResult {
    /// <summary>
    /// One shared payload-free success, reused by every show path that reports no error.
    /// </summary>
    public static readonly AdShowResult<Unit> success = new AdShowResult<Unit>(F.unit);
  }

  /// <summary>Left = the error why the ad could not be shown.</summary>
  public partial class AdShowResult<A> {
    public readonly Either<string, A> result;
    /// <summary>
    /// This constructor always builds the success side, never an error.
    /// </summary>
    public AdShowResult(A value) { result = new Either<string, A>(value); }
  }

  public partial class BannerShowHideFns {
    public readonly Fn<AdShowResult<Unit>> show;
    public readonly Action hide;
    public BannerShowHideFns(Fn<AdShowResult<Unit>> show, Action hide) { this.show = show; this.hide = hide; }
  }

  public partial class BannerFns {
    public readonly AdWaterfallInit<BannerShowHideFns> init;
    public BannerFns(AdWaterfallInit<BannerShowHideFns> init) { this.init = init; }
  }

  public partial class InterstitialFns {
    public readonly AdWaterfallInit<ShowInterstitialFn> init;
    public InterstitialFns(AdWaterfallInit<ShowInterstitialFn> init) { this.init = init; }
  }

  public partial class RewardedFns {
    public readonly AdWaterfallInit<ShowRewardedFn> init;
    public RewardedFns(AdWaterfallInit<ShowRewardedFn> init) { this.init = init; }
  }

  /// <summary>Forwards shown/clicked/closed to the one report given last.</summary>
  public partial class SingleSubscriberAdEventListeners {
    public readonly Subject<Unit> shown = new Subject<Unit>(), clicked = new Subject<Unit>(), closed = new Subject<Unit>();
    /// <summary>
    /// Each subscribe replaces report instead of adding to it, so only the latest subscriber hears
    /// events. Events before the first subscribe are dropped.
    /// </summary>
    ReportAdEvents report;

    public SingleSubscriberAdEventListeners() {
      shown.subscribe(_ => report?.Invoke(AdEvent.Shown));
      clicked.subscribe(_ => report?.Invoke(AdEvent.Clicked));
      closed.subscribe(_ => report?.Invoke(AdEvent.Closed));
    }

    public void subscribe(ReportAdEvents report) { this.report = report; }
  }

  public partial class RewardedAdResult {
    public readonly AdNetwork network;
    public readonly Future<bool> videoWatched;
    public RewardedAdResult(AdNetwork network, Future<bool> videoWatched) {
      this.network = network; this.videoWatched = videoWatched;
    }
  }

  /// <summary>What ads ask of the game: block UI input, or treat the app as unfocused (an ad covers it).</summary>
  public partial class AdNetworkSignals {
    /// <summary>
    /// The declaration order matters: join keeps the larger value, so WithSpinner wins over False.
    /// </summary>
    public enum DisableUIInput { False, WithSpinner }

    /// <summary>
    /// Neutral element of join: no input blocking and not unfocused, so a fold starting from it
    /// changes nothing.
    /// </summary>
    public static readonly AdNetworkSignals empty =
      new AdNetworkSignals(RxVal.cached(DisableUIInput.False), RxVal.cached(false));

    public readonly IRxVal<DisableUIInput> disableUIInput;
    public readonly IRxVal<bool> unfocused;

    public AdNetworkSignals(IRxVal<DisableUIInput> disableUIInput, IRxVal<bool> unfocused) {
      this.disableUIInput = disableUIInput; this.unfocused = unfocused;
    }

    /// <summary>
    /// Example: one side says False and unfocused true, the other WithSpinner and false; the joined
    /// signals are WithSpinner and true.
    /// </summary>
    public AdNetworkSignals join(AdNetworkSignals o) => new AdNetworkSignals(
      disableUIInput.zip(o.disableUIInput).map(t => t._1 > t._2 ? t._1 : t._2),
      unfocused.zip(o.unfocused).map(t => t._1 || t._2)
    );
  }

  public static partial class AdNetworkSignals_ {
    public static IEnumerable<AdNetworkSignals> Concat(this IEnumerable<AdNetworkSignals> all, AdNetworkSignals one) =>
      all.Concat(new[] { one });
    /// <summary>
    /// An empty list yields empty itself; otherwise signals are joined left to right.
    /// </summary>
    public static AdNetworkSignals fold(this List<AdNetworkSignals> all) =>
      all.Aggregate(AdNetworkSignals.empty, (a, b) => a.join(b));
  }

  public partial class LorvarelOfferwall {
    public partial class GameHandled {
      public readonly IRxVal<bool> isReady;
      public readonly Action show;
      public GameHandled(IRxVal<bool> isReady, Action show) { this.isReady = isReady; this.show = show; }
    }

    public partial class SdkHandled {
      public readonly Action enable, disable;
      public SdkHandled(Action enable, Action disable) { this.enable = enable; this.disable = disable; }
    }

    /// <summary>
    /// Left holds isReady and show for an offerwall the game presents itself; Right holds only
    /// enable and disable.
    /// </summary>
    public readonly Either<GameHandled, SdkHandled> fns;
    public LorvarelOfferwall(Either<GameHandled, SdkHandled> fns) { this.fns = fns; }
  }

  public interface LORVARELAds {
    Option<AdNetwork> showInterstitial(string analyticsScreenName);
    Option<RewardedAdResult> showRewarded(string analyticsScreenName);
    IRxVal<bool> rewardedAdAvailable { get; }
    bool bannerLoaded { get; }
    Option<AdNetwork> showBanner(string analyticsScreenName);
    void hideBanner();
    IRxVal<Option<AdNetwork>> bannerShowing { get; }
    bool networkInitialized(AdNetwork network);
    void suicide();
    bool suicided { get; }
    AdNetworkSignals signals { get; }
    Option<LazyVal<LorvarelOfferwall>> offerwall { get; }
  }

  /// <summary>
  /// Each function set is an Option of a lazy value. None means the network offers no such format;
  /// otherwise the set is built on first use.
  /// </summary>
  public interface IAdNetworkProvider {
    AdNetwork network { get; }
    AdNetworkSignals signals { get; }
    Option<LazyVal<BannerFns>> bannerFns { get; }
    Option<LazyVal<InterstitialFns>> interstitialFns { get; }
    Option<LazyVal<RewardedFns>> rewardedFns { get; }
    Option<LazyVal<LorvarelOfferwall>> offerwall { get; }
  }
}
