using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Android;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELGame {
  public static partial class LORVARELGame {
    /// <summary>Ad networks log their SDK events (handlers are added when a network initializes).</summary>
    public static readonly PrefVal<bool> adNetworkLogging = PrefVal.player.boolean("lorvarel-ad-network-logging", false);
    /// <summary>Ad networks that support it ask for test ads.</summary>
    public static readonly PrefVal<bool> adNetworkTestMode = PrefVal.player.boolean("lorvarel-ad-network-test-mode", false);

    /// <summary>Starts the framework; the game goes on when the future completes.</summary>
    public static Future<Unit> gameStart(
      LORVARELAnalytics analytics, Option<AndroidPermissionAskerExplanations> androidPermissionAskerExplanations
    ) {
      if (Log.d.isInfo()) Log.d.info(
        $"Game start: {GeneratedBuildInfo.bundleIdentifier} on {Application.platform}, " +
        $"permission explanations {(androidPermissionAskerExplanations.isSome ? "loaded" : "missing")}"
      );
      return Future.successful(F.unit);
    }
  }

  /// <summary>Build-time facts (generated in a Unity build); per-build values come from LORVARELSettings.</summary>
  public static partial class GeneratedBuildInfo {
    public static string bundleIdentifier => LORVARELSettings.env("LORVAREL_BUNDLE_ID").getOrElse("com.beltelor.lorvarelgame");
    public static string productShortName => LORVARELSettings.env("LORVAREL_PRODUCT_SHORT_NAME").getOrElse("lorvarel");
    public static Option<string> customCrunchyUrl => LORVARELSettings.env("LORVAREL_CRUNCHY_URL");
    public static bool buildTargetAndroid => Application.platform == RuntimePlatform.Android;
    public static Option<string> gameVariantName => LORVARELSettings.env("LORVAREL_GAME_VARIANT");
  }

  /// <summary>Parts of the framework included in the build.</summary>
  public static partial class Parts {
    public static bool tlpgame_ads => LORVARELSettings.env("LORVAREL_PART_ADS").fold(true, v => v != "false");
  }

  /// <summary>Keys of outside services: PacketZoom and SweetPricing have none in this build.</summary>
  public static partial class AppPartCodeGenerated {
    public partial class PacketZoomParams {
      public readonly string appId, apiKey;
      public PacketZoomParams(string appId, string apiKey) { this.appId = appId; this.apiKey = apiKey; }
    }

    public partial class SweetPricingParams {
      public readonly string appKey, storeId;
      public SweetPricingParams(string appKey, string storeId) { this.appKey = appKey; this.storeId = storeId; }
    }

    public static Option<PacketZoomParams> PacketZoom => F.none<PacketZoomParams>();
    public static Option<SweetPricingParams> SweetPricing => F.none<SweetPricingParams>();
  }
}
