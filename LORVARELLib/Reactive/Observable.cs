/*
 * Push-based event streams. Subscription wraps one unsubscribe action. Observable<A> is a cold
 * stream whose subscribe runs a stored function, and each operator in ObservableExts builds such a
 * function: it subscribes upstream and returns a Subscription that tears this down. Subject is the
 * hot source, and push calls its current subscribers in order on the caller's thread.
 * subscribeWhileAlive ties a subscription to a Unity object through OnDestroyForwarder, which
 * unsubscribes when the GameObject is destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Threading;

namespace com.beltelor.LORVARELLib.Reactive {
  public partial interface ISubscription : IDisposable {
    void unsubscribe();
  }

  public sealed partial class Subscription : ISubscription {
    /// <summary>
    /// Its action is empty, so one instance serves every caller; unsubscribing it only clears the
    /// field.
    /// </summary>
    public static readonly ISubscription empty = new Subscription(() => { });

    Action onUnsubscribe;
    public Subscription(Action onUnsubscribe) { this.onUnsubscribe = onUnsubscribe; }

    /// <summary>Runs the unsubscribe action once; later calls do nothing.</summary>
    public void unsubscribe() {
      // The field is cleared before the action runs, so a re-entrant unsubscribe from inside the
      // action finds null and does nothing.
      var a = onUnsubscribe;
      onUnsubscribe = null;
      a?.Invoke();
    }
    public void Dispose() => unsubscribe();
  }

  /// <summary>
  /// A stream of events. This base is cold: each subscription runs the given subscribe function
  /// (used by the operators); Subject and RxRef override it.
  /// </summary>
  public partial class Observable<A> : IObservable<A> {
    /// <summary>
    /// Never calls the subscriber and returns the shared empty subscription.
    /// </summary>
    public static readonly IObservable<A> empty = new Observable<A>(_ => Subscription.empty);

    readonly Fn<Act<A>, ISubscription> onSubscribe;
    internal Observable(Fn<Act<A>, ISubscription> onSubscribe) { this.onSubscribe = onSubscribe; }
    protected Observable() { }

    public virtual ISubscription subscribe(Act<A> f) => onSubscribe(f);
    /// <summary>
    /// Only OnNext is forwarded; the returned ISubscription is also the IDisposable that
    /// IObservable needs.
    /// </summary>
    public IDisposable Subscribe(IObserver<A> observer) => subscribe(observer.OnNext);
  }

  /// <summary>Pushes events synchronously to its current subscribers.</summary>
  public partial class Subject<A> : Observable<A>, IObserver<A> {
    // Copied on write, so subscribing or unsubscribing during a push is safe.
    List<Act<A>> observers = new List<Act<A>>();
    readonly object sync = new object();

    public override ISubscription subscribe(Act<A> f) {
      // The wrapper gives each subscription its own delegate, so subscribing the same f twice and
      // unsubscribing one removes only that entry.
      var box = new Act<A>(a => f(a));
      // A new list is built and swapped in under the lock, so a push already iterating the old
      // list is unaffected.
      lock (sync) observers = new List<Act<A>>(observers) { box };
      return new Subscription(() => {
        lock (sync) { var l = new List<Act<A>>(observers); l.Remove(box); observers = l; }
      });
    }

    public void push(A a) {
      List<Act<A>> current;
      // Only the list reference is read under the lock and subscribers run outside it, so a
      // subscribe or unsubscribe made during this push takes effect from the next push.
      lock (sync) current = observers;
      foreach (var o in current) o(a);
    }

    public void OnNext(A value) => push(value);
    /// <summary>
    /// Errors and completion are ignored; a Subject carries values only.
    /// </summary>
    public void OnError(Exception error) { }
    public void OnCompleted() { }
  }

  public static partial class Observable {
    public static IObservable<A> empty<A>() => Observable<A>.empty;
    /// <summary>Emits once per frame.</summary>
    public static IObservable<Unit> everyFrame => MainLoop.everyFrame;
  }

  public static partial class ObservableExts {
    public static ISubscription subscribe<A>(this IObservable<A> o, Act<A> f) {
      // Library observables are subscribed directly; any other IObservable goes through an adapter
      // observer, and its IDisposable becomes the unsubscribe action.
      if (o is Observable<A> lib) return lib.subscribe(f);
      return new Subscription(o.Subscribe(new ActObserver<A>(f)).Dispose);
    }

    public static void push<A>(this IObserver<A> o, A a) => o.OnNext(a);

    public static ISubscription subscribeWhileAlive<A>(this IObservable<A> o, UnityEngine.GameObject owner, Act<A> f) =>
      whileAlive(o, owner, owner, f);
    public static ISubscription subscribeWhileAlive<A>(this IObservable<A> o, UnityEngine.Component owner, Act<A> f) =>
      whileAlive(o, owner, owner ? owner.gameObject : null, f);

    static ISubscription whileAlive<A>(IObservable<A> o, UnityEngine.Object owner, UnityEngine.GameObject go, Act<A> f) {
      // A null or destroyed owner gets no subscription at all.
      if (!owner) return Subscription.empty;
      ISubscription sub = null;
      // Set when an event finds the owner gone; sub can still be null if the source emits during
      // subscribe, so dead is checked again once subscribe returns.
      var dead = false;
      sub = o.subscribe(a => {
        if (dead) return;
        // The owner is checked on every event, so callbacks stop at the next event once it is
        // destroyed.
        if (owner) f(a);
        else { dead = true; sub?.unsubscribe(); }
      });
      // Otherwise OnDestroyForwarder unsubscribes when the owner's GameObject is destroyed.
      if (dead) sub.unsubscribe();
      else OnDestroyForwarder.on(go, sub.unsubscribe);
      return sub;
    }

    public static ISubscription subscribeForOneEvent<A>(this IObservable<A> o, Act<A> f) {
      ISubscription sub = null;
      var done = false;
      sub = o.subscribe(a => {
        if (done) return;
        // done is set before f runs, so a re-entrant event raised from inside f is dropped.
        done = true;
        sub?.unsubscribe();
        f(a);
      });
      // An event delivered during subscribe, before sub was assigned, has been handled, so the
      // subscription is closed here.
      if (done) sub.unsubscribe();
      return sub;
    }

    public static IObservable<B> map<A, B>(this IObservable<A> o, Fn<A, B> f) =>
      new Observable<B>(obs => o.subscribe(a => obs(f(a))));

    public static IObservable<B> flatMap<A, B>(this IObservable<A> o, Fn<A, IObservable<B>> f) =>
      new Observable<B>(obs => {
        var inner = Subscription.empty;
        // Follows the newest inner stream: each outer event unsubscribes the previous inner stream
        // before subscribing to the new one.
        var outer = o.subscribe(a => { inner.unsubscribe(); inner = f(a).subscribe(obs); });
        // Teardown unsubscribes both the outer stream and the current inner one.
        return new Subscription(() => { outer.unsubscribe(); inner.unsubscribe(); });
      });

    public static IObservable<A> filter<A>(this IObservable<A> o, Fn<A, bool> p) =>
      new Observable<A>(obs => o.subscribe(a => { if (p(a)) obs(a); }));

    public static IObservable<A> join<A>(this IObservable<A> o, IObservable<A> other) => joinAll(new[] { o, other });
    public static IObservable<A> joinAll<A>(this IObservable<A> o, IEnumerable<IObservable<A>> others) =>
      joinAll(new[] { o }.Concat(others));
    public static IObservable<A> joinAll<A>(this IEnumerable<IObservable<A>> all) {
      // The sources are copied once here; each subscriber then subscribes to every source, and
      // teardown unsubscribes them all.
      var list = new List<IObservable<A>>(all);
      return new Observable<A>(obs => {
        var subs = list.ConvertAll(x => x.subscribe(obs));
        return new Subscription(() => subs.ForEach(s => s.unsubscribe()));
      });
    }
    /// <summary>
    /// Merges two streams of different types by mapping both to Unit.
    /// </summary>
    public static IObservable<Unit> joinDiscard<A, B>(this IObservable<A> o, IObservable<B> other) =>
      o.map(_ => F.unit).join(other.map(_ => F.unit));

    /// <summary>Drops an event equal to the previous one.</summary>
    public static IObservable<A> changedValues<A>(this IObservable<A> o) =>
      new Observable<A>(obs => {
        // last is kept per subscriber; the sequence 1, 1, 2, 1 passes 1, 2, 1.
        var last = Option<A>.None;
        return o.subscribe(a => {
          if (last.exists(a)) return;
          last = a.some();
          obs(a);
        });
      });

    /// <summary>Latest values of both, once each has emitted.</summary>
    public static IObservable<Tpl<A, B>> zip<A, B>(this IObservable<A> o, IObservable<B> other) =>
      new Observable<Tpl<A, B>>(obs => {
        // Nothing is emitted until both sides have a value; after that each event pairs with the
        // other side's latest, so a1, b1, a2 gives (a1, b1) then (a2, b1).
        Option<A> la = default;
        Option<B> lb = default;
        var s1 = o.subscribe(a => { la = a.some(); if (lb.isSome) obs(F.t(a, lb.__unsafeGetValue)); });
        var s2 = other.subscribe(b => { lb = b.some(); if (la.isSome) obs(F.t(la.__unsafeGetValue, b)); });
        return new Subscription(() => { s1.unsubscribe(); s2.unsubscribe(); });
      });

    /// <summary>Starts with initial and follows the stream from now on (subscribes at once).</summary>
    public static IRxVal<A> toRxVal<A>(this IObservable<A> o, A initial) {
      var r = new RxRef<A>(initial);
      // Subscribes immediately, so events from now on set r, and RxRef ignores values equal to the
      // current one.
      o.subscribe(a => r.value = a);
      return r;
    }

    sealed class ActObserver<A> : IObserver<A> {
      readonly Act<A> f;
      public ActObserver(Act<A> f) { this.f = f; }
      public void OnNext(A value) => f(value);
      public void OnError(Exception error) { }
      public void OnCompleted() { }
    }
  }

  /// <summary>Runs the registered actions when its GameObject is destroyed.</summary>
  public sealed class OnDestroyForwarder : UnityEngine.MonoBehaviour {
    Action onDestroy;

    internal static void on(UnityEngine.GameObject go, Action a) {
      if (!go) return;
      // The component is added on first use; later calls add their actions to the same component.
      var f = go.GetComponent<OnDestroyForwarder>();
      if (!f) f = go.AddComponent<OnDestroyForwarder>();
      f.onDestroy += a;
    }

    /// <summary>
    /// The delegate is cleared before it is invoked, so each registered action runs once.
    /// </summary>
    public void OnDestroy() { var a = onDestroy; onDestroy = null; a?.Invoke(); }
  }
}
