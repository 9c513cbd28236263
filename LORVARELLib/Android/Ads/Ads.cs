using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Threads;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Ads {
  /// <summary>
  /// Java ad listener. Subclasses forward each Java callback with invoke, which runs on Unity's main
  /// thread and reads the event at that moment, so handlers added later are seen and null is skipped.
  /// </summary>
  public partial class BaseAdListener : JavaProxy {
    protected BaseAdListener(string javaInterfaceName) : base(javaInterfaceName) { }

    protected void invoke(Fn<Action> evt) => OnMainThread.run(() => evt()?.Invoke());
    protected void invoke<A>(Fn<Act<A>> evt, A arg) => OnMainThread.run(() => evt()?.Invoke(arg));
  }

  /// <summary>A Java banner with load, setVisibility and destroy.</summary>
  public partial class StandardBanner : Binding {
    protected StandardBanner(AndroidJavaObject java) : base(java) { }
    public void load() => java.Call("load");
    public void setVisibility(bool visible) => java.Call("setVisibility", visible);
    public void destroy() => java.Call("destroy");
  }

  /// <summary>A Java interstitial with load and show.</summary>
  public partial class StandardInterstitial : Binding {
    protected StandardInterstitial(AndroidJavaObject java) : base(java) { }
    public void load() => java.Call("load");
    public void show() => java.Call("show");
  }

  public partial interface IStandardRewarded {
    event Action<bool> adWatched;
  }
}
