/*
 * Wraps a MobFox banner on Android. The constructor builds a Java banner object from the config's
 * property id and banner width and height, the top-or-bottom flag and the preload flag, passes it
 * the listener, and hands the object to StandardBanner. The listener receives callbacks from the
 * Java side and forwards each one to the matching C# event through invoke.
 */
using System;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public class MobFoxBanner : StandardBanner {
    public MobFoxBanner(
      MobFoxCfg cfg, MobFoxBannerAdListener listener, bool isTopBanner, bool preloadBanner
    ) : base(
      new AndroidJavaObject(
        "com.beltelor.mobfox.LORVARELBanner", listener, cfg.propertyId,
        cfg.bannerSize.width, cfg.bannerSize.height, isTopBanner, preloadBanner
      )
    ) { }
  }

  public class MobFoxBannerAdListener : BaseAdListener {
    public event Act<string> failed;
    public event Action
      finished,
      loaded,
      closed,
      clicked,
      noFill;

    public MobFoxBannerAdListener() : base("com.mobfox.sdk.bannerads.BannerListener") { }

    // IMPORTANT! Don't change method signatures! They're called reflectively from the Java code!
    public void onBannerLoaded(AndroidJavaObject ad) =>
      invoke(() => loaded);

    /// <summary>
    /// The Java exception is wrapped in a Throwable binding only to read its message, so
    /// subscribers to failed get a string rather than a Java object.
    /// </summary>
    public void onBannerError(AndroidJavaObject ad, AndroidJavaObject exception) =>
      invoke(() => failed, new Throwable(exception).message);

    public void onBannerClosed(AndroidJavaObject ad) =>
      invoke(() => closed);

    public void onBannerFinished() =>
      invoke(() => finished);

    public void onBannerClicked(AndroidJavaObject ad) =>
      invoke(() => clicked);

    public void onNoFill(AndroidJavaObject ad) =>
      invoke(() => noFill);
  }
}
