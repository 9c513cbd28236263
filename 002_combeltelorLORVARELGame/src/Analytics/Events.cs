/*
 * Analytics event types, each a plain carrier of readonly public fields set once by its
 * constructor. AnalyticsEvent.ToString reads every public field by reflection, so these fields are
 * exactly what a sink such as LORVARELAnalyticsLogSink or LORVARELAnalyticsStackDevel prints. A
 * field made private or turned into a property would drop out of the logged line. Nested types
 * such as the Kind enums and FilledWith are not fields, so they add nothing to the output by
 * themselves.
 */
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public partial class AE_LORVARELAds_IncentivizedView : AnalyticsEvent {
    public readonly AdNetwork network;
    public readonly bool fullView;
    public readonly string analyticsScreenName;
    public AE_LORVARELAds_IncentivizedView(AdNetwork network, bool fullView, string analyticsScreenName) {
      this.network = network; this.fullView = fullView; this.analyticsScreenName = analyticsScreenName;
    }
  }

  public partial class AE_LORVARELAds_TryShowAd : AnalyticsEvent {
    public partial class FilledWith {
      public readonly AdNetwork network;
      public readonly Option<string> error;
      public FilledWith(AdNetwork network, Option<string> error) { this.network = network; this.error = error; }
      /// <summary>
      /// Prints the network alone when error is None, and appends " error=" with the text
      /// otherwise, so a network X with error "timeout" prints as "X error=timeout".
      /// </summary>
      public override string ToString() => $"{network}{error.fold("", e => $" error={e}")}";
    }

    public readonly AdFormat format;
    public readonly string analyticsScreenName;
    public readonly Option<FilledWith> filledWith;
    public AE_LORVARELAds_TryShowAd(AdFormat format, string analyticsScreenName, Option<FilledWith> filledWith) {
      this.format = format; this.analyticsScreenName = analyticsScreenName; this.filledWith = filledWith;
    }
  }

  public partial class AE_LORVARELAds_InterstitialDisplayed : AnalyticsEvent {
    public readonly AdNetwork network;
    public readonly string analyticsScreenName;
    public readonly AdEvent evt;
    public AE_LORVARELAds_InterstitialDisplayed(AdNetwork network, string analyticsScreenName, AdEvent evt) {
      this.network = network; this.analyticsScreenName = analyticsScreenName; this.evt = evt;
    }
  }

  public partial class AE_LORVARELAds_FallbackInterstitial : AnalyticsEvent {
    /// <summary>
    /// Shown and Clicked share one event class and are told apart only by kind; androidSKU is
    /// logged with either.
    /// </summary>
    public enum Kind { Shown, Clicked }
    public readonly Kind kind;
    public readonly string androidSKU;
    public AE_LORVARELAds_FallbackInterstitial(Kind kind, string androidSKU) { this.kind = kind; this.androidSKU = androidSKU; }
  }

  public partial class AE_LORVARELAds_IncentivizedButtonRender : AnalyticsEvent {
    public readonly bool hasIncentivized;
    public readonly string analyticsScreenName;
    public AE_LORVARELAds_IncentivizedButtonRender(bool hasIncentivized, string analyticsScreenName) {
      this.hasIncentivized = hasIncentivized; this.analyticsScreenName = analyticsScreenName;
    }
  }

  /// <summary>One answer (or timeout) of a network to a waterfall fetch.</summary>
  public partial class AE_LORVARELAds_Fetch : AnalyticsEvent {
    public readonly AdType type;
    public readonly AdNetwork network;
    /// <summary>
    /// result is free text rather than an enum, so whatever string the caller passes is logged as
    /// given; duration belongs to this one answer.
    /// </summary>
    public readonly string result;
    public readonly Duration duration;
    public AE_LORVARELAds_Fetch(AdType type, AdNetwork network, string result, Duration duration) {
      this.type = type; this.network = network; this.result = result; this.duration = duration;
    }
  }

  public partial class AE_Loader_StageTiming : AnalyticsEvent {
    public readonly string name;
    /// <summary>
    /// Both durations are declared in one statement but are separate public fields, so each appears
    /// in the logged line under its own name.
    /// </summary>
    public readonly Duration stageDuration, totalDuration;
    public AE_Loader_StageTiming(string name, Duration stageDuration, Duration totalDuration) {
      this.name = name; this.stageDuration = stageDuration; this.totalDuration = totalDuration;
    }
  }

  public partial class AE_Generic : AnalyticsEvent {
    /// <summary>
    /// The three kinds share one class; the logged line shows kind and nothing else.
    /// </summary>
    public enum Kind { ConsentShown, ConsentAccepted, AgeSelected }
    public readonly Kind kind;
    public AE_Generic(Kind kind) { this.kind = kind; }
  }

  public partial class AE_Retention : AnalyticsEvent {
    public readonly DateTime firstBootUp;
    /// <summary>
    /// lastBootup may be None while firstBootUp is always set.
    /// </summary>
    public readonly Option<DateTime> lastBootup;
    public AE_Retention(DateTime firstBootUp, Option<DateTime> lastBootup) { this.firstBootUp = firstBootUp; this.lastBootup = lastBootup; }
  }

  public partial class AE_Bootup : AnalyticsEvent {
    /// <summary>
    /// Each parameter is an Option, so the event can be built with any mix of known and unknown
    /// values.
    /// </summary>
    public readonly Option<LastSessionData> lastSession;
    public readonly Option<Age> playerAge;
    public readonly Option<Gender> gender;
    public AE_Bootup(Option<LastSessionData> lastSession, Option<Age> playerAge, Option<Gender> gender) {
      this.lastSession = lastSession; this.playerAge = playerAge; this.gender = gender;
    }
  }

  public partial class AE_ScreenView : AnalyticsEvent {
    public readonly string screenName;
    public AE_ScreenView(string screenName) { this.screenName = screenName; }
  }
}
