/*
 * Registers Smaato video as an Android network that offers only interstitials, reusing
 * SmaatoAdNet's lazy setup and its debug console helper. The initializer builds a VAST listener
 * and a rewarded video listener. It attaches logging and console commands only when
 * adNetworkLogging is on, and it stores both listeners with the config in FactoryData.
 * createInterstitial routes the VAST listener's ready and failure events into a cache-result
 * subject. It drives a SmaatoInterstitialVideo whose load and show wait for its Future.
 */
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.LORVARELLib.Functional.F;
using static com.beltelor.LORVARELGame.LORVARELGame;


namespace com.beltelor.LORVARELGame.AdNetworks {
internal class SmaatoVideoAdNet : AdNetworkProviderHelpers {
  public const AdNetwork NETWORK = AdNetwork.SmaatoVideo;

  public static readonly AdNetworkProvider.IFactory factory =
    new AdNetworkProvider.Factory<FactoryData>(
      AdNetwork.SmaatoVideo,
      new[] { RuntimePlatform.Android },
      initializer: initData => {
        var config = initData.cfg;
        var videoListener = new SmaatoVASTAdListener();
        var rewardedListener = new SmaatoRewardedVideoListener();

        // force lazy initialization
        SmaatoAdNet.lazyInit.getM();

        if (adNetworkLogging.value) {
          setupVideoDebugListeners("Video", videoListener);
          // The rewarded listener is passed where a SmaatoVASTAdListener is expected, so it gets
          // the shared video logging and then its rewarded-only events below.
          setupVideoDebugListeners("Rewarded", rewardedListener);
          setupRewardedVideoDebugListeners("Rewarded", rewardedListener);

          // DConsole
          DConsole.instance.onShow += dc => {
            // Here console commands are registered only when logging is on, while SmaatoAdNet
            // registers its commands on every console show.
            var dcns = dc.registrarFor(AdNetwork.SmaatoVideo.ToString());
            // interstitial
            SmaatoAdNet.registerDConsole(dcns, "interstitial", () => SmaatoInterstitialVideo.a(config.smaato, videoListener));
          };
        }

        return createData(new FactoryData(
          config.smaato, videoListener, rewardedListener
        ));
      },

      // BANNER
      createBanner: null,

      // INTERSTITIAL
      createInterstitial: data => {
        // The handlers attach to the shared listener before the video is created, so a ready or
        // failed event from any video using this listener reaches this subject.
        var cacheResult = new Subject<CacheResult>();
        data.videoInterstitialListener.failedToLoadAd += () =>
          cacheResult.push(CacheResult.Fail);
        data.videoInterstitialListener.readyToShow += () =>
          cacheResult.push(CacheResult.Ad);
        var video = SmaatoInterstitialVideo.a(data.cfg, data.videoInterstitialListener);
        return interstitialFns(AdNetwork.SmaatoVideo,
          loadUncached: () => video.onComplete(v => v.load()),
          showUncached: report => video.onComplete(v => v.show()),
          cacheResult: cacheResult,
          isReady: none<CheckIfHasAdNow>()
        );
      },
      createRewarded: null,
      unfocused: null
    );

  /// <summary>
  /// The prefix tells the two listeners apart in the log; for example, "Video readyToShow" and
  /// "Rewarded readyToShow".
  /// </summary>
  static void setupVideoDebugListeners(string prefix, SmaatoVASTAdListener videoListener) {
    videoListener.failedToLoadAd += logger0(AdNetwork.SmaatoVideo, string.Format("{0} {1}", prefix, "failedToLoadAd"));
    videoListener.readyToShow += logger0(AdNetwork.SmaatoVideo, string.Format("{0} {1}", prefix, "readyToShow"));
    videoListener.willOpenLandingPage += logger0(AdNetwork.SmaatoVideo, string.Format("{0} {1}", prefix, "willOpenLandingPage"));
    videoListener.willClose += logger0(AdNetwork.SmaatoVideo, string.Format("{0} {1}", prefix, "willClose"));
    videoListener.willShow += logger0(AdNetwork.SmaatoVideo, string.Format("{0} {1}", prefix, "willShow"));
  }

  /// <summary>
  /// Logs the rewarded start, the three quartile marks and completion, in the same prefix format.
  /// </summary>
  static void setupRewardedVideoDebugListeners(string prefix, SmaatoRewardedVideoListener listener) {
    listener.rewardedVideoStarted += logger0(AdNetwork.SmaatoVideo, string.Format("{0} {1}", prefix, "rewardedVideoStarted"));
    listener.firstQuartileCompleted += logger0(AdNetwork.SmaatoVideo, string.Format("{0} {1}", prefix, "firstQuartileCompleted"));
    listener.secondQuartileCompleted += logger0(AdNetwork.SmaatoVideo, string.Format("{0} {1}", prefix, "secondQuartileCompleted"));
    listener.thirdQuartileCompleted += logger0(AdNetwork.SmaatoVideo, string.Format("{0} {1}", prefix, "thirdQuartileCompleted"));
    listener.rewardedVideoCompleted += logger0(AdNetwork.SmaatoVideo, string.Format("{0} {1}", prefix, "rewardedVideoCompleted"));
  }

  /// <summary>
  /// Carries the config and both listeners from the initializer to createInterstitial.
  /// </summary>
  internal struct FactoryData {
    public readonly SmaatoCfg cfg;
    public readonly SmaatoVASTAdListener videoInterstitialListener;
    public readonly SmaatoRewardedVideoListener rewardedListener;

    public FactoryData(SmaatoCfg cfg, SmaatoVASTAdListener videoInterstitialListener, SmaatoRewardedVideoListener rewardedListener) {
      this.cfg = cfg;
      this.videoInterstitialListener = videoInterstitialListener;
      this.rewardedListener = rewardedListener;
    }
  }
}
}
