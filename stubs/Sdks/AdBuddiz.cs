// Stands in for the AdBuddiz SDK: ads cached a frame after CacheAds/Fetch; ShowAd shows and hides, the rewarded video completes, a frame later.
public partial class AdBuddizBinding {
  public enum ABLogLevel { Info, Error, Silent }
  static volatile bool adReady;

  public static void SetLogLevel(ABLogLevel level) { }
  public static void SetAndroidPublisherKey(string key) { }
  public static void SetIOSPublisherKey(string key) { }
  public static void SetTestModeActive() { }
  public static void CacheAds() => UnityEngine.EngineHost.runNextFrame(() => { adReady = true; AdBuddizManager.cached(); });
  public static bool IsReadyToShowAd() => adReady;
  public static void ShowAd() => UnityEngine.EngineHost.runNextFrame(() => { adReady = false; AdBuddizManager.shown(); });

  public partial class RewardedVideo {
    static volatile bool ready;
    public static void Fetch() => UnityEngine.EngineHost.runNextFrame(() => { ready = true; AdBuddizRewardedVideoManager.fetched(); });
    public static bool IsReadyToShow() => ready;
    /// <summary>
    /// Show always ends in didComplete here. didNotComplete, didFail, didClick and didFailToShowAd
    /// are never raised.
    /// </summary>
    public static void Show() => UnityEngine.EngineHost.runNextFrame(() => { ready = false; AdBuddizRewardedVideoManager.completed(); });
  }
}

public partial class AdBuddizManager {
  public static event System.Action didCacheAd, didClick, didHideAd, didShowAd;
  public static event System.Action<string> didFailToShowAd;

  internal static void cached() => didCacheAd?.Invoke();
  internal static void shown() { didShowAd?.Invoke(); didHideAd?.Invoke(); }
}

public partial class AdBuddizRewardedVideoManager {
  public delegate void DidComplete();
  public delegate void DidNotComplete();
  public static event System.Action didFetch;
  public static event System.Action<string> didFail;
  public static event DidComplete didComplete;
  public static event DidNotComplete didNotComplete;

  internal static void fetched() => didFetch?.Invoke();
  internal static void completed() => didComplete?.Invoke();
}
