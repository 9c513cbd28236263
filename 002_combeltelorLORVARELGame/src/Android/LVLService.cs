/*
 * Checks the app's license with Google Play's licensing service (LVL) over JNI and delivers the
 * signed response as a future. The static constructor binds to the service once, and
 * ServiceConnection publishes the bound interface through a reactive value that check reads. check
 * calls the service directly when it is bound, or otherwise waits for it within the same timeout.
 * ResultListener receives the Java callback, and its timed future is turned into a Try holding
 * either the Response or a TimeoutException. Promises and reactive values are changed only from
 * the main thread.
 */
using System;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Threads;
using UnityEngine;
using TimeoutException = com.beltelor.LORVARELLib.Data.TimeoutException;

namespace com.beltelor.LORVARELGame.Android {
  // Taken from: http://developer.android.com/guide/market/licensing/adding-licensing.html
  public static class LVLService {
    /// <summary>
    /// Combines the service's reply (code, signed data, signature) with the nonce, package name and
    /// version this client used for the request.
    /// </summary>
    public struct Response {
      public readonly int responseCode;
      public readonly long nonce;
      public readonly string packageName;
      public readonly string versionCode;
      public readonly string signedData;
      public readonly string signature;

      public Response(
        int responseCode, long nonce, string packageName, string versionCode, string signedData, string signature
      ) {
        this.responseCode = responseCode;
        this.nonce = nonce;
        this.packageName = packageName;
        this.versionCode = versionCode;
        this.signedData = signedData;
        this.signature = signature;
      }

      public override string ToString() {
        return $"responseCode: {responseCode}, nonce: {nonce}, packageName: {packageName}, " +
               $"versionCode: {versionCode}, signedData: {signedData}, signature: {signature}";
      }
    }

    //////////
    // BIND //
    //////////
    private static readonly int BIND_AUTO_CREATE =
      Droid.javaClass("android.content.Context").GetStatic<int>("BIND_AUTO_CREATE");

    /// <summary>
    /// Java proxy implementing android.content.ServiceConnection; the service value stays empty
    /// until the system connects and returns to empty on disconnect.
    /// </summary>
    public class ServiceConnection : JavaProxy {
      private readonly IRxRef<Option<AndroidJavaObject>> _service = RxRef.a(F.none<AndroidJavaObject>());
      public IRxVal<Option<AndroidJavaObject>> service => _service;

      public ServiceConnection() : base("android.content.ServiceConnection") { }

      public void onServiceConnected(AndroidJavaObject name, AndroidJavaObject service) {
        // The lock serializes connect and disconnect callbacks, and waitTillExecuted makes each
        // callback return only after the main thread has set the value, so updates apply in
        // arrival order.
        lock(_service) {
          if (Log.d.isDebug()) Log.d.debug($"ServiceConnection connected: {name}");
          // Converts the raw binder into the licensing interface through the Stub's asInterface.
          var asInterface = Droid.csjo(
            Droid.javaClass("com.google.android.vending.licensing.ILicensingService$Stub"),
            "asInterface", service
          );
          OnMainThread.run(() => _service.value = F.some(asInterface), waitTillExecuted: true);
        }
      }

      public void onServiceDisconnected(AndroidJavaObject name) {
        lock (_service) {
          if (Log.d.isDebug()) Log.d.debug($"ServiceConnection disconnected: {name}");
          OnMainThread.run(() => _service.value = F.none<AndroidJavaObject>(), waitTillExecuted: true);
        }
      }

      /// <summary>
      /// Lets Java callers invoke hashCode on the proxy, forwarding to the C# object's hash.
      /// </summary>
      public int hashCode() => GetHashCode();
    }

    /// <summary>
    /// Receives the license callback; its response future resolves with the Response, or with the
    /// timeout Duration if no callback arrives in time.
    /// </summary>
    public class ResultListener : JavaProxy {
      private readonly Promise<Response> responsePromise;
      public Future<Either<Duration, Response>> response { get; }
      private readonly long nonce;

      public ResultListener(long nonce, Duration timeout) : base("com.google.android.vending.licensing.ILicenseResultListener") {
        this.nonce = nonce;
        var responseF = Future<Response>.async(out responsePromise);
        response = responseF.timeout(timeout);
      }

      [UsedImplicitly]
      public void verifyLicense(int responseCode, string signedData, string signature) {
        // tryComplete ignores any callback that arrives after the promise is already complete; the
        // nonce, package name and version come from this client, not from the service.
        OnMainThread.run(() =>
          responsePromise.tryComplete(new Response(
            responseCode, nonce, packageName, versionCode, signedData, signature
          )),
          waitTillExecuted: true
        );
      }
    }

    /// <summary>
    /// Uses the bound service if one is present; otherwise waits for it, counting that wait against
    /// the same timeout.
    /// </summary>
    public static Future<Try<Response>> check(Duration timeout) {
      return lvlService.value.fold(
        () => noServiceYet(timeout),
        s => check(s, timeout)
      );
    }

    private static Future<Try<Response>> check(AndroidJavaObject service, Duration timeout) {
      Log.d.debug("Checking with LVL service");
      long nonce = randomNonce();
      var listener = new ResultListener(nonce, timeout);
      var androidListener =
        Droid.javaObject("com.google.android.vending.licensing.ResultListener", listener);
      // A timeout becomes a failed Try carrying TimeoutException; an exception thrown by
      // checkLicense fails the future at once.
      return Future<Try<Response>>.async(p => {
        listener.response.onComplete(
          e => p.complete(e.toTry(t => (Exception)new TimeoutException(t, "Timed out")))
        );
        try {
          service.Call("checkLicense", nonce, packageName, androidListener);
        } catch (Exception e) {
          p.completeError(e);
        }
      });
    }

    /// <summary>
    /// The four random bytes are read as a signed 32-bit integer and sign-extended, so the nonce
    /// stays within -2147483648 to 2147483647.
    /// </summary>
    private static long randomNonce() {
      var bytes = new byte[4];
      using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create()) {
        rng.GetBytes(bytes);
      }
      return BitConverter.ToInt32(bytes, 0);
    }

    private static Future<Try<Response>> noServiceYet(Duration timeout) {
      if (Log.d.isDebug()) Log.d.debug($"Waiting for LVL service for {timeout}");

      var startTime = DateTime.Now;
      return Future<Try<Response>>.async(p => {
        ISubscription subscription = null;
        subscription = lvlService.subscribe(delegate(Option<AndroidJavaObject> opt) {
          foreach (var service in opt) {
            if (Log.d.isDebug()) Log.d.debug($"LVL service appeared @ {DateTime.Now}");
            // The license check gets only the time left: with a 10 s timeout and the service
            // appearing after 3 s, check runs with 7 s.
            var timeTaken = (DateTime.Now - startTime).toDuration();
            var attemptF = check(service, timeout - timeTaken);
            attemptF.onComplete(t => {
              subscription.unsubscribe();
              p.tryComplete(t);
            });
          }
        });

        // After the full timeout the subscription is dropped and the promise fails unless a check
        // result already completed it; tryComplete lets whichever finishes first win.
        ASync.WithDelay(timeout.seconds, delegate {
          subscription.unsubscribe();
          p.tryCompleteError(new TimeoutException(timeout, "Couldn't get a hold of LVL service"));
        }, null, TimeScale.Realtime);
      });
    }

    private static readonly IRxVal<Option<AndroidJavaObject>> lvlService;
    private static readonly string packageName;
    private static readonly string versionCode;

    /// <summary>
    /// Runs once on first use: reads package name and version, then asks Android to bind the
    /// licensing service with BIND_AUTO_CREATE. Any exception is only logged.
    /// </summary>
    static LVLService() {
      try {
        var activity = AndroidActivity.activity;
        packageName = AndroidActivity.packageName;
        versionCode = AndroidActivity.versionCode.ToString();
        Log.d.debug("Binding to LVL service.");
        var conn = new ServiceConnection();
        Droid.c<bool>(
          activity.java, "bindService",
          Droid.intent("com.android.vending.licensing.ILicensingService"), conn, BIND_AUTO_CREATE
        );
        lvlService = conn.service;
      }
      catch (Exception e) {
        Log.d.error("Error while initializing LVL: " + e);
      }
    }
  }
}
