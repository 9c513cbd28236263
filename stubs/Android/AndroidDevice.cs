// Stands in for the Android device: its state and the Java classes on it (Java name -> C# stand-in type).
using System;
using System.Collections.Generic;
using System.IO;
using AndroidStandIns;

namespace UnityEngine {
  public static partial class AndroidDevice {
    public static string country, packageName, downloadsDirectory;
    public static int versionCode;
    public static List<string> accounts; // Google accounts
    public static HashSet<string> installedPackages;

    static readonly Dictionary<string, Type> classes = new Dictionary<string, Type>();
    /// <summary>
    /// Downloads go to a temporary folder on the host machine that each reset deletes and creates
    /// again, not to device storage.
    /// </summary>
    static readonly string tempDownloads = Directory.CreateTempSubdirectory("android-downloads-").FullName;

    static AndroidDevice() => reset();

    // A test overrides a Java class by registering its own stand-in type under the Java name.
    public static void registerJavaClass(string javaName, Type standIn) { lock (classes) classes[javaName] = standIn; }

    internal static Type javaClass(string javaName) {
      lock (classes)
        return classes.TryGetValue(javaName, out var t) ? t : throw new AndroidJavaException("java.lang.ClassNotFoundException: " + javaName);
    }

    public static void reset() {
      country = "US";
      packageName = "com.example.game";
      versionCode = 1;
      accounts = new List<string> { "player@example.com" };
      installedPackages = new HashSet<string>();
      if (Directory.Exists(tempDownloads)) Directory.Delete(tempDownloads, true);
      downloadsDirectory = Directory.CreateDirectory(tempDownloads).FullName;
      UnityPlayer.currentActivity = new Activity();
      OGuryBridge.adLoaded = false;
      lock (classes) {
        classes.Clear();
        foreach (var (n, t) in new[] {
          ("com.unity3d.player.UnityPlayer", typeof(UnityPlayer)),
          ("android.content.Context", typeof(Context)),
          ("android.content.Intent", typeof(Intent)),
          ("android.accounts.AccountManager", typeof(AccountManager)),
          ("android.os.Environment", typeof(AndroidEnvironment)),
          ("java.io.File", typeof(JavaFile)),
          ("java.util.Locale", typeof(Locale)),
          ("com.google.android.vending.licensing.ILicensingService$Stub", typeof(LicensingServiceStub)),
          ("com.google.android.vending.licensing.ResultListener", typeof(LicenseResultListener)),
          ("com.smaato.soma.bannerutilities.BannerAnimator", typeof(SmaatoBannerAnimator)),
          ("com.beltelor.smaato.banner.Banner", typeof(SmaatoBanner)),
          ("com.smaato.soma.interstitial.Interstitial", typeof(SmaatoInterstitial)),
          ("com.smaato.soma.video.Video", typeof(SmaatoInterstitial)),
          ("com.beltelor.mobfox.LORVARELBanner", typeof(MobFoxBanner)),
          ("com.mobfox.sdk.interstitialads.InterstitialAd", typeof(MobFoxInterstitial)),
          ("com.beltelor.ogury.OGuryBridge", typeof(OGuryBridge)),
          ("com.beltelor.aerserv_wrapper.Banner", typeof(AerservBanner)),
          ("com.beltelor.aerserv_wrapper.AerservInterstitial", typeof(AerservInterstitial)),
        }) classes[n] = t;
      }
    }
  }
}
