using System.Linq;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Analytics {
  public interface LORVARELAnalytics {
    void report(AnalyticsEvent evt);
  }

  /// <summary>An analytics event; its public fields are its parameters.</summary>
  public abstract partial class AnalyticsEvent {
    public override string ToString() =>
      $"{GetType().Name}({string.Join(", ", GetType().GetFields().Select(f => $"{f.Name}={f.GetValue(this)}"))})";
  }

  /// <summary>
  /// Stand-in for the analytics servers (outside services, not called from this build): logs each
  /// event with its fields and the context the stack attaches.
  /// </summary>
  public partial class LORVARELAnalyticsLogSink : LORVARELAnalytics {
    readonly string name;
    readonly Fn<string> context;

    public LORVARELAnalyticsLogSink(string name, Fn<string> context) { this.name = name; this.context = context; }

    public void report(AnalyticsEvent evt) => Debug.Log($"[{name}] {evt} {context()}");
  }

  /// <summary>Development stack: logs every event to log and forwards it to crunchy when there is one.</summary>
  public partial class LORVARELAnalyticsStackDevel : LORVARELAnalytics {
    readonly Option<LORVARELAnalytics> crunchy;
    readonly ILog log;

    public LORVARELAnalyticsStackDevel(Option<LORVARELAnalytics> crunchy, ILog log) { this.crunchy = crunchy; this.log = log; }

    public void report(AnalyticsEvent evt) {
      log.info($"[analytics-devel] {evt}");
      foreach (var c in crunchy) c.report(evt);
    }
  }

  public partial class LORVARELAnalyticsSettings {
    public static readonly LORVARELAnalyticsSettings instance = new LORVARELAnalyticsSettings();
  }

  public partial class CurrentScreenInfo {
    public readonly string screenName;
    public readonly Option<string> details;

    public CurrentScreenInfo(string screenName, Option<string> details) { this.screenName = screenName; this.details = details; }

    public override string ToString() => $"{screenName}{details.fold("", d => $" ({d})")}";
  }

  public static partial class LORVARELGameAnalytics {
    /// <summary>This install's random segment in [0, int.MaxValue), kept for A/B splits.</summary>
    public static readonly PrefVal<int> segment = PrefVal.player.integer("lorvarel-analytics-segment", -1);

    static LORVARELGameAnalytics() {
      if (segment.value < 0) segment.value = new System.Random().Next(int.MaxValue);
    }

    /// <summary>No Google Play services on this build, so there is no advertising id.</summary>
    public static Option<string> androidAdvertisingIdClientInfo => F.none<string>();

    static Fn<string> context(
      Option<GeocodeResult> geo, Future<Option<string>> experimentName, Fn<CurrentScreenInfo> screen
    ) => () =>
      $"[screen={screen()}, country={geo.fold("-", g => g.countryCode)}, experiment={experimentName.value.flatten()}]";

    public static LORVARELAnalytics stack(
      Option<GeocodeResult> geo, Future<Option<string>> experimentName, LORVARELAnalyticsSettings settings,
      ILog log, Fn<CurrentScreenInfo> currentScreen
    ) => new LORVARELAnalyticsLogSink("analytics", context(geo, experimentName, currentScreen));

    public static LORVARELAnalytics crunchy(
      Option<GeocodeResult> geo, Future<Option<string>> experimentName, Fn<CurrentScreenInfo> currentScreen
    ) => new LORVARELAnalyticsLogSink("crunchy", context(geo, experimentName, currentScreen));
  }

  public static partial class GooglePlayTracking {
    public static string queryStringPart(string productShortName, string source) =>
      $"referrer=utm_source%3D{Uri.EscapeDataString(source)}%26utm_campaign%3D{Uri.EscapeDataString(productShortName)}";
  }
}
