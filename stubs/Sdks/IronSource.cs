// Stands in for the IronSource SDK: rewarded video available a frame after init, interstitial ready a frame after load, shows open and close a frame later.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class IronSourcePlacement { }
public partial class IronSourceError { }

public partial class IronSource {
  public static IronSource Agent { get; } = new IronSource();
  internal volatile bool interstitialReady, rewardedReady;

  /// <summary>
  /// The app key is ignored. Init only makes rewarded video available and never makes an
  /// interstitial ready by itself.
  /// </summary>
  public void init(string appKey) => EngineHost.runNextFrame(() => IronSourceEvents.rewardedAvailable(true));
  public void validateIntegration() { }
  public void setAdaptersDebug(bool enabled) { }
  public bool isInterstitialReady() => interstitialReady;
  public void loadInterstitial() => EngineHost.runNextFrame(IronSourceEvents.interstitialLoaded);
  public void showInterstitial() => EngineHost.runNextFrame(IronSourceEvents.interstitialShown);
  public bool isRewardedVideoAvailable() => rewardedReady;
  public void showRewardedVideo() => EngineHost.runNextFrame(IronSourceEvents.rewardedShown);
  public void showRewardedVideo(string placementName) => EngineHost.runNextFrame(IronSourceEvents.rewardedShown);
  public bool isRewardedVideoPlacementCapped(string placementName) => false;
  public bool isOfferwallAvailable() => false;
  /// <summary>
  /// No offerwall is ever available here, so every showOfferwall raises onOfferwallShowFailedEvent
  /// a frame later and credits nothing.
  /// </summary>
  public void showOfferwall() => EngineHost.runNextFrame(IronSourceEvents.offerwallFailed);
}

public partial class IronSourceEvents : MonoBehaviour {
  public static event Action onRewardedVideoAdOpenedEvent, onRewardedVideoAdClosedEvent, onRewardedVideoAdStartedEvent,
    onRewardedVideoAdEndedEvent, onInterstitialAdReadyEvent, onInterstitialAdShowSucceededEvent, onInterstitialAdClickedEvent,
    onInterstitialAdClosedEvent, onInterstitialAdOpenedEvent, onInterstitialAdRewardedEvent, onOfferwallOpenedEvent, onOfferwallClosedEvent;
  public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
  public static event Action<bool> onRewardedVideoAvailabilityChangedEvent, onOfferwallAvailableEvent;
  public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent, onInterstitialAdLoadFailedEvent,
    onInterstitialAdShowFailedEvent, onOfferwallShowFailedEvent, onGetOfferwallCreditsFailedEvent;
  public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;

  internal static void interstitialLoaded() {
    IronSource.Agent.interstitialReady = true;
    onInterstitialAdReadyEvent?.Invoke();
  }

  internal static void interstitialShown() {
    IronSource.Agent.interstitialReady = false;
    onInterstitialAdOpenedEvent?.Invoke();
    onInterstitialAdShowSucceededEvent?.Invoke();
    onInterstitialAdClosedEvent?.Invoke();
  }

  internal static void rewardedAvailable(bool available) {
    IronSource.Agent.rewardedReady = available;
    onRewardedVideoAvailabilityChangedEvent?.Invoke(available);
  }

  // Opened, started, ended, rewarded, closed; the next video is available a frame later.
  internal static void rewardedShown() {
    onRewardedVideoAdOpenedEvent?.Invoke();
    rewardedAvailable(false);
    onRewardedVideoAdStartedEvent?.Invoke();
    onRewardedVideoAdEndedEvent?.Invoke();
    onRewardedVideoAdRewardedEvent?.Invoke(new IronSourcePlacement());
    onRewardedVideoAdClosedEvent?.Invoke();
    EngineHost.runNextFrame(() => rewardedAvailable(true));
  }

  internal static void offerwallFailed() => onOfferwallShowFailedEvent?.Invoke(new IronSourceError());
}
