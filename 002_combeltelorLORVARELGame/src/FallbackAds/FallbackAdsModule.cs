/*
 * Loads the fallback ad configuration asset from Resources and builds a FallbackAdsController.Init
 * from it. Interstitials whose target app is already installed are left out. Runtime entries load
 * their texture from a Resources subfolder named after the Android SKU. Editor-side paths place
 * the generated assets under the generated resources directory. An editor list holds textures and
 * links, with inspector actions that build a store link or open it.
 */
using System.Linq;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.ResourceReference;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Platform;
using JetBrains.Annotations;
using UnityEngine;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELGame.FallbackAds {
  [PublicAPI]
  public class FallbackAdsModule : ScriptableObject {
    /// <summary>
    /// Resources-relative path of the module asset, used by tryLoadController.
    /// </summary>
    public static readonly PathStr resourcesRuntimeSubDir = PathStr.a(nameof(FallbackAdsModule));
    public static readonly PathStr resourcesRuntimeInterstitialSubDir = PathStr.a("FallbackInterstitials");
    /// <summary>
    /// Editor locations of the generated assets, matching the runtime paths below under the
    /// generated resources directory.
    /// </summary>
    public static readonly PathStr resourcesEditorInterstitialSubDir = BuildPaths.GENERATED_RESOURCES_DIR / resourcesRuntimeInterstitialSubDir;
    public static readonly PathStr resourcesEditorSubDir = BuildPaths.GENERATED_RESOURCES_DIR / $"{nameof(FallbackAdsModule)}.asset";
    [NotNull] public FallbackAdsController fallbackController;
    [NotNull] public FallbackInterstitialRuntime[] interstitials;

    /// <summary>
    /// The editor path includes ".asset", while the runtime path does not, because Resources loads
    /// by path without an extension.
    /// </summary>
    public static PathStr interstitialEditorPath(string androidSku) => resourcesEditorInterstitialSubDir / $"{androidSku}.asset";

    public static PathStr interstitialRuntimePath(string androidSku) => resourcesRuntimeInterstitialSubDir / androidSku;

    /// <summary>
    /// Instantiates a fresh copy of the controller prefab for each call. The installed-app check
    /// runs lazily, when Init copies the sequence into its immutable list.
    /// </summary>
    public FallbackAdsController.Init createFallbackController(IPlatformPackageManager packageManager, LORVARELAnalytics analytics) => new FallbackAdsController.Init(
      Instantiate(fallbackController),
      interstitials.Where(interstitial => !packageManager.hasAppInstalled(interstitial.androidSKU)),
      analytics
    );

    /// <summary>
    /// None when no module asset exists at the runtime Resources path.
    /// </summary>
    public static Option<FallbackAdsController.Init> tryLoadController(LORVARELAnalytics analytics) => Resources
      .Load<FallbackAdsModule>(resourcesRuntimeSubDir.unityPath).opt()
      .map(module => module.createFallbackController(PlatformPackageManager.packageManager, analytics));
  }

  [PublicAPI, System.Serializable]
  public class FallbackInterstitialRuntime {
    [SerializeField] Url _link;
    [SerializeField] string _androidSKU;

    public Url link => _link;
    public string androidSKU => _androidSKU;

    public FallbackInterstitialRuntime(Url link, string androidSku) {
      _link = link;
      _androidSKU = androidSku;
    }

    /// <summary>
    /// Returns both the underlying request and a future that yields either an error string or the
    /// loaded texture.
    /// </summary>
    public Tpl<ResourceRequest, Future<Either<string, Texture>>> loadSpriteASync() => ResourceReference.loadAsync<Texture>(
      FallbackAdsModule.interstitialRuntimePath(androidSKU)
    );
  }

  [PublicAPI, CreateAssetMenu(menuName = "Build/FallbackAds/Fallback Ads Full List")]
  public class FallbackInterstitialList : ScriptableObject {
    [SerializeField, NotNull] FallbackInterstitialEditor[] interstitialEditorList;
    public FallbackInterstitialEditor[] interstitialsEditor => interstitialEditorList;
  }

  [PublicAPI, System.Serializable]
  public class FallbackInterstitialEditor {
    [SerializeField, NotNull] Texture _texture;
    [SerializeField] string _androidSKU;
    [SerializeField] Url _link;

    [UsedImplicitly, AdvancedInspector.Inspect]
    void setLinkToGooglePlay() {
      // Builds the store page link from the SKU. This is the form the download click later extends
      // with "&" and a tracking query.
      _link = new Url($"https://play.google.com/store/apps/details?id={_androidSKU.s()}");
    }

    [UsedImplicitly, AdvancedInspector.Inspect]
    void visitLink() => Application.OpenURL((string) _link);

    public Texture texture => _texture;
    public string androidSKU => _androidSKU;
    public Url link => _link;
  }
}
