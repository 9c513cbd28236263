// Stands in for the Java ad wrappers the project builds (Smaato, MobFox, OGury bridge, Aerserv): load answers with an ad a frame later, show reports shown then closed.
using System;
using UnityEngine;

namespace AndroidStandIns {
  public abstract partial class JavaAd {
    protected AndroidJavaProxy listener;
    protected static void later(Action a) => EngineHost.runNextFrame(a);
    protected void on(string method, params object[] args) => listener.Invoke(method, args);
  }

  // Banners: load, setVisibility, destroy.
  public abstract partial class JavaBanner : JavaAd {
    public abstract void load();
    public void setVisibility(bool visible) { }
    public void destroy() { }
  }

  // Interstitials: load, show.
  public abstract partial class JavaInterstitial : JavaAd {
    public abstract void load();
    public abstract void show();
  }

  public partial class SmaatoBannerAnimator {
    static readonly SmaatoBannerAnimator instance = new SmaatoBannerAnimator();
    public static SmaatoBannerAnimator getInstance() => instance;
    public void setUnity(bool unity) { }
  }

  // Smaato AdSettings and UserSettings
  public partial class SmaatoSettings {
    public void setPublisherId(long id) { }
    public void setAdspaceId(long id) { }
    public void setCOPPA(bool enable) { }
    public void setSearchQuery(string q) { }
    public void setKeywordList(string k) { }
  }

  public partial class SmaatoBanner : JavaBanner {
    public SmaatoBanner(
      object activity, long publisherId, long adSpaceId, bool top, int size, bool coppa,
      AndroidJavaProxy stateListener, bool preload, AndroidJavaProxy adListener
    ) { listener = adListener; }
    public void setLocationUpdateEnabled(bool enabled) { }
    public void setAutoReloadEnabled(bool enabled) { }
    public void setAutoReloadFrequency(int frequency) { }
    public void setKeywordList(string keywords) { }
    public void setSearchQuery(string query) { }
    public override void load() => later(() => on("onBannerReady"));
  }

  // Smaato Interstitial and Video
  public partial class SmaatoInterstitial : JavaAd {
    readonly SmaatoSettings settings = new SmaatoSettings();
    volatile bool ready;
    public SmaatoInterstitial(object activity) { }
    public SmaatoSettings getAdSettings() => settings;
    public SmaatoSettings getUserSettings() => settings;
    public void setLocationUpdateEnabled(bool enabled) { }
    public void setVideoSkipInterval(int interval) { }
    public void setInterstitialAdListener(AndroidJavaProxy l) => listener = l;
    /// <summary>
    /// Interstitial and video share this single listener field, so the setter called last replaces
    /// the other listener.
    /// </summary>
    public void setVastAdListener(AndroidJavaProxy l) => listener = l;
    public bool isInterstitialReady() => ready;
    /// <summary>
    /// Loading never fails here: readiness and onReadyToShow always follow. A real network load in
    /// the SDK can report a failure instead.
    /// </summary>
    public void asyncLoadNewBanner() => later(() => { ready = true; on("onReadyToShow"); });
    public void show() => later(() => { ready = false; on("onWillShow"); on("onWillClose"); });
  }

  public partial class MobFoxBanner : JavaBanner {
    public MobFoxBanner(AndroidJavaProxy listener, string propertyId, int width, int height, bool top, bool preload) {
      this.listener = listener;
    }
    public override void load() => later(() => on("onBannerLoaded", this));
  }

  public partial class MobFoxInterstitial : JavaInterstitial {
    public MobFoxInterstitial(object activity) { }
    public void setListener(AndroidJavaProxy l) => listener = l;
    public void setInventoryHash(string hash) { }
    public override void load() => later(() => on("onInterstitialLoaded", this));
    public override void show() => later(() => { on("onInterstitialShown", this); on("onInterstitialClosed", this); });
  }

  // The OGury bridge; the ad handler it makes is the C# proxy itself. A test expires the ad by clearing adLoaded.
  public partial class OGuryBridge {
    public static volatile bool adLoaded;
    public static void init() { }
    public static void sendEulaAccepted() { }
    public static AndroidJavaProxy createAdHandler(AndroidJavaProxy handler) => handler;
    public static bool canShow() => adLoaded;
    public static void load(AndroidJavaProxy h) => EngineHost.runNextFrame(() => {
      adLoaded = true;
      h.Invoke("onAdAvailable", null);
      h.Invoke("onAdLoaded", null);
    });
    public static void show(AndroidJavaProxy h) => EngineHost.runNextFrame(() => {
      adLoaded = false;
      h.Invoke("onAdDisplayed", null);
      h.Invoke("onAdClosed", null);
    });
  }

  public partial class AerservBanner : JavaBanner {
    public AerservBanner(string placement, bool top, bool preload, AndroidJavaProxy listener) { this.listener = listener; }
    public override void load() => later(() => on("onAdLoaded"));
  }

  // Serves interstitial and rewarded placements alike, so every show also rewards.
  public partial class AerservInterstitial : JavaInterstitial {
    public AerservInterstitial(string placement, AndroidJavaProxy listener, bool testMode) { this.listener = listener; }
    public override void load() => later(() => on("onAdLoaded"));
    public override void show() => later(() => { on("onOtherEvent", "AD_IMPRESSION"); on("onReward"); on("onOtherEvent", "AD_DISMISSED"); });
  }
}
