/*
 * Holds the immutable objects for the common and game-specific remote configs. Their JSON parsers
 * fall back, field by field, to the values in DefaultGameConfigs. GameConfigCommon reads the
 * optional nested analytics, init and miniGames sections. FKRsGameConfig reads a chance and an
 * array of finish counts. The motorbike parser ignores its input, and the pony game uses one fixed
 * instance. The JsonDefaults helpers treat an absent or null key as missing and throw
 * FormatException when the element they read from is not a JSON object.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json;
using Assets.Code.MiniGames;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code.Configuration {
  /// <summary>The parsed "game" config as handed to screens.</summary>
  public interface IGameSpecificConfig : IImmediateConfig { }

  /// <summary>The "game-common" immediate config.</summary>
  public partial class GameConfigCommon {
    public static readonly CfgSubVer subversion = new CfgSubVer(1);

    public partial class Analytics {
      public readonly Option<string> experimentName;
      public Analytics(Option<string> experimentName) { this.experimentName = experimentName; }
    }

    public partial class InitCfg {
      /// <summary>0: LORVARELConfig is initialised while loading; N: at the N-th level load.</summary>
      public readonly int initLORVARELConfigAtNthLevelLoad;
      public InitCfg(int initLORVARELConfigAtNthLevelLoad) { this.initLORVARELConfigAtNthLevelLoad = initLORVARELConfigAtNthLevelLoad; }
    }

    public readonly int targetFPS;
    public readonly Analytics analytics;
    public readonly InitCfg init;
    public readonly MiniGamesCfg miniGames;

    public GameConfigCommon(int targetFPS, Analytics analytics, InitCfg init, MiniGamesCfg miniGames) {
      this.targetFPS = targetFPS; this.analytics = analytics; this.init = init; this.miniGames = miniGames;
    }

    /// <summary>
    /// A missing analytics section or experimentName leaves experimentName empty; there is no
    /// default to take. A missing init or miniGames section takes that whole default section, and
    /// inside a present section each missing key takes its own default.
    /// </summary>
    public static readonly Config.Parser<GameConfigCommon> parser = CfgJson.parser(o => {
      var d = DefaultGameConfigs.common;
      return new GameConfigCommon(
        o.@int("targetFPS", d.targetFPS),
        new Analytics(o.get("analytics").flatMap(a => a.get("experimentName")).map(e => e.GetString())),
        new InitCfg(o.get("init").fold(d.init.initLORVARELConfigAtNthLevelLoad,
          i => i.@int("initLORVARELConfigAtNthLevelLoad", d.init.initLORVARELConfigAtNthLevelLoad))),
        o.get("miniGames").fold(d.miniGames, m => new MiniGamesCfg(
          m.@bool("monetizationEnabled", d.miniGames.monetizationEnabled),
          m.@bool("rewardedVideoMonetizationEnabled", d.miniGames.rewardedVideoMonetizationEnabled)))
      );
    });

    public override string ToString() =>
      $"{nameof(GameConfigCommon)}(targetFPS={targetFPS}, experimentName={analytics.experimentName}, " +
      $"initLORVARELConfigAtNthLevelLoad={init.initLORVARELConfigAtNthLevelLoad})";
  }

  /// <summary>The "game" config of the car-winning games.</summary>
  public partial class FKRsGameConfig : IGameSpecificConfig {
    public static readonly CfgSubVer subversion = new CfgSubVer(1);

    /// <summary>The chance (0..1) to win a car when a level is finished.</summary>
    public readonly float baseCarWinningChance;
    /// <summary>Finish counts after which a car win is guaranteed.</summary>
    public readonly ImmutableArray<uint> guaranteedCarWinningAfter;

    public FKRsGameConfig(float baseCarWinningChance, ImmutableArray<uint> guaranteedCarWinningAfter) {
      this.baseCarWinningChance = baseCarWinningChance;
      this.guaranteedCarWinningAfter = guaranteedCarWinningAfter;
    }

    public static readonly Config.Parser<FKRsGameConfig> parser = CfgJson.parser(o => {
      // Both options are none, so the defaults here are always 0.1 and [3, 10].
      var d = DefaultGameConfigs.fkrs(F.none<float>(), F.none<ImmutableArray<uint>>());
      return new FKRsGameConfig(
        o.get("baseCarWinningChance").fold(d.baseCarWinningChance, v => v.GetSingle()),
        o.get("guaranteedCarWinningAfter").fold(
          d.guaranteedCarWinningAfter, v => v.EnumerateArray().Select(e => e.GetUInt32()).ToImmutableArray()
        )
      );
    });

    public override string ToString() =>
      $"{nameof(FKRsGameConfig)}(baseCarWinningChance={baseCarWinningChance}, " +
      $"guaranteedCarWinningAfter=[{string.Join(",", guaranteedCarWinningAfter)}])";
  }

  /// <summary>The "game" config of the motorbike game.</summary>
  public partial class AdvancedMotoGameConfig : IGameSpecificConfig {
    public static readonly CfgSubVer subversion = new CfgSubVer(1);
    /// <summary>
    /// The lambda ignores the parsed JSON, so every input yields an empty config.
    /// </summary>
    public static readonly Config.Parser<AdvancedMotoGameConfig> parser = CfgJson.parser(_ => new AdvancedMotoGameConfig());
  }

  /// <summary>Ponies has no remote "game" config; this constant one stands for it.</summary>
  public partial class PonyGameConfig : IGameSpecificConfig {
    public static readonly PonyGameConfig instance = new PonyGameConfig();
  }

  public static class DefaultGameConfigs {
    /// <summary>
    /// These are 60 FPS, no experiment name, LORVARELConfig started during loading (0), and both
    /// mini-game monetization switches on.
    /// </summary>
    public static readonly GameConfigCommon common = new GameConfigCommon(
      60, new GameConfigCommon.Analytics(F.none<string>()), new GameConfigCommon.InitCfg(0),
      new MiniGamesCfg(true, true)
    );

    public static readonly AdvancedMotoGameConfig advanced = new AdvancedMotoGameConfig();

    /// <summary>The game data may override the base chance and the guaranteed finish counts.</summary>
    public static FKRsGameConfig fkrs(
      Option<float> baseCarWinningChance, Option<ImmutableArray<uint>> guaranteedCarWinningAfter
    ) => new FKRsGameConfig(
      baseCarWinningChance.getOrElse(0.1f), guaranteedCarWinningAfter.getOrElse(ImmutableArray.Create(3u, 10u))
    );
  }

  /// <summary>Game config fields: a missing (or null) key gives its default; a config that is no object fails.</summary>
  static class JsonDefaults {
    public static Option<JsonElement> get(this JsonElement o, string key) =>
      o.ValueKind != JsonValueKind.Object ? throw new FormatException($"Expected an object, got {o.ValueKind}")
        : o.TryGetProperty(key, out var v) && v.ValueKind != JsonValueKind.Null ? F.some(v) : F.none<JsonElement>();

    /// <summary>
    /// A present value that is not an integer, such as 30.5 or "30", makes GetInt32 throw instead
    /// of falling back. The same holds for GetBoolean with a non-boolean value.
    /// </summary>
    public static int @int(this JsonElement o, string key, int orElse) => o.get(key).fold(orElse, v => v.GetInt32());
    public static bool @bool(this JsonElement o, string key, bool orElse) => o.get(key).fold(orElse, v => v.GetBoolean());
  }
}
