/*
 * Ad configuration types and their JSON parsers. Each section parser is built with CfgJson.parser
 * and reads its fields with get, str and boolean, so a missing or mistyped field anywhere inside a
 * present section fails the whole LORVARELConfig parse. A section that is absent is read with opt
 * and left as None, an empty default or null. LORVARELConfig.parser composes them: banner,
 * interstitials and rewarded each hold a WaterfallCfg, and the per-network sections are stored
 * apart from the waterfalls that name their networks. The fallback ads config is not read from
 * JSON; the caller hands it in and it is copied into the interstitials section.
 */
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Configuration {
  /// <summary>Version of a config's format; the config server keeps one per version.</summary>
  public partial struct CfgVer {
    /// <summary>
    /// A plain wrapper, so a format version cannot be mixed up with other strings; ToString returns
    /// the raw text.
    /// </summary>
    public readonly string version;
    public CfgVer(string version) { this.version = version; }
    public override string ToString() => version;
  }

  /// <summary>Revision inside a config version that this build knows.</summary>
  public partial struct CfgSubVer {
    /// <summary>
    /// Compared against the JSON "subversion" value in LORVARELConfig.parser.
    /// </summary>
    public readonly int subversion;
    public CfgSubVer(int subversion) { this.subversion = subversion; }
    public override string ToString() => subversion.ToString();
  }

  /// <summary>A config that the game waits for at start.</summary>
  public interface IImmediateConfig { }

  public enum AmazonAdSize { SIZE_320x50, SIZE_300x250, SIZE_600x90, SIZE_728x90, SIZE_1024x50, SIZE_AUTO, SIZE_AUTO_NO_SCALE }

  public partial class FallbackAdsCfg {
    /// <summary>
    /// A function rather than a value, so the fallback interstitial, if any, is produced only when
    /// this is called, not when the config is parsed.
    /// </summary>
    public readonly Fn<Option<ShowInterstitialFn>> fallbackInterstitialFn;
    public FallbackAdsCfg(Fn<Option<ShowInterstitialFn>> fallbackInterstitialFn) { this.fallbackInterstitialFn = fallbackInterstitialFn; }
  }

  /// <summary>A network taking longer than fetchTimeout counts as failed; after all failed, retry after retryDelay.</summary>
  public partial class ControllerCfg {
    /// <summary>
    /// Both come from seconds in the config through Duration.fromSeconds; the parser puts no bounds
    /// on them, so zero or negative values pass through.
    /// </summary>
    public readonly Duration fetchTimeout, retryDelay;
    public ControllerCfg(Duration fetchTimeout, Duration retryDelay) { this.fetchTimeout = fetchTimeout; this.retryDelay = retryDelay; }
  }

  public partial class WaterfallCfg {
    /// <summary>
    /// Kept in the order of the JSON array, duplicates included; one unknown name fails the whole
    /// waterfall, since arrayParser throws on the first bad element.
    /// </summary>
    public readonly AdNetwork[] networks;
    /// <summary>
    /// Read from fetchTimeout and retryDelay on the waterfall object itself, not from a nested
    /// object: {"networks": [...], "fetchTimeout": 2.5, "retryDelay": 30} gives a 2.5 second
    /// timeout and a 30 second retry delay.
    /// </summary>
    public readonly ControllerCfg controllerConfig;
    public WaterfallCfg(AdNetwork[] networks, ControllerCfg controllerConfig) { this.networks = networks; this.controllerConfig = controllerConfig; }

    /// <summary>{"networks": ["Smaato", ...], "fetchTimeout": seconds, "retryDelay": seconds}</summary>
    public static readonly Config.Parser<WaterfallCfg> parser = CfgJson.parser(j => new WaterfallCfg(
      j.get("networks", CfgJson.arrayParser(CfgJson.enumParser<AdNetwork>())),
      new ControllerCfg(
        Duration.fromSeconds(j.get("fetchTimeout", CfgJson.floatParser)),
        Duration.fromSeconds(j.get("retryDelay", CfgJson.floatParser))
      )
    ));
  }

  public partial class BannerCfg {
    /// <summary>
    /// Parsed by enumParser: "Top" and "Bottom" match case-sensitively, and a numeric string such
    /// as "1" also maps to the member with that value.
    /// </summary>
    public enum Type { Top, Bottom }
    public readonly Type type;
    public readonly WaterfallCfg waterfallConfig;
    public BannerCfg(Type type, WaterfallCfg waterfallConfig) { this.type = type; this.waterfallConfig = waterfallConfig; }
  }

  public partial class InterstitialsCfg {
    public readonly WaterfallCfg waterfallConfig;
    public readonly Option<FallbackAdsCfg> fallbackCfg;
    /// <summary>
    /// Read as whole numbers with intParser, so a fractional value such as 1.5 fails the parse; the
    /// parser's summary gives them in seconds.
    /// </summary>
    public readonly int cooldownBetweenInterstitials, firstInterstitialDelay;

    /// <summary>
    /// fallbackCfg is passed in, not parsed; every parsed InterstitialsCfg gets the same value that
    /// was given to LORVARELConfig.parser.
    /// </summary>
    public InterstitialsCfg(
      WaterfallCfg waterfallConfig, Option<FallbackAdsCfg> fallbackCfg, int cooldownBetweenInterstitials, int firstInterstitialDelay
    ) {
      this.waterfallConfig = waterfallConfig; this.fallbackCfg = fallbackCfg;
      this.cooldownBetweenInterstitials = cooldownBetweenInterstitials; this.firstInterstitialDelay = firstInterstitialDelay;
    }
  }

  public partial class RewardedCfg {
    public readonly WaterfallCfg waterfallConfig;
    public RewardedCfg(WaterfallCfg waterfallConfig) { this.waterfallConfig = waterfallConfig; }
  }

  public partial class OfferwallsCfg {
    public readonly bool disableForNoAds;
    public readonly AdNetwork[] networks;
    public OfferwallsCfg(bool disableForNoAds, AdNetwork[] networks) { this.disableForNoAds = disableForNoAds; this.networks = networks; }
    /// <summary>One of the configured networks, picked at random on each read; None when there are none.</summary>
    public Option<AdNetwork> randomType => networks.random();
  }

  public partial class SmaatoCfg {
    /// <summary>
    /// These two are read with longParser while videoAdSpaceId uses intParser, so a video id above
    /// int.MaxValue fails the parse where a banner id of that size would not.
    /// </summary>
    public readonly long publisherId, bannerAdSpaceId;
    public readonly int videoAdSpaceId;
    public readonly bool bannerEnableCoppa, locationUpdate, preloadBanner;
    /// <summary>
    /// The only optional fields here: each is None when its key is absent.
    /// </summary>
    public readonly Option<string> bannerSearchQuery, bannerKeywordList;
    /// <summary>Seconds between banner reloads; 0 = no reload.</summary>
    public readonly float bannerReloadFrequency;

    public SmaatoCfg(
      long publisherId, long bannerAdSpaceId, int videoAdSpaceId, bool bannerEnableCoppa, bool locationUpdate,
      bool preloadBanner, Option<string> bannerSearchQuery, Option<string> bannerKeywordList, float bannerReloadFrequency
    ) {
      this.publisherId = publisherId; this.bannerAdSpaceId = bannerAdSpaceId; this.videoAdSpaceId = videoAdSpaceId;
      this.bannerEnableCoppa = bannerEnableCoppa; this.locationUpdate = locationUpdate; this.preloadBanner = preloadBanner;
      this.bannerSearchQuery = bannerSearchQuery; this.bannerKeywordList = bannerKeywordList;
      this.bannerReloadFrequency = bannerReloadFrequency;
    }

    /// <summary>
    /// Every field except the two search strings is required. A value of the wrong JSON kind, such
    /// as "true" in quotes for a boolean, makes GetBoolean throw and fails the section.
    /// </summary>
    public static readonly Config.Parser<SmaatoCfg> parser = CfgJson.parser(j => new SmaatoCfg(
      j.get("publisherId", CfgJson.longParser), j.get("bannerAdSpaceId", CfgJson.longParser),
      j.get("videoAdSpaceId", CfgJson.intParser), j.boolean("bannerEnableCoppa"), j.boolean("locationUpdate"),
      j.boolean("preloadBanner"), j.opt("bannerSearchQuery", Config.stringParser),
      j.opt("bannerKeywordList", Config.stringParser), j.get("bannerReloadFrequency", CfgJson.floatParser)
    ));
  }

  public partial class AdBuddizCfg {
    public readonly string publisherKey;
    public AdBuddizCfg(string publisherKey) { this.publisherKey = publisherKey; }
    /// <summary>
    /// publisherKey is read through Config.stringParser under its key, so a missing key fails the
    /// section rather than giving null.
    /// </summary>
    public static readonly Config.Parser<AdBuddizCfg> parser = CfgJson.parser(j => new AdBuddizCfg(j.str("publisherKey")));
  }

  public partial class AdColonyCfg {
    public readonly string appId, interstitialZoneId, rewardedZoneId;
    public AdColonyCfg(string appId, string interstitialZoneId, string rewardedZoneId) {
      this.appId = appId; this.interstitialZoneId = interstitialZoneId; this.rewardedZoneId = rewardedZoneId;
    }

    /// <summary>
    /// All three strings are required, and the same holds for SupersonicCfg and UnityAdsCfg below.
    /// </summary>
    public static readonly Config.Parser<AdColonyCfg> parser =
      CfgJson.parser(j => new AdColonyCfg(j.str("appId"), j.str("interstitialZoneId"), j.str("rewardedZoneId")));
  }

  public partial class SupersonicCfg {
    public readonly string appKey, incentivizedName, videoName;
    public SupersonicCfg(string appKey, string incentivizedName, string videoName) {
      this.appKey = appKey; this.incentivizedName = incentivizedName; this.videoName = videoName;
    }

    public static readonly Config.Parser<SupersonicCfg> parser =
      CfgJson.parser(j => new SupersonicCfg(j.str("appKey"), j.str("incentivizedName"), j.str("videoName")));
  }

  public partial class UnityAdsCfg {
    public readonly string gameId, zoneId, incZoneId;
    public UnityAdsCfg(string gameId, string zoneId, string incZoneId) { this.gameId = gameId; this.zoneId = zoneId; this.incZoneId = incZoneId; }
    public static readonly Config.Parser<UnityAdsCfg> parser =
      CfgJson.parser(j => new UnityAdsCfg(j.str("gameId"), j.str("zoneId"), j.str("incZoneId")));
  }

  public partial class AerservCfg {
    public readonly string bannerPlacementId, interstitialPlacementId, rewardedPlacementId;
    public readonly bool preloadBanners;
    public AerservCfg(string bannerPlacementId, string interstitialPlacementId, string rewardedPlacementId, bool preloadBanners) {
      this.bannerPlacementId = bannerPlacementId; this.interstitialPlacementId = interstitialPlacementId;
      this.rewardedPlacementId = rewardedPlacementId; this.preloadBanners = preloadBanners;
    }

    /// <summary>
    /// All four fields are required; preloadBanners is the only boolean.
    /// </summary>
    public static readonly Config.Parser<AerservCfg> parser = CfgJson.parser(j => new AerservCfg(
      j.str("bannerPlacementId"), j.str("interstitialPlacementId"), j.str("rewardedPlacementId"), j.boolean("preloadBanners")
    ));
  }

  /// <summary>Built by the game for MobFox ads; no waterfall network uses it.</summary>
  public partial class MobFoxCfg {
    public partial struct Size {
      public readonly int width, height;
      public Size(int width, int height) { this.width = width; this.height = height; }
    }

    public readonly string propertyId;
    public readonly Size bannerSize;
    public MobFoxCfg(string propertyId, Size bannerSize) { this.propertyId = propertyId; this.bannerSize = bannerSize; }
  }

  /// <summary>
  /// The ads config. A section that is missing turns its ad type off; a network's settings are null
  /// when missing (the network then fails to initialize if a waterfall names it).
  /// </summary>
  public partial class LORVARELConfig {
    /// <summary>The subversion of this config format that this build knows.</summary>
    public static readonly CfgSubVer subversion = new CfgSubVer(1);

    /// <summary>
    /// Mutable so that parser can fill them in one object initializer; a caller may also assign
    /// them after parsing.
    /// </summary>
    public Option<BannerCfg> banner;
    public Option<InterstitialsCfg> interstitials;
    public Option<RewardedCfg> rewarded;
    /// <summary>
    /// Starts as an empty list that is not disabled, the same value parser uses when the
    /// "offerwalls" section is absent, so a parsed config always has a non-null offerwalls.
    /// </summary>
    public OfferwallsCfg offerwalls = new OfferwallsCfg(false, new AdNetwork[0]);
    /// <summary>The config was made for this build's subversion, so it should name only known networks.</summary>
    public bool subVersionIsLatest = true;
    /// <summary>
    /// Null, not None, when the section is absent, through getOrNull; code reading these six fields
    /// must check for null.
    /// </summary>
    public SmaatoCfg smaato;
    public AdBuddizCfg adBuddiz;
    public AdColonyCfg adColony;
    public SupersonicCfg supersonic;
    public UnityAdsCfg unityAds;
    /// <summary>
    /// After these fields, parser sets subVersionIsLatest to true when "subversion" is absent or
    /// equals subversion (1), so {"subversion": 2} gives false. A present section that fails to
    /// parse fails the whole config rather than falling back to None.
    /// </summary>
    public AerservCfg aerserv;

    /// <summary>
    /// Sections "banner" {"type": "Top"|"Bottom", "waterfall"}, "interstitials" {"waterfall",
    /// "cooldownBetweenInterstitials", "firstInterstitialDelay"} (seconds), "rewarded" {"waterfall"},
    /// "offerwalls" {"disableForNoAds", "networks"}, one per network named like its field, and "subversion".
    /// </summary>
    public static Config.Parser<LORVARELConfig> parser(Option<FallbackAdsCfg> fallbackCfg) => CfgJson.parser(j => new LORVARELConfig {
      subVersionIsLatest = j.opt("subversion", CfgJson.intParser).fold(true, v => v == subversion.subversion),
      banner = j.opt("banner", CfgJson.parser(b => new BannerCfg(
        b.get("type", CfgJson.enumParser<BannerCfg.Type>()), b.get("waterfall", WaterfallCfg.parser)
      ))),
      interstitials = j.opt("interstitials", CfgJson.parser(i => new InterstitialsCfg(
        i.get("waterfall", WaterfallCfg.parser), fallbackCfg,
        i.get("cooldownBetweenInterstitials", CfgJson.intParser), i.get("firstInterstitialDelay", CfgJson.intParser)
      ))),
      rewarded = j.opt("rewarded", CfgJson.parser(r => new RewardedCfg(r.get("waterfall", WaterfallCfg.parser)))),
      offerwalls = j.opt("offerwalls", CfgJson.parser(o => new OfferwallsCfg(
        o.boolean("disableForNoAds"), o.get("networks", CfgJson.arrayParser(CfgJson.enumParser<AdNetwork>()))
      ))).getOrElse(new OfferwallsCfg(false, new AdNetwork[0])),
      smaato = j.opt("smaato", SmaatoCfg.parser).getOrNull(),
      adBuddiz = j.opt("adBuddiz", AdBuddizCfg.parser).getOrNull(),
      adColony = j.opt("adColony", AdColonyCfg.parser).getOrNull(),
      supersonic = j.opt("supersonic", SupersonicCfg.parser).getOrNull(),
      unityAds = j.opt("unityAds", UnityAdsCfg.parser).getOrNull(),
      aerserv = j.opt("aerserv", AerservCfg.parser).getOrNull()
    });
  }
}
