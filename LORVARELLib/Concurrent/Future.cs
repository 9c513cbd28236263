using System.Collections;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELLib.Concurrent {
  /// <summary>
  /// A value that arrives later. Completion handlers run synchronously, on the thread that completes
  /// the promise, in the order they were added; a handler added after completion runs at once.
  /// </summary>
  public sealed partial class Future<A> {
    readonly object sync = new object();
    Option<A> _value;
    List<Act<A>> listeners = new List<Act<A>>();
    /// <summary>
    /// A never future ignores completion and keeps no handlers.
    /// </summary>
    readonly bool never;

    Future(bool never) { this.never = never; }

    /// <summary>
    /// Created already completed: listeners is null and onComplete runs handlers at once.
    /// </summary>
    public static Future<A> successful(A a) => new Future<A>(false) { _value = a.some(), listeners = null };
    /// <summary>A future that never completes.</summary>
    public static Future<A> unfulfilled => new Future<A>(true);

    public static Future<A> async(out Promise<A> promise) {
      var f = new Future<A>(false);
      promise = new Promise<A>(f);
      return f;
    }
    public static Future<A> async(Act<Promise<A>> body) {
      var f = async(out var p);
      body(p);
      return f;
    }
    public static Future<A> async(Act<Promise<A>, Future<A>> body) {
      var f = async(out var p);
      body(p, f);
      return f;
    }

    public Option<A> value { get { lock (sync) return _value; } }
    public bool isCompleted => value.isSome;

    internal bool tryComplete(A a) {
      List<Act<A>> ls;
      lock (sync) {
        // The first value wins. Later attempts, and any attempt on a never future, return false.
        if (_value.isSome || never) return false;
        _value = a.some();
        ls = listeners;
        listeners = null;
      }
      // Handlers run outside the lock, so they can add handlers or complete other futures. A
      // throwing handler skips the remaining ones and reaches the completer, but the value is
      // already set.
      foreach (var l in ls) l(a);
      return true;
    }

    public void onComplete(Act<A> f) {
      lock (sync) {
        if (never) return;
        // The check and the add share the lock with completion, so no handler is lost.
        if (_value.isNone) { listeners.Add(f); return; }
      }
      f(_value.__unsafeGetValue);
    }

    /// <summary>Like onComplete; unsubscribing before completion drops the callback.</summary>
    public ISubscription onCompleteCancellable(Act<A> f) {
      var active = true;
      Act<A> wrapped = a => { if (active) f(a); };
      onComplete(wrapped);
      return new Subscription(() => {
        active = false;
        // listeners is null once completed, and the ?. makes removal a no-op then.
        lock (sync) listeners?.Remove(wrapped);
      });
    }

    public Future<B> map<B>(Fn<A, B> f) {
      var fb = Future<B>.async(out var p);
      // If f throws, the exception reaches this future's completer and the mapped future never
      // completes.
      onComplete(a => p.complete(f(a)));
      return fb;
    }

    public Future<B> flatMap<B>(Fn<A, Future<B>> f) {
      var fb = Future<B>.async(out var p);
      onComplete(a => f(a).onComplete(p.complete));
      return fb;
    }

    /// <summary>
    /// Waits for this future first, then other; completes once both have.
    /// </summary>
    public Future<C> zip<B, C>(Future<B> other, Fn<A, B, C> f) => flatMap(a => other.map(b => f(a, b)));

    /// <summary>Left(duration) if this is not done within the duration (game time by default).</summary>
    public Future<Either<Duration, A>> timeout(Duration d, TimeContext tc = null) {
      var fe = Future<Either<Duration, A>>.async(out var p);
      // The timer races completion. tryComplete lets the first one win and makes the second a
      // no-op.
      var timer = (tc ?? TimeContext.playMode).after(d, () => p.tryComplete(new Either<Duration, A>(d)));
      onComplete(a => { timer.Dispose(); p.tryComplete(new Either<Duration, A>(a)); });
      return fe;
    }

    public override string ToString() => never ? "Future(unfulfilled)" : $"Future({value})";
  }

  public sealed partial class Promise<A> {
    readonly Future<A> future;
    internal Promise(Future<A> future) { this.future = future; }

    /// <summary>Throws if the future is already completed.</summary>
    public void complete(A a) {
      if (!future.tryComplete(a)) throw new InvalidOperationException($"Promise already completed, can't complete with {a}");
    }
    /// <summary>False if the future is already completed.</summary>
    public bool tryComplete(A a) => future.tryComplete(a);
  }

  public static partial class Future {
    public static Future<A> successful<A>(A a) => Future<A>.successful(a);
    public static Future<Either<Duration, A>> timeout<A>(Future<A> f, Duration d, TimeContext tc) => f.timeout(d, tc);
    /// <summary>
    /// Completes only after the coroutine finishes; Unity runs a yielded enumerator as a nested
    /// coroutine.
    /// </summary>
    public static Future<Unit> fromCoroutine(IEnumerator coroutine) =>
      Future<Unit>.async(p => ASync.StartCoroutine(runThenComplete(coroutine, p)));
    public static Future<A> delay<A>(Duration d, A value) =>
      Future<A>.async(p => TimeContext.playMode.after(d, () => p.complete(value)));

    static IEnumerator runThenComplete(IEnumerator coroutine, Promise<Unit> p) {
      yield return coroutine;
      p.complete(F.unit);
    }
  }

  public static partial class PromiseExts {
    public static void completeError<A>(this Promise<Try<A>> p, Exception e) => p.complete(new Try<A>(e));
    public static bool tryCompleteError<A>(this Promise<Try<A>> p, Exception e) => p.tryComplete(new Try<A>(e));
  }
}
