/*
 * Stands in for the ad system with an implementation that only writes debug log lines for each
 * request and reports that nothing was shown. Show calls return empty options, rewarded
 * availability stays false and no banner is reported as showing, while bannerLoaded and
 * networkInitialized answer true. suicide only flips the suicided flag, which no other member here
 * reads.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Threads;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using UnityEngine.UI;

namespace com.beltelor.LORVARELGame.AdNetworks
{
  public class LorvarelAdsLoggerImpl : LORVARELAds
  {
    public Option<AdNetwork> showInterstitial(string analyticsScreenName) {
      if (Log.d.isDebug()) Log.d.debug("Showing interstitial");
      return F.none<AdNetwork>();
    }

    public Option<RewardedAdResult> showRewarded(string analyticsScreenName) {
      if (Log.d.isDebug()) Log.d.debug($"Showing Incentivized View");
      return Option<RewardedAdResult>.None;
    }

    public Option<Future<bool>> showIncentivized(AdNetwork network) {
      if (Log.d.isDebug()) Log.d.debug($"Showing Incentivized View using : {AdNetwork_.name(network)}");
      return F.none<Future<bool>>();
    }

    /// <summary>
    /// Created once with false and never updated in this class.
    /// </summary>
    public IRxVal<bool> rewardedAdAvailable { get; } = RxRef.a(false);
    public bool bannerLoaded => true;

    public Option<AdNetwork> showBanner(string analyticsScreenName) {
      if (Log.d.isDebug()) Log.d.debug($"showBanner");
      return Option<AdNetwork>.None;
    }

    public void hideBanner() {
      if (Log.d.isDebug()) Log.d.debug($"Hiding banner");
    }

    public IRxVal<Option<AdNetwork>> bannerShowing { get; } = RxRef.a(Option<AdNetwork>.None);

    /// <summary>
    /// Logs and answers true for any network without doing any setup.
    /// </summary>
    public bool networkInitialized(AdNetwork network) {
      if (Log.d.isDebug()) Log.d.debug($"Initializing network : {AdNetwork_.name(network)}");
      return true;
    }

    public void suicide() {
      if (Log.d.isDebug()) Log.d.debug($"ADS Suiciding");
      suicided = true;
    }

    /// <summary>
    /// Starts false and becomes true after the first suicide call; later calls only log again.
    /// </summary>
    public bool suicided { get; private set; }
    public AdNetworkSignals signals => AdNetworkSignals.empty;
    public Option<LazyVal<LorvarelOfferwall>> offerwall { get; } = F.none<LazyVal<LorvarelOfferwall>>();
  }
}
