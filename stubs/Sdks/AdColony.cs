// Stands in for the AdColony SDK: a requested ad arrives a frame later; ShowAd opens, rewards and closes it a frame later.
using System;
using UnityEngine;

namespace AdColony {
  public partial class AppOptions {
    public bool DisableLogging { get; set; }
  }

  public partial class InterstitialAd {
    public string ZoneId, Id;
    public bool Expired;
  }

  public static partial class Ads {
    static int ids;
    public static event Action<string, bool, string, int> OnRewardGranted;
    public static event Action<InterstitialAd> OnRequestInterstitial, OnOpened, OnClosed, OnExpiring;
    public static event Action<string> OnRequestInterstitialFailedWithZone;
    public static event Action<string, string> OnCustomMessageReceived;

    public static void Configure(string appId, AppOptions appOptions, params string[] zoneIds) { }

    /// <summary>
    /// Every request succeeds here. OnRequestInterstitialFailedWithZone, OnExpiring and
    /// OnCustomMessageReceived are never raised.
    /// </summary>
    public static void RequestInterstitialAd(string zoneId) => EngineHost.runNextFrame(() =>
      OnRequestInterstitial?.Invoke(new InterstitialAd { ZoneId = zoneId, Id = (++ids).ToString() }));

    public static void ShowAd(InterstitialAd ad) => EngineHost.runNextFrame(() => {
      ad.Expired = true;
      OnOpened?.Invoke(ad);
      OnRewardGranted?.Invoke(ad.ZoneId, true, "", 0);
      OnClosed?.Invoke(ad);
    });
  }
}
