/*
 * Creates and drives a MobFox interstitial on Android. The constructor queues the creation of the
 * Java InterstitialAd on the UI thread and attaches the listener and the config's property id as
 * the inventory hash there. load and show also run on the UI thread. The listener maps each Java
 * callback to a C# event through invoke.
 */
using System;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Android.Ads;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public class MobFoxInterstitial {
    AndroidJavaObject interstitial;

    public MobFoxInterstitial(MobFoxCfg cfg, MobFoxInterstitialAdListener listener) {
      // The interstitial field is set only when this UI-thread callback runs, not before the
      // constructor returns. load and show depend on it already being set when their own UI-thread
      // callbacks execute.
      AndroidActivity.runOnUI(delegate {
        interstitial = new AndroidJavaObject(
          "com.mobfox.sdk.interstitialads.InterstitialAd", AndroidActivity.current.java
        );
        interstitial.Call("setListener", listener);
        interstitial.Call("setInventoryHash", cfg.propertyId);
      });
    }

    public void show() => AndroidActivity.runOnUI(() => interstitial.Call("show"));
    public void load() => AndroidActivity.runOnUI(() => interstitial.Call("load"));
  }

  public class MobFoxInterstitialAdListener : BaseAdListener {
    public event Act<string> failed;
    public event Action
      finished,
      loaded,
      closed,
      clicked,
      shown;

    public MobFoxInterstitialAdListener() : base("com.mobfox.sdk.interstitialads.InterstitialAdListener") { }

    // IMPORTANT! Don't change method signatures! They're called reflectively from the Java code!
    public void onInterstitialLoaded(AndroidJavaObject ad) =>
      invoke(() => loaded);

    /// <summary>
    /// As with banners, only the exception's message reaches failed subscribers.
    /// </summary>
    public void onInterstitialFailed(AndroidJavaObject ad, AndroidJavaObject exception) =>
      invoke(() => failed, new Throwable(exception).message);

    public void onInterstitialClosed(AndroidJavaObject ad) =>
      invoke(() => closed);

    public void onInterstitialFinished() =>
      invoke(() => finished);

    public void onInterstitialClicked(AndroidJavaObject ad) =>
      invoke(() => clicked);

    public void onInterstitialShown(AndroidJavaObject ad) =>
      invoke(() => shown);
  }
}
