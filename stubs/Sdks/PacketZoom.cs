// Stands in for the PacketZoom Android SDK binding (PZAndroid); no keys in this build, so it does nothing.
namespace com.beltelor.LORVARELGame.utilities.packetzoom {
  public static partial class PZAndroid {
    public static void EnableDebugLogs() { }
    public static void Init(string appId, string apiKey) { }
  }
}
