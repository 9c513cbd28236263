using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public static partial class LORVARELAds_ {
    /// <summary>NoOp without an ads part or ad config; the logger where no ad network runs; else the real ads.</summary>
    public static LORVARELAds create(
      LORVARELConfig config, LORVARELAnalytics analytics, AdTargetingData targeting, Option<ITiming> timing,
      bool somethingEverPurchased
    ) {
      if (!Parts.tlpgame_ads || config == null || config.banner.isNone && config.interstitials.isNone && config.rewarded.isNone)
        return new LorvarelAdsNoOpImpl();
      if (!Application.isMobilePlatform) return new LorvarelAdsLoggerImpl();
      return new LorvarelAdsImpl(config, analytics, targeting, timing, somethingEverPurchased);
    }
  }
}
