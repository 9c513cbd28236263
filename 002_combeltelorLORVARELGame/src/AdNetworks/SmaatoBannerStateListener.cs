/*
 * Exposes the Java banner state listener interface as two C# events that fire when an ad's landing
 * page opens or closes. Each handler ignores the view object passed to it and only raises its
 * event through invoke.
 */
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  using System;
  using JetBrains.Annotations;

  public class SmaatoBannerStateListener : BaseAdListener {
    public new event Action willOpenLandingPage;
    public new event Action willCloseLandingPage;


    public SmaatoBannerStateListener() : base("com.smaato.soma.BannerStateListener") {}

    [UsedImplicitly]
    private void onWillOpenLandingPage(AndroidJavaObject paramBaseView) => invoke(() => willOpenLandingPage);

    [UsedImplicitly]
    private void onWillCloseLandingPage(AndroidJavaObject paramBaseView) => invoke(() => willCloseLandingPage);
  }
}
