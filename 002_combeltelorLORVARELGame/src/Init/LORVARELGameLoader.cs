/*
 * Fetches game configs in the background, waits a bounded time for the immediate ones, then parses
 * them, with a default for any that is missing or bad. startFetchConfigs creates a ConfigFetch for
 * each address given and returns a StartFetchConfigsStage. The caller runs
 * waitForImmediateCfgEnumerator as a coroutine and then calls parseConfigs. That returns a
 * ParseConfigsStage with the parsed immediate configs and a subsystem that parses the lorvarel
 * config only when tryInit is called. Each successful fetch is written to a device cache, so a
 * later launch can use that text if its own fetch is slow or fails.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.Init.Tasks;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using UnityEngine.Networking;

namespace com.beltelor.LORVARELGame.Init {
  public partial class ImmediateConfigData {
    public readonly string name;
    public readonly Url url;
    public readonly CfgVer version;
    public readonly CfgSubVer subversion;

    /// <summary>
    /// The version and subversion only go into the cache key, so a new version or subversion never
    /// reads text cached for an older one.
    /// </summary>
    public ImmediateConfigData(string name, Url url, CfgVer version, CfgSubVer subversion) {
      this.name = name; this.url = url; this.version = version; this.subversion = subversion;
    }
  }

  public partial class ImmediateConfigsData<A> {
    /// <summary>
    /// Either one can be None; a None one gets no fetch, and parse then returns its default without
    /// logging.
    /// </summary>
    public readonly Option<A> gameCommon, game;
    public ImmediateConfigsData(Option<A> gameCommon, Option<A> game) { this.gameCommon = gameCommon; this.game = game; }
  }

  public partial class ImmediateConfigs<C, G> {
    public readonly C gameCommon;
    public readonly G game;
    public ImmediateConfigs(C gameCommon, G game) { this.gameCommon = gameCommon; this.game = game; }
  }

  /// <summary>
  /// A config fetched in the background from its address (a local path or file: URL is read from disk).
  /// Each fetched text is cached on the device under the config's name and version.
  /// </summary>
  public partial class ConfigFetch {
    public readonly string name;
    /// <summary>
    /// This is a per-device preference whose default is None, meaning nothing was ever fetched
    /// under this key.
    /// </summary>
    readonly PrefVal<Option<string>> cache;
    readonly Future<Either<string, string>> fetched;

    public ConfigFetch(string name, Url url, string cacheKey, ILog log) {
      this.name = name;
      cache = PrefVal.player.custom($"lorvarel-config|{cacheKey}", F.none<string>(), SerializedRW.opt(SerializedRW.str));
      fetched = fetch(url);
      // Only a successful fetch overwrites the cache; a failure is logged, and the text cached
      // earlier stays usable.
      fetched.onComplete(e => e.voidFold(
        err => log.error($"Can't fetch config {name} from {url.s()}: {err}"),
        text => cache.value = text.some()
      ));
    }

    public bool cached => cache.value.isSome;
    /// <summary>
    /// This is true once the fetch has completed, whether it succeeded or failed, so done does not
    /// mean a text exists.
    /// </summary>
    public bool done => fetched.value.isSome;

    /// <summary>The fetched text once it arrived, else the cached one.</summary>
    public Option<string> text {
      get {
        // A failed fetch gives None here and falls back to the cache; a successful one wins even
        // when a cached text exists.
        var f = fetched.value.flatMap(e => e.rightValue);
        return f.isSome ? f : cache.value;
      }
    }

    public void onDone(Action a) => fetched.onComplete(_ => a());

    static Future<Either<string, string>> fetch(Url url) {
      var address = (string) url;
      try {
        if (address.StartsWith("file:")) address = new Uri(address).LocalPath;
        // An address without a scheme is read from disk synchronously, so the returned future is
        // already complete.
        if (!address.Contains("://")) return Future.successful(F.right<string, string>(File.ReadAllText(address)));
        // A failed request stays a Left, because only the Right side is mapped to the response
        // body.
        return UnityWebRequest.Get(address).toFuture().map(e => e.mapRight(r => r.downloadHandler.text));
      }
      catch (Exception e) {
        // A bad URI, a missing file or an exception while starting the request becomes a Left
        // message, so the constructor logs it like a failed download.
        return Future.successful(F.left<string, string>(e.Message));
      }
    }
  }

  public static partial class LORVARELGameLoader {
    public static readonly Duration
      DEFAULT_WAIT_FOR_BACKGROUND_FETCH_FOR_CACHING = Duration.fromSeconds(3),
      DEFAULT_WAIT_FOR_CONFIGS_NOT_CACHED = Duration.fromSeconds(10),
      DEFAULT_WAIT_FOR_CONFIGS_CACHED = Duration.fromSeconds(2);

    /// <summary>Starts fetching the immediate configs, the ads config and the xpromo config.</summary>
    public static StartFetchConfigsStage startFetchConfigs(
      Duration waitForBackgroundFetchForCaching, Option<GeocodeResult> deviceGeocoding, Option<Age> age,
      ImmediateConfigsData<ImmediateConfigData> immediateConfigsData, Option<Url> lorvarelCfg, Option<Url> xpromoCfg,
      LORVARELAnalytics analytics, ILog log
    ) {
      // For example, a config named common is cached under "lorvarel-config|common|" followed by
      // its version and subversion.
      Fn<ImmediateConfigData, ConfigFetch> immediate = d =>
        new ConfigFetch(d.name, d.url, $"{d.name}|{d.version}|{d.subversion}", log);
      // Only cached here, for the parts of the game that show other games.
      foreach (var url in xpromoCfg) new ConfigFetch("xpromo", url, "xpromo", log);
      return new StartFetchConfigsStage(
        waitForBackgroundFetchForCaching, deviceGeocoding,
        immediateConfigsData.gameCommon.map(immediate), immediateConfigsData.game.map(immediate),
        lorvarelCfg.map(url => new ConfigFetch("lorvarel-game", url, $"lorvarel-game|{LORVARELConfig.subversion}", log))
      );
    }
  }

  public partial class StartFetchConfigsStage {
    readonly Duration waitForBackgroundFetchForCaching;
    readonly Option<GeocodeResult> deviceGeocoding;
    readonly Option<ConfigFetch> gameCommon, game, lorvarel;
    /// <summary>
    /// This list holds gameCommon before game. If it is empty, All is true and Any is false, so
    /// both wait loops end at once.
    /// </summary>
    readonly List<ConfigFetch> immediate = new List<ConfigFetch>();

    public StartFetchConfigsStage(
      Duration waitForBackgroundFetchForCaching, Option<GeocodeResult> deviceGeocoding, Option<ConfigFetch> gameCommon,
      Option<ConfigFetch> game, Option<ConfigFetch> lorvarel
    ) {
      this.waitForBackgroundFetchForCaching = waitForBackgroundFetchForCaching;
      this.deviceGeocoding = deviceGeocoding;
      this.gameCommon = gameCommon; this.game = game; this.lorvarel = lorvarel;
      foreach (var c in gameCommon) immediate.Add(c);
      foreach (var c in game) immediate.Add(c);
    }

    /// <summary>
    /// Waits for the immediate configs, at most configFetchMaxTime(all cached) from startTime; an uncached
    /// one gets up to waitForBackgroundFetchForCaching more.
    /// </summary>
    public IEnumerator waitForImmediateCfgEnumerator(
      Duration startTime, Fn<bool, Duration> configFetchMaxTime, LORVARELAnalytics analytics, ILog log
    ) {
      // Time is counted from startTime, not from this call, so time spent before the call uses up
      // part of the budget.
      Fn<float> elapsed = () => Time.realtimeSinceStartup - startTime.seconds;
      // The budget is picked once, on entry, from whether every immediate config was already
      // cached. For example, with 10s for the uncached case and startTime 1s, the first loop runs
      // until about 11s of real time.
      var maxTime = configFetchMaxTime(immediate.All(c => c.cached)).seconds;
      while (!immediate.All(c => c.done) && elapsed() < maxTime) yield return null;
      // The extra wait starts from where the first loop stopped. It only matters for a fetch with
      // no text at all, so if every fetch is done or cached, the second loop exits at once.
      // Continuing the example, a pending uncached fetch at elapsed 10s gets until 13s.
      var until = elapsed() + waitForBackgroundFetchForCaching.seconds;
      while (immediate.Any(c => !c.done && !c.cached) && elapsed() < until) yield return null;
      if (log.isInfo()) log.info(
        $"Immediate configs after {elapsed()}s: " +
        string.Join(", ", immediate.Select(c => $"{c.name} fetched={c.done} cached={c.cached}"))
      );
    }

    /// <summary>Parses the immediate configs; a missing or bad one gives its default.</summary>
    public ParseConfigsStage<C, G> parseConfigs<C, G>(
      Config.Parser<C> commonParser, C commonDefault, Config.Parser<G> gameParser, G gameDefault,
      string bundleIdentifier, LORVARELAnalytics analytics, ILog log, Option<FallbackAdsCfg> fallbackAdsCfg,
      ITiming timing
    ) {
      if (log.isDebug()) log.debug($"Parsing configs for {bundleIdentifier}");
      // The timing scope covers only the immediate configs; the lorvarel config is parsed later,
      // inside the subsystem.
      timing.openScope("parse immediate configs");
      var configs = new ImmediateConfigs<C, G>(
        parse(gameCommon, commonParser, commonDefault, log), parse(game, gameParser, gameDefault, log)
      );
      timing.closeScope();
      // This runs only on the first tryInit. If the lorvarel fetch has neither finished nor been
      // cached, parsing waits for it to complete. Otherwise it parses now, from the fetched or
      // cached text, or uses the default.
      var lorvarelCfgSubsystem = new DelayedInitSubsystem<LORVARELConfig>(p => {
        Action complete = () => p.complete(parse(lorvarel, LORVARELConfig.parser(fallbackAdsCfg), new LORVARELConfig(), log));
        foreach (var f in lorvarel) {
          // The return leaves the lambda, so complete then runs only through onDone and not a
          // second time below.
          if (!f.done && !f.cached) { f.onDone(complete); return; }
        }
        complete();
      });
      return new ParseConfigsStage<C, G>(configs, deviceGeocoding, lorvarelCfgSubsystem);
    }

    /// <summary>
    /// There are three fallbacks to the default: no fetch at all (silent), a fetch with no text
    /// (logged), and a text that fails to parse (logged).
    /// </summary>
    static A parse<A>(Option<ConfigFetch> fetch, Config.Parser<A> parser, A @default, ILog log) {
      foreach (var f in fetch) {
        foreach (var text in f.text) {
          var parsed = CfgJson.parseJson(text, parser);
          foreach (var error in parsed.leftValue) log.error($"Config {f.name} is bad, using the default: {error}");
          foreach (var a in parsed.rightValue) return a;
          // This line is reached only when parsing failed, because a successful parse returned on
          // the line above.
          return @default;
        }
        log.error($"Config {f.name} is neither fetched nor cached, using the default.");
      }
      return @default;
    }
  }

  public partial class ParseConfigsStage<C, G> {
    public readonly ImmediateConfigs<C, G> immediateConfigs;
    public readonly Option<GeocodeResult> deviceGeocoding;
    public readonly IDelayedInitSubsystem<LORVARELConfig> lorvarelCfgSubsystem;

    public ParseConfigsStage(
      ImmediateConfigs<C, G> immediateConfigs, Option<GeocodeResult> deviceGeocoding,
      IDelayedInitSubsystem<LORVARELConfig> lorvarelCfgSubsystem
    ) {
      this.immediateConfigs = immediateConfigs; this.deviceGeocoding = deviceGeocoding;
      this.lorvarelCfgSubsystem = lorvarelCfgSubsystem;
    }
  }
}
