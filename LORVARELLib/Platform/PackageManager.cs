/*
 * Reports whether another app is installed. Each read of packageManager builds a new
 * implementation chosen by the running platform: Android asks the system's PackageManager, and
 * every other platform reports false.
 */
using com.beltelor.LORVARELLib.Android;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Platform {
  public partial interface IPlatformPackageManager {
    bool hasAppInstalled(string bundleIdentifier);
  }

  public static partial class PlatformPackageManager {
    /// <summary>Asks Android's PackageManager; on other platforms no app counts as installed.</summary>
    public static IPlatformPackageManager packageManager =>
      Application.platform == RuntimePlatform.Android ? new AndroidPackageManager() : new NoPackageManager();

    sealed class AndroidPackageManager : IPlatformPackageManager {
      public bool hasAppInstalled(string bundleIdentifier) {
        try {
          // For an unknown package getPackageInfo raises a Java exception, which reaches C# as
          // AndroidJavaException, so any such throw means not installed.
          AndroidActivity.activity.java.Call<AndroidJavaObject>("getPackageManager")
            .Call<AndroidJavaObject>("getPackageInfo", bundleIdentifier, 0);
          return true;
        }
        catch (AndroidJavaException) { return false; }
      }
    }

    sealed class NoPackageManager : IPlatformPackageManager {
      public bool hasAppInstalled(string bundleIdentifier) => false;
    }
  }
}
