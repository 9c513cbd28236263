/*
 * Holds the Amazon ad settings and converts configuration text into an AmazonAdSize. The string
 * parser is chained with the size table, so a config value is first read as text and then matched
 * against the supported size names.
 */
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Configuration {
  public struct AmazonCfg {
    public readonly string appKey;
    public readonly AmazonAdSize bannerSize;
    public readonly bool preloadBanners;

    public AmazonCfg(string appKey, AmazonAdSize bannerSize, bool preloadBanners) {
      this.appKey = appKey;
      this.bannerSize = bannerSize;
      this.preloadBanners = preloadBanners;
    }

    /// <summary>
    /// Prints as AmazonCfg[appKey: ..., bannerSize: ..., preloadBanners: ...], using the runtime
    /// type name.
    /// </summary>
    public override string ToString() =>
      $"{GetType().Name}[" +
      $"{nameof(appKey)}: {appKey}, " +
      $"{nameof(bannerSize)}: {bannerSize}, " +
      $"{nameof(preloadBanners)}: {preloadBanners}" +
      "]";
  }

  public static class AmazonAdSize_ {
    public static Option<AmazonAdSize> parse(string size) {
      // Matching is exact and case-sensitive; any other text, including null, falls to the default
      // and gives None.
      switch (size) {
        case "320x50": return AmazonAdSize.SIZE_320x50.some();
        case "300x250": return AmazonAdSize.SIZE_300x250.some();
        case "600x90": return AmazonAdSize.SIZE_600x90.some();
        case "728x90": return AmazonAdSize.SIZE_728x90.some();
        case "1024x50": return AmazonAdSize.SIZE_1024x50.some();
        case "auto_scale_width": return AmazonAdSize.SIZE_AUTO.some();
        case "auto_no_scale": return AmazonAdSize.SIZE_AUTO_NO_SCALE.some();
        default: return Option<AmazonAdSize>.None;
      }
    }

    public static Config.Parser<AmazonAdSize> parser = Config.stringParser.flatMap(parse);
  }
}
