using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Configuration {
  /// <summary>
  /// Values that differ between builds. They are read from environment variables here and only here;
  /// unset ones keep their defaults.
  /// </summary>
  public static partial class LORVARELSettings {
    public static Option<string> env(string name) {
      var value = Environment.GetEnvironmentVariable(name);
      return string.IsNullOrEmpty(value) ? F.none<string>() : value.some();
    }

    public partial class ConfigurationUrls {
      public readonly Url gameCommon, game, lorvarelGame;
      public readonly Option<Url> xpromo;

      public ConfigurationUrls(Url gameCommon, Url game, Url lorvarelGame, Option<Url> xpromo) {
        this.gameCommon = gameCommon; this.game = game; this.lorvarelGame = lorvarelGame; this.xpromo = xpromo;
      }
    }

    /// <summary>
    /// LORVAREL_CONFIG_BASE (a URL or a local directory) holds the configs under their default file
    /// names; LORVAREL_CONFIG_GAME_COMMON, _GAME, _LORVAREL and _XPROMO name single ones
    /// (LORVAREL_CONFIG_XPROMO=none turns xpromo off).
    /// </summary>
    public static ConfigurationUrls configurationUrls {
      get {
        var baseUrl = env("LORVAREL_CONFIG_BASE").getOrElse("https://configs.example/");
        if (!baseUrl.EndsWith("/")) baseUrl += "/";
        Fn<string, string, Url> url = (name, file) => new Url(env("LORVAREL_CONFIG_" + name).getOrElse(baseUrl + file));
        var xpromo = url("XPROMO", "xpromo.json");
        return new ConfigurationUrls(
          url("GAME_COMMON", "game-common.json"), url("GAME", "game.json"), url("LORVAREL", "lorvarel-game.json"),
          (string) xpromo == "none" ? F.none<Url>() : xpromo.some()
        );
      }
    }
  }
}
