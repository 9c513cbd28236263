/*
 * Registers OGury as an Android-only interstitial provider. The initializer starts the Java bridge
 * once, creates a C# listener and its Java-side handler, and optionally logs every listener event.
 * It also adds debug console commands. createInterstitial turns listener events into cache results
 * and shown/closed events. It returns a load function that finishes on loaded, not-available or
 * error, plus a show function. While a fetched ad waits, a background thread polls canShow every
 * second and raises the expired event once it turns false. Showing the ad or pausing the app stops
 * that polling.
 */
using System;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using AndroidF = com.beltelor.LORVARELLib.Android.Droid;
using F = com.beltelor.LORVARELLib.Functional.F;
using Object = UnityEngine.Object;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public class OGuryAdNet : AdNetworkProviderHelpers {
    public const AdNetwork NETWORK = AdNetwork.OGury;

    /// <summary>
    /// Built once by the initializer and passed to createInterstitial. Any interstitial built from
    /// it shares the same listener, Java handler and bridge.
    /// </summary>
    struct FactoryData {
      public readonly OGuryIAdHandlerBridge listener;
      public readonly OGuryAdHandlerBridge javaListener;
      public readonly OGuryBridge ogury;

      public FactoryData(
        OGuryIAdHandlerBridge listener, OGuryAdHandlerBridge javaListener, OGuryBridge ogury
      ) {
        this.listener = listener;
        this.javaListener = javaListener;
        this.ogury = ogury;
      }
    }

    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<FactoryData>(
        network: NETWORK,
        platforms: new [] { RuntimePlatform.Android },
        initializer: initData => {
          // init is lazy, so the Java init and EULA calls happen only on first access.
          var ogury = OGuryBridge.init.get;
          var listener = new OGuryIAdHandlerBridge();
          // javaListener is the Java object passed to load and show. Its callbacks arrive on the
          // C# listener created above.
          var javaListener = OGuryBridge.createAdHandler(listener);

          if (LORVARELGame.adNetworkLogging.value) {
            listener.adDisplayed += logger0(NETWORK, nameof(listener.adDisplayed));
            listener.adAvailable += logger0(NETWORK, nameof(listener.adAvailable));
            listener.adClosed += logger0(NETWORK, nameof(listener.adClosed));
            listener.adError += loggerAct<int>(NETWORK, nameof(listener.adError));
            listener.adLoaded += logger0(NETWORK, nameof(listener.adLoaded));
            listener.adExpired += logger0(NETWORK, nameof(listener.adExpired));
            listener.adNotAvailable += logger0(NETWORK, nameof(listener.adNotAvailable));
          }

          // Commands are registered again each time the console is shown. A load issued here fires
          // the same listener events as a normal load.
          DConsole.instance.onShow += dc => {
            var r = dc.registrarFor(NETWORK.ToString());
            r.register("load", () => ogury.load(javaListener));
            r.register("can show?", () => ogury.canShow);
            r.register("show", () => ogury.show(javaListener));
          };

          return createData(new FactoryData(listener, javaListener, ogury));
        },
        createInterstitial: data => {
          var ogury = data.ogury;
          var javaListener = data.javaListener;
          var events = new SingleSubscriberAdEventListeners();
          var cacheResult = new Subject<CacheResult>();

          // The adLoaded lambda reads lastShown when the event fires, so it sees the time of the
          // most recent show, not the value at subscription.
          Option<DateTime> lastShown = Option<DateTime>.None;
          var listener = data.listener;
          var log = Log.@default;
          // Set while a fetched ad waits to be shown. On resume it decides whether the expiration
          // checker restarts.
          var adAvailable = false;
          
          var checkerManager = new ExpirationCheckerManager(ogury, listener, log);

          // checkerManager.start stops any running checker first, so a second fetch does not leave
          // two polling threads.
          Action emitAdFetched = () => {
            cacheResult.push(CacheResult.Ad);
            adAvailable = true;
            checkerManager.start();
          };
          Action emitAdNotAvailable = () => cacheResult.push(CacheResult.NoFill);

          listener.adLoaded += () => OGuryAdNetHelpers.onAdLoadedEvt(
            lastShown,
            () => DateTime.Now,
            emitAdFetched,
            log
          );
          // The error code is dropped. Every error is reported as Fail.
          listener.adError += _ => cacheResult.push(CacheResult.Fail);
          // This event also comes from the checker thread. Clearing adAvailable keeps a later
          // resume from restarting the polling for an ad that is gone.
          listener.adExpired += () => {
            adAvailable = false;
            cacheResult.push(CacheResult.Expired);
          };

          listener.adDisplayed += () => events.shown.push(F.unit);
          listener.adClosed += () => events.closed.push(F.unit);

          // Pausing stops the polling thread. Resuming restarts it only if an ad is still waiting.
          ASync.onAppPause.subscribe(paused => {
            if (paused) checkerManager.stop();
            else if (adAvailable) checkerManager.start();
          });

          return interstitialFns(
            NETWORK,
            () => Future<Unit>.async((p, f) => {
              Action fetchComplete = () => p.tryComplete(F.unit);
              // Errors also complete the future with unit. Callers see the failure through
              // cacheResult's Fail.
              Act<int> fetchCompleteWithError = errorCode => fetchComplete();

              listener.adNotAvailable += emitAdNotAvailable;
              listener.adLoaded += fetchComplete;
              listener.adNotAvailable += fetchComplete;
              listener.adError += fetchCompleteWithError;
              f.onComplete(_ => {
                listener.adNotAvailable -= emitAdNotAvailable;
                listener.adLoaded -= fetchComplete;
                listener.adNotAvailable -= fetchComplete;
                listener.adError -= fetchCompleteWithError;
              });

              // The handlers are attached before load is called, so a callback raised during the
              // call is not missed.
              ogury.load(javaListener);
            }),
            new ShowInterstitialSimpleFn(report => {
              events.subscribe(report);
              lastShown = System.DateTime.Now.some();
              adAvailable = false;
              checkerManager.stop();
              ogury.show(javaListener);
            }),
            cacheResult,
            F.none<CheckIfHasAdNow>()
          );
        }
      );
  }

  /// Raised events may occur on different Java thread than calling Unity thread, so to be totally
  /// safe we're providing these methods.
  class OGuryIAdHandlerBridge : BaseAdListener {
    /// <summary>
    /// The base is given the Java interface name whose callbacks are the on* methods below.
    /// </summary>
    public OGuryIAdHandlerBridge() : base("com.beltelor.ogury.IAdHandlerBridge") {}

    public event Action adAvailable;
    public event Action adNotAvailable;
    public event Action adLoaded;
    public event Action adClosed;
    public event Action adDisplayed;
    public event Action adExpired;
    public event Act<int> adError;

    // IMPORTANT! Don't change method signatures! They're called reflectively from the Java code!
    public void onAdExpired() => invoke(() => adExpired);

    /// <summary>
    /// These methods are private and only reached by name from Java, hence UsedImplicitly.
    /// </summary>
    [UsedImplicitly] void onAdAvailable() => invoke(() => adAvailable);
    [UsedImplicitly] void onAdNotAvailable() => invoke(() => adNotAvailable);
    [UsedImplicitly] void onAdLoaded() => invoke(() => adLoaded);
    [UsedImplicitly] void onAdClosed() => invoke(() => adClosed);
    /// <summary>
    /// Passes Java's integer error code through to adError subscribers.
    /// </summary>
    [UsedImplicitly] void onAdError(int errorCode) =>  invoke(() => adError, errorCode);
    [UsedImplicitly] void onAdDisplayed() => invoke(() => adDisplayed);
  }

  /// <summary>
  /// Holds the Java handler returned by createAdHandler. Only its java reference is used, as the
  /// argument to load and show.
  /// </summary>
  class OGuryAdHandlerBridge : Binding {
    public OGuryAdHandlerBridge(AndroidJavaObject java) : base(java) {}
  }

  class OGuryBridge {
    static readonly AndroidJavaClass klass = new AndroidJavaClass("com.beltelor.ogury.OGuryBridge");
    /// <summary>
    /// Runs init and then sendEulaAccepted, in that order, before the single instance is created.
    /// The constructor is private, so this is the only way to get an OGuryBridge.
    /// </summary>
    public readonly static LazyVal<OGuryBridge> init = F.lazy(() => {
      klass.CallStatic("init");
      klass.CallStatic("sendEulaAccepted");
      return new OGuryBridge();
    });
    
    OGuryBridge() {}

    /// <summary>
    /// Calls the Java static createAdHandler with the C# listener and wraps the returned Java
    /// object.
    /// </summary>
    public static OGuryAdHandlerBridge createAdHandler(OGuryIAdHandlerBridge handler) => 
      new OGuryAdHandlerBridge(AndroidF.csjo(klass, "createAdHandler", handler));
      
    public void load(OGuryAdHandlerBridge handler) => klass.CallStatic("load", handler.java);
    /// <summary>
    /// Each read calls into Java. Nothing is cached, and ExpirationChecker reads it from its own
    /// thread.
    /// </summary>
    public bool canShow => klass.CallStatic<bool>("canShow");
    public void show(OGuryAdHandlerBridge handler) => klass.CallStatic("show", handler.java);
  }

  class ExpirationCheckerManager {
    readonly OGuryBridge bridge;
    readonly OGuryIAdHandlerBridge adHandler;
    readonly ILog log;

    /// <summary>
    /// Holds no checker when no polling thread was started, or after stop.
    /// </summary>
    Option<ExpirationChecker> checkerOpt;

    /// <summary>
    /// Stopping first means repeated starts, from a fetch or a resume, leave at most one running
    /// checker per manager.
    /// </summary>
    public void start() {
      stop();
      checkerOpt = new ExpirationChecker(bridge, adHandler, log).some();
    }

    /// <summary>
    /// Stopping only sets the checker's flag. The thread is not joined and exits when it next
    /// checks the flag, up to one SLEEP_FOR later.
    /// </summary>
    public void stop() {
      foreach (var checker in checkerOpt) {
        checker.stop();
      }
      checkerOpt = F.none<ExpirationChecker>();
    }
    
    public ExpirationCheckerManager(OGuryBridge bridge, OGuryIAdHandlerBridge adHandler, ILog log) {
      this.bridge = bridge;
      this.adHandler = adHandler;
      this.log = log.withScope($"{nameof(OGuryAdNet)}.{nameof(ExpirationChecker)} >");
    }

    class ExpirationChecker {
      /// <summary>
      /// The polling interval is one second.
      /// </summary>
      static readonly TimeSpan SLEEP_FOR = new TimeSpan(0, 0, 1);
      /// <summary>
      /// The flag is volatile so that a write from the calling thread is seen by the polling
      /// thread.
      /// </summary>
      volatile bool shouldStop;

      public ExpirationChecker(OGuryBridge bridge, OGuryIAdHandlerBridge adHandler, ILog log) {
        if (log.isDebug()) log.debug("Starting thread.");
        // Each checker starts its own thread in the constructor and keeps no handle to it.
        new System.Threading.Thread((System.Threading.ThreadStart) delegate {
          // The thread must be attached to JNI before it can call into Java. On a nonzero status
          // nothing is polled and expiry is never reported.
          int status = UnityEngine.AndroidJNI.AttachCurrentThread();
          if (status != 0) {
            log.error($"Can't attach thread to JNI: status = {status}");
          } else {
            if (log.isDebug()) log.debug("Thread attached, starting checking.");
            try {
              var canShow = true;
              // The loop ends once canShow reads false or stop is requested, so expiry is raised
              // at most once per checker.
              while (canShow && !shouldStop) {
                canShow = bridge.canShow;
                if (!canShow) {
                  if (log.isDebug()) log.debug("ad expired.");
                  // This runs on the background thread, not on Unity's main thread.
                  adHandler.onAdExpired();
                }
                else {
                  if (log.isDebug()) log.debug($"ad still intact, sleeping for {SLEEP_FOR}");
                  System.Threading.Thread.Sleep(SLEEP_FOR);
                }
              }
              if (log.isDebug()) log.debug($"Stopping thread, {nameof(canShow)}={canShow}, {nameof(shouldStop)}={shouldStop}");
            } finally {
              // Detaching in finally covers an exception from canShow or from the expiry handlers.
              // It runs only after a successful attach.
              UnityEngine.AndroidJNI.DetachCurrentThread();
            }
          }
        }).Start();
      }

      public void stop() {
        shouldStop = true;
      }
    }
  }
}
