using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Threads;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android {
  /// <summary>Shorthands for calling Java.</summary>
  public static partial class Droid {
    public static AndroidJavaClass javaClass(string className) => new AndroidJavaClass(className);
    /// <summary>Calls a static Java method that returns an object.</summary>
    public static AndroidJavaObject csjo(AndroidJavaClass c, string staticMethod, params object[] args) =>
      c.CallStatic<AndroidJavaObject>(staticMethod, args);
    public static AndroidJavaObject javaObject(string className, params object[] args) => new AndroidJavaObject(className, args);
    public static A c<A>(AndroidJavaObject obj, string method, params object[] args) => obj.Call<A>(method, args);
    public static AndroidJavaObject intent(string action) => javaObject("android.content.Intent", action);

    /// <summary>Android's tablet rule: the smallest screen side is at least 600dp.</summary>
    public static bool isTablet => Mathf.Min(Screen.width, Screen.height) / (Screen.dpi / 160f) >= 600;
  }

  /// <summary>The current Unity player activity.</summary>
  public static partial class AndroidActivity {
    public static Binding current => new Binding(javaClass().GetStatic<AndroidJavaObject>("currentActivity"));
    public static Binding activity => current;
    public static string packageName => current.java.Call<string>("getPackageName");
    public static int versionCode =>
      current.java.Call<AndroidJavaObject>("getPackageManager")
        .Call<AndroidJavaObject>("getPackageInfo", packageName, 0).Get<int>("versionCode");

    static AndroidJavaClass javaClass() => Droid.javaClass("com.unity3d.player.UnityPlayer");

    /// <summary>Runs a on the Android UI thread; the stand-in device has none, so it runs at once.</summary>
    public static void runOnUI(Action a) => a();

    /// <summary>Runs f on the UI thread; the future completes on Unity's main thread.</summary>
    public static Future<A> runOnUI<A>(Fn<A> f) => Future<A>.async(p => runOnUI(() => {
      var a = f();
      OnMainThread.run(() => p.complete(a));
    }));
  }

  /// <summary>A C# object Java calls through an interface; Java calls its methods by name.</summary>
  public partial class JavaProxy : AndroidJavaProxy {
    protected JavaProxy(string javaInterfaceName) : base(javaInterfaceName) { }
  }
}
