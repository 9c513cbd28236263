using System.Linq;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace com.beltelor.LORVARELGame.FallbackAds {
  // The Resources assets the game ships for fallback ads, in their plainest form: the module with its
  // controller prefab and promo list, and a blank placeholder texture per promo SKU.
  public static class FallbackAdsAssets {
    static readonly string[] skus = { "com.example.promo.first", "com.example.promo.second" };

    public static void register() {
      Resources.register(FallbackAdsModule.resourcesRuntimeSubDir.unityPath, () => {
        var m = ScriptableObject.CreateInstance<FallbackAdsModule>();
        m.fallbackController = prefab();
        m.interstitials = skus.Select(s => new FallbackInterstitialRuntime(new Url($"https://play.google.com/store/apps/details?id={s}"), s)).ToArray();
        return m;
      });
      foreach (var s in skus) Resources.register(FallbackAdsModule.interstitialRuntimePath(s).unityPath, () => new Texture2D(1, 1));
    }

    // As a prefab asset: under an inactive holder, so its own Awake never runs. The canvas holds the
    // background, the promo image with the download button over it, and the exit button.
    static FallbackAdsController prefab() {
      var holder = new GameObject("Prefabs");
      holder.SetActive(false);
      UnityEngine.Object.DontDestroyOnLoad(holder);
      var t = new GameObject(nameof(FallbackAdsController)).transform;
      t.SetParent(holder.transform, false);
      var c = t.gameObject.AddComponent<FallbackAdsController>();
      EngineHost.fill(c);
      Transform bg = t.Find("interstitialBackground"), img = t.Find("imageToDisplay");
      bg.SetParent(t.Find("interstitialCanvas"), false);
      img.SetParent(bg, false);
      t.Find("downloadGameButton").SetParent(img, false);
      t.Find("exitButton").SetParent(bg, false);
      return c;
    }
  }
}
