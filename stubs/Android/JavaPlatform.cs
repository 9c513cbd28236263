// Stands in for the Android platform Java classes the project calls (Unity player activity, Context, Intent, packages, accounts, storage, locale).
using System.Linq;
using UnityEngine;

namespace AndroidStandIns {
  public partial class UnityPlayer { public static Activity currentActivity; }

  public partial class Context { public const int BIND_AUTO_CREATE = 1; }

  // The Unity player activity; binds only the licensing service.
  public partial class Activity : Context {
    public string getPackageName() => AndroidDevice.packageName;
    public PackageManager getPackageManager() => new PackageManager();
    public virtual bool bindService(Intent service, AndroidJavaProxy conn, int flags) {
      if (service.action != LicensingService.ACTION) return false;
      // Android hands onServiceConnected a ComponentName and an IBinder. This stub passes the
      // action string and a new LicensingService in their place.
      EngineHost.runNextFrame(() => conn.Invoke("onServiceConnected", new object[] { service.action, new LicensingService() }));
      return true;
    }
  }

  public partial class Intent {
    public readonly string action;
    public Intent(string action) { this.action = action; }
  }

  public partial class PackageManager {
    /// <summary>
    /// The flags are ignored, and any listed package other than this app reports versionCode 1.
    /// </summary>
    public PackageInfo getPackageInfo(string packageName, int flags) =>
      packageName == AndroidDevice.packageName
        ? new PackageInfo { versionCode = AndroidDevice.versionCode }
        : AndroidDevice.installedPackages.Contains(packageName)
          ? new PackageInfo { versionCode = 1 }
          : throw new AndroidJavaException("android.content.pm.PackageManager$NameNotFoundException: " + packageName);
  }

  public partial class PackageInfo { public int versionCode; }

  public partial class AccountManager {
    public static AccountManager get(object context) => new AccountManager();
    public Account[] getAccountsByType(string type) =>
      type == "com.google" ? AndroidDevice.accounts.Select(a => new Account { name = a }).ToArray() : new Account[0];
  }

  public partial class Account { public string name; }

  // android.os.Environment
  public partial class AndroidEnvironment {
    public const string DIRECTORY_DOWNLOADS = "Download";
    /// <summary>
    /// The type is ignored, so every directory type gives the downloads folder, unlike Android,
    /// which keeps a folder per type.
    /// </summary>
    public static JavaFile getExternalStoragePublicDirectory(string type) => new JavaFile(AndroidDevice.downloadsDirectory);
  }

  // java.io.File
  public partial class JavaFile {
    readonly string path;
    public JavaFile(string path) { this.path = path; }
    public string getPath() => path;
    public override string ToString() => path;
  }

  // java.util.Locale
  public partial class Locale {
    public static Locale getDefault() => new Locale();
    public string getCountry() => AndroidDevice.country;
  }
}
