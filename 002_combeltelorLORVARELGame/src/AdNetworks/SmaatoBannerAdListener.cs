/*
 * Exposes a Java banner listener interface, named in the base constructor, as C# events. Each
 * private handler is marked UsedImplicitly because no C# code calls it, and it raises one event
 * through the base invoke helper.
 */
using System;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public class SmaatoBannerAdListener : BaseAdListener {
    public new event Action bannerReady;
    public new event Action bannerNoFill;
    public new event Act<string> bannerLoadFailed;

    public SmaatoBannerAdListener() 
    : base("com.beltelor.smaato.IUnitySmaatoListener") { }


    [UsedImplicitly]
    private void onBannerReady() => invoke(() => bannerReady);
    
    [UsedImplicitly]
    private void onBannerLoadFailed(string errorCode) => invoke(() => bannerLoadFailed, errorCode);

    [UsedImplicitly]
    private void onNoFill() => invoke(() => bannerNoFill);
  }
}
