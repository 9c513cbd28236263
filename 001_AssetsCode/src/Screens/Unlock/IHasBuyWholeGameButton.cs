/*
 * Declares what a screen with a buy-all-content button must expose, and turns the optional ads
 * service into a stream saying whether a rewarded ad can be shown.
 */
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace Assets.Code.Screens.Unlock {
  public interface IHasBuyWholeGameButton {
    UIClickForwarder buyAllContent { get; }
    bool buyAllContentActive { get; set; }
    bool buyAllContentHasPrice { get; }
  }

  /// <summary>
  /// Each new ads value switches the stream: none gives a cached false, and some follows that
  /// service's rewardedAdAvailable.
  /// </summary>
  public static class IncentivizedScreenHelper {
    /// <summary>Whether a rewarded ad can be shown now; false until ads are initialised.</summary>
    public static IObservable<bool> hasIncentivized(IRxVal<Option<LORVARELAds>> adsRx) =>
      adsRx.flatMap(adsOpt => adsOpt.fold(RxVal.cached(false), ads => ads.rewardedAdAvailable));
  }
}
