/*
 * Checks a device's country code against the promotion's serialized country list and, on a match,
 * pairs the promotion with that country in an Init.
 */
using System;
using System.Linq;
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code.Ads.GreedyGame {
  /// <summary>A GreedyGame promotion, run only in the countries it supports.</summary>
  [Serializable]
  public partial class GreedyGamePromotion {
    public string[] countryCodes = new string[0];

    /// <summary>
    /// The match ignores case, so "us" matches "US". An empty list never matches and gives none.
    /// </summary>
    public Option<Init> initFor(string countryCode) =>
      countryCodes.Any(c => string.Equals(c, countryCode, StringComparison.OrdinalIgnoreCase))
        ? F.some(new Init(this, countryCode)) : F.none<Init>();

    public partial class Init {
      public readonly GreedyGamePromotion promotion;
      public readonly string countryCode;
      public Init(GreedyGamePromotion promotion, string countryCode) {
        this.promotion = promotion;
        this.countryCode = countryCode;
      }
    }
  }
}
