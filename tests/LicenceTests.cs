/*
 * Checks the reasons the licence checker gives when a check cannot succeed, with the test playing
 * Android's part of the licensing service connection. The Device activity keeps the connection
 * proxy from its first bind. connect() makes sure LVLService's static constructor has run and
 * steps a frame, then invokes the proxy's connected callback with a given service, or its
 * disconnected callback for null. check() starts LVLChecker.check with a two-second timeout and
 * steps frames until the future completes, then returns the optional reason. Dispose reconnects a
 * plain LicensingService so the next test starts connected.
 */
using System.Runtime.CompilerServices;
using AndroidStandIns;
using com.beltelor.LORVARELGame.Android;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Threading;
using UnityEngine;

namespace Tests {
  public class LicenceTests : IDisposable {
    // LVLService binds once per process; this activity keeps the connection so a test can play Android's part.
    class Device : Activity {
      public AndroidJavaProxy conn;
      public override bool bindService(Intent service, AndroidJavaProxy conn, int flags) {
        // Only the first connection is kept; later binds do not replace it.
        this.conn ??= conn;
        return base.bindService(service, conn, flags);
      }
    }
    class DeadService : LicensingService {
      public override void checkLicense(long nonce, string packageName, LicenseResultListener listener) =>
        throw new InvalidOperationException("service died");
    }
    /// <summary>
    /// The field is static so the captured connection survives across test instances, matching the
    /// single bind.
    /// </summary>
    static readonly Device device = new Device();

    public LicenceTests() {
      EngineHost.reset(); AndroidDevice.reset();
      Application.platform = RuntimePlatform.Android;
      UnityPlayer.currentActivity = device;
      _ = MainLoop.instance; // the lib's main thread is this test's thread
    }
    public void Dispose() => connect(new LicensingService());

    static Option<string> check() {
      var f = LVLChecker.check(Duration.fromSeconds(2), "AAAA"); // not a key: nothing can pass
      // Waits up to 300 frames for the check to complete.
      for (var i = 0; i < 300 && !f.isCompleted; i++) EngineHost.step();
      return f.value.get;
    }
    static void connect(LicensingService s) {
      // Runs the static constructor if it has not yet run, so the bind has happened and
      // device.conn is set before the callback is invoked.
      RuntimeHelpers.RunClassConstructor(typeof(LVLService).TypeHandle);
      EngineHost.step();
      if (s == null) device.conn.Invoke("onServiceDisconnected", new object[] { LicensingService.ACTION });
      else device.conn.Invoke("onServiceConnected", new object[] { LicensingService.ACTION, s });
    }

    /// <summary>
    /// The reply from a plain LicensingService fails validation with this exact message.
    /// </summary>
    [Fact] public void standInServiceIsRefused() => Assert.Equal("Cannot validate server response!", check().get);

    [Fact] public void failuresBeforeTheSignatureAreReasons() {
      // A disconnected service and a service that throws each report their own reason, before any
      // signature is checked.
      connect(null);
      Assert.Contains("Couldn't get a hold of LVL service", check().get);
      connect(new DeadService());
      Assert.Contains("service died", check().get);
    }
  }
}
