using Code.Utils;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;

namespace Assets.Code.Init {
  public partial class Loader {
    public void Start() {
      if (packetZoomUsed.exists(true)) initPacketZoom();
      // The geocoding result, or the timeout (Left) when it takes longer, leads on to the gates.
      LocalGeocoding.geocode()
        .timeout(Duration.fromSeconds(waitForLocalGeocodingTimeout))
        .onComplete(onGeocoded);
    }
  }
}
