/*
 * Disables ads entirely: every show call returns an empty option, hideBanner and suicide do
 * nothing, and every availability or status member reports false or empty. suicided is true from
 * construction onward, without suicide ever being called.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks
{
  public class LorvarelAdsNoOpImpl : LORVARELAds
  {
    public Option<AdNetwork> showInterstitial(string analyticsScreenName) => F.none<AdNetwork>();

    public Option<RewardedAdResult> showRewarded(string analyticsScreenName) => Option<RewardedAdResult>.None;

    public IRxVal<bool> rewardedAdAvailable { get; } = RxRef.a(false);
    public bool bannerLoaded => false;

    public Option<AdNetwork> showBanner(string analyticsScreenName) => Option<AdNetwork>.None;

    public void hideBanner() { }

    public IRxVal<Option<AdNetwork>> bannerShowing { get; } = RxRef.a(Option<AdNetwork>.None);

    public bool networkInitialized(AdNetwork network) => false;

    public void suicide() { }

    public bool suicided => true;
    public AdNetworkSignals signals => AdNetworkSignals.empty;
    public Option<LazyVal<LorvarelOfferwall>> offerwall => F.none<LazyVal<LorvarelOfferwall>>();
  }
}
