using System.Collections.Concurrent;
using System.Threading;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Threading {
  /// <summary>
  /// The library's hidden behaviour on a DontDestroyOnLoad object: runs library coroutines, the
  /// main thread queue, the every-frame stream and the app pause stream.
  /// </summary>
  public sealed class MainLoop : MonoBehaviour {
    static MainLoop _instance;
    internal static Thread mainThread;
    internal static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
    static readonly Subject<Unit> _everyFrame = new Subject<Unit>();
    static readonly Subject<bool> _appPause = new Subject<bool>();
    // Reading these makes sure the loop runs.
    internal static IObservable<Unit> everyFrame { get { var _ = instance; return _everyFrame; } }
    internal static IObservable<bool> appPause { get { var _ = instance; return _appPause; } }

    /// <summary>Created on first use, which must happen on the main thread.</summary>
    public static MainLoop instance {
      get {
        if (_instance) return _instance;
        mainThread = Thread.CurrentThread;
        var go = new GameObject(nameof(MainLoop));
        DontDestroyOnLoad(go);
        return _instance = go.AddComponent<MainLoop>();
      }
    }

    public void Update() {
      mainThread = Thread.CurrentThread;
      while (queue.TryDequeue(out var a)) a();
      _everyFrame.push(F.unit);
    }

    public void OnApplicationPause(bool paused) => _appPause.push(paused);
  }
}
