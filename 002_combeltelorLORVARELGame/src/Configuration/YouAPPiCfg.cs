/*
 * Holds the app token setting and prints it as YouAPPiCfg[appToken: ...].
 */
namespace com.beltelor.LORVARELGame.Configuration {
  public struct YouAPPiCfg {
    public readonly string appToken;

    public YouAPPiCfg(string appToken) { this.appToken = appToken; }

    public override string ToString() =>
      $"{GetType().Name}[" +
      $"{nameof(appToken)}: {appToken}" +
      "]";
  }
}
