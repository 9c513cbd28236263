using System.Collections;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Threading;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
  public enum TimeScale : byte {
    /// <summary>Game time, scaled by Time.timeScale.</summary>
    Unity,
    /// <summary>Real time, ignores Time.timeScale.</summary>
    Realtime
  }

  /// <summary>Which clock timers and timeouts count.</summary>
  public sealed partial class TimeContext {
    public static readonly TimeContext playMode = new TimeContext(TimeScale.Unity);

    public readonly TimeScale timeScale;
    public TimeContext(TimeScale timeScale) { this.timeScale = timeScale; }

    /// <summary>Runs the action after the duration; disposing the result cancels it.</summary>
    public IDisposable after(Duration d, Action a) => ASync.WithDelay(d.seconds, a, null, timeScale);
  }

  /// <summary>Coroutine helpers. Without a behaviour they run on the library's own hidden behaviour.</summary>
  public static partial class ASync {
    static MonoBehaviour host(MonoBehaviour behaviour) => behaviour ? behaviour : MainLoop.instance;

    public static Coroutine StartCoroutine(IEnumerator e) => MainLoop.instance.StartCoroutine(e);

    /// <summary>Calls f every given seconds of game time while it returns true.</summary>
    public static Coroutine EveryXSeconds(float seconds, Fn<bool> f) => EveryXSeconds(seconds, null, f);
    public static Coroutine EveryXSeconds(float seconds, MonoBehaviour behaviour, Fn<bool> f) =>
      host(behaviour).StartCoroutine(everyXSeconds(seconds, f));

    /// <summary>Calls f each frame, starting now, while it returns true.</summary>
    public static Coroutine EveryFrame(MonoBehaviour behaviour, Fn<bool> f) => host(behaviour).StartCoroutine(everyFrame(f));

    /// <summary>Runs a after the delay; disposing the result cancels it.</summary>
    public static IDisposable WithDelay(float seconds, Action a, MonoBehaviour behaviour = null, TimeScale timeScale = TimeScale.Unity) {
      var cancelled = false;
      host(behaviour).StartCoroutine(withDelay(seconds, timeScale, () => { if (!cancelled) a(); }));
      return new Subscription(() => cancelled = true);
    }

    public static Coroutine AfterXFrames(int frames, Action a) => MainLoop.instance.StartCoroutine(afterXFrames(frames, a));

    /// <summary>Pushes true when the application is paused and false when it resumes.</summary>
    public static IObservable<bool> onAppPause => MainLoop.appPause;

    static float now(TimeScale ts) => ts == TimeScale.Realtime ? Time.realtimeSinceStartup : Time.time;

    static IEnumerator wait(float seconds, TimeScale ts) {
      var end = now(ts) + seconds;
      while (now(ts) < end) yield return null;
    }

    static IEnumerator everyXSeconds(float seconds, Fn<bool> f) {
      do { yield return wait(seconds, TimeScale.Unity); } while (f());
    }

    static IEnumerator everyFrame(Fn<bool> f) {
      while (f()) yield return null;
    }

    static IEnumerator withDelay(float seconds, TimeScale ts, Action a) {
      yield return wait(seconds, ts);
      a();
    }

    static IEnumerator afterXFrames(int frames, Action a) {
      for (var i = 0; i < frames; i++) yield return null;
      a();
    }
  }
}
