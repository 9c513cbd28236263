/*
 * Adds rewarded video progress events on top of the VAST and interstitial listener chain. The
 * public constructor binds the rewarded video Java interface, so it receives these callbacks as
 * well as the inherited ones. Each quartile handler only forwards to its own event.
 */
using System;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public class SmaatoRewardedVideoListener : SmaatoVASTAdListener {
    public new event Action rewardedVideoStarted;
    public new event Action firstQuartileCompleted;
    public new event Action secondQuartileCompleted;
    public new event Action thirdQuartileCompleted;
    public new event Action rewardedVideoCompleted;

    /// <summary>
    /// The rewarded interface name goes up through the protected VAST constructor to the
    /// interstitial base.
    /// </summary>
    public SmaatoRewardedVideoListener() 
    : base("com.smaato.soma.video.RewardedVideoListener") { }

    [UsedImplicitly]
    private void onRewardedVideoStarted() => invoke(() => rewardedVideoStarted);

    [UsedImplicitly]
    private void onFirstQuartileCompleted() => invoke(() => firstQuartileCompleted);

    [UsedImplicitly]
    private void onSecondQuartileCompleted() => invoke(() => secondQuartileCompleted);

    [UsedImplicitly]
    private void onThirdQuartileCompleted() => invoke(() => thirdQuartileCompleted);

    [UsedImplicitly]
    private void onRewardedVideoCompleted() => invoke(() => rewardedVideoCompleted);
  }
}
