/*
 * Exposes the Java interstitial listener interface as C# events and tracks whether an interstitial
 * is on screen in a reactive value. The protected constructor lets subclasses bind their own Java
 * interface name while keeping these handlers. Only the will-show and will-close handlers change
 * the showing value.
 */
using System;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public class SmaatoInterstitialAdListener : BaseAdListener {
    /// <summary>
    /// Starts false, becomes true on onWillShow and false on onWillClose; callers read it through
    /// the read-only showing view.
    /// </summary>
    private readonly IRxRef<bool> _showing = RxRef.a(false);
    public IRxVal<bool> showing { get { return _showing; } }

    public new event Action readyToShow;
    public new event Action willShow;
    public new event Action willOpenLandingPage;
    public new event Action willClose;
    public new event Action failedToLoadAd;

    public SmaatoInterstitialAdListener() 
    : this("com.smaato.soma.interstitial.InterstitialAdListener") { }

    /// <summary>
    /// Subclasses pass their own Java interface name here, so the VAST and rewarded listeners reuse
    /// these handlers.
    /// </summary>
    protected SmaatoInterstitialAdListener(string className) : base(className) { }
    
    [UsedImplicitly]
    protected void onReadyToShow() { invoke(() => readyToShow); }

    [UsedImplicitly]
    protected void onFailedToLoadAd() { invoke(() => failedToLoadAd); }
    
    [UsedImplicitly]
    protected void onWillOpenLandingPage() { invoke(() => willOpenLandingPage); }

    [UsedImplicitly]
    protected void onWillClose() {
      // The flag is updated before the event fires, so a willClose handler that reads showing
      // already sees false.
      _showing.value = false;
      invoke(() => willClose);
    }

    [UsedImplicitly] 
    protected void onWillShow() {
      _showing.value = true;
      invoke(() => willShow);
    }
  }
}
