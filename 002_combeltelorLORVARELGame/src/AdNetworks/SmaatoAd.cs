/*
 * Wraps Android Java objects for Smaato ads as C# bindings, and each wrapper method forwards its
 * call through AndroidJavaObject.Call. The SmaatoAd base constructor gets the Java object's ad
 * settings and user settings objects. It writes the publisher ID, ad space ID and COPPA flag, and
 * applies the search query and keyword list only when their Options hold a value. The interstitial
 * and video subclasses build their Java object inside AndroidActivity.runOnUI through static
 * factories that return a Future. show and load are also sent through runOnUI.
 */
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using static com.beltelor.LORVARELLib.Android.Droid;


namespace com.beltelor.LORVARELGame.AdNetworks {
public class SmaatoAdSettings : Binding {
  public SmaatoAdSettings(AndroidJavaObject java) : base(java) { }

  public void setPublisherId(long id) =>  java.Call("setPublisherId", id);
  /// <summary>
  /// The string must match the Java method's name exactly, including its lowercase s, because Call
  /// looks methods up by name.
  /// </summary>
  public void setAdSpaceId(long id) => java.Call("setAdspaceId", id);
}

public class SmaatoUserSettings : Binding {
  public SmaatoUserSettings(AndroidJavaObject java) : base(java) { }

  public void setCOPPA(bool enableCOPPA) => java.Call("setCOPPA", enableCOPPA);
  public void setSearchQuery(string searchQuery) => java.Call("setSearchQuery", searchQuery);
  public void setKeywordList(string keywordList) => java.Call("setKeywordList", keywordList);
}

public abstract class SmaatoAd : Binding {
  protected SmaatoAd(AndroidJavaObject java, long publisherId, long adSpaceId, bool enableCOPPA, Option<string> bannerSearchQuery, Option<string> bannerKeywordList) : base(java) {
    var adSettings = getAdSettings();
    adSettings.setPublisherId(publisherId);
    adSettings.setAdSpaceId(adSpaceId);

    var userSettings = getUserSettings();
    userSettings.setCOPPA(enableCOPPA);
    // Each Option is iterated, so its setter runs only when a value is present and the Java
    // default stays otherwise.
    foreach (var searchQuery in bannerSearchQuery) userSettings.setSearchQuery(searchQuery);
    foreach (var keywords in bannerKeywordList) userSettings.setKeywordList(keywords);
  }

  /// <summary>
  /// Each call wraps a new reference to the Java settings object, and the constructor uses it at
  /// once.
  /// </summary>
  SmaatoAdSettings getAdSettings() => 
    new SmaatoAdSettings(java.Call<AndroidJavaObject>("getAdSettings"));

  SmaatoUserSettings getUserSettings() =>
    new SmaatoUserSettings(java.Call<AndroidJavaObject>("getUserSettings"));

  public void show() => AndroidActivity.runOnUI(() => java.Call("show"));
  /// <summary>
  /// Interstitials and videos derive from this class, so they also load through asyncLoadNewBanner.
  /// </summary>
  public void load() => AndroidActivity.runOnUI(() => java.Call("asyncLoadNewBanner"));
}

public class SmaatoInterstitial : SmaatoAd {
  /// <summary>
  /// The constructor runs inside runOnUI, so the Java object is created there, and callers get a
  /// Future that completes with the wrapper.
  /// </summary>
  public static Future<SmaatoInterstitial> a(SmaatoCfg cfg, SmaatoInterstitialAdListener listener) => 
    AndroidActivity.runOnUI(() => new SmaatoInterstitial(cfg, listener));

  /// <summary>
  /// The banner ad space ID, COPPA flag, search query and keyword list from the config go into the
  /// shared base setup.
  /// </summary>
  SmaatoInterstitial(SmaatoCfg cfg, SmaatoInterstitialAdListener listener) : base(
    new AndroidJavaObject("com.smaato.soma.interstitial.Interstitial", AndroidActivity.current.java),
    cfg.publisherId, cfg.bannerAdSpaceId, cfg.bannerEnableCoppa,
    cfg.bannerSearchQuery, cfg.bannerKeywordList
  ) {
    // Location updates and the listener are set after the base constructor has applied the ad and
    // user settings.
    java.Call("setLocationUpdateEnabled", cfg.locationUpdate);
    java.Call("setInterstitialAdListener", listener);
  }

  public bool isInterstitialReady => 
    java.Call<bool>("isInterstitialReady");
}

public class SmaatoInterstitialVideo : SmaatoAd {
  public static Future<SmaatoInterstitialVideo> a(SmaatoCfg cfg, SmaatoVASTAdListener listener) =>
    AndroidActivity.runOnUI(() => {
      var java = new AndroidJavaObject("com.smaato.soma.video.Video", AndroidActivity.current.java);
      // The video takes cfg.videoAdSpaceId as its ad space, and its listener and skip interval are
      // set before the Future completes, so callers only receive a configured video.
      var v = new SmaatoInterstitialVideo(java, cfg, cfg.videoAdSpaceId);
      v.setVastAdListener(listener);
      v.setVideoSkipInterval(5);

      return v;
    });

  protected SmaatoInterstitialVideo(
    AndroidJavaObject java, SmaatoCfg cfg, int adSpaceId
  ) : base(
    java, cfg.publisherId, adSpaceId, cfg.bannerEnableCoppa,
    cfg.bannerSearchQuery, cfg.bannerKeywordList
  ) { }

  protected void setVideoSkipInterval(int interval) =>
    java.Call("setVideoSkipInterval", interval);

  void setVastAdListener(SmaatoVASTAdListener listener) =>
    java.Call("setVastAdListener", listener);
}
}
