/*
 * Values that change over time. RxRef stores a value plus a Subject of changes, and subscribing
 * replays the current value and then follows the Subject. DerivedRxVal, built by map and zip,
 * recomputes its value from its sources on every read. On subscription it subscribes to the
 * sources and forwards only values that differ from the last one it sent. FutureRxExts turns a
 * Future into an RxVal that goes from None to Some when the future completes.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Reactive {
  /// <summary>A value that changes over time. Subscribers get the current value at once, then every change.</summary>
  public partial interface IRxVal<A> : IObservable<A> {
    A value { get; }
  }

  public partial interface IRxRef<A> : IRxVal<A> {
    new A value { get; set; }
  }

  /// <summary>Setting a value equal to the current one emits nothing.</summary>
  public partial class RxRef<A> : Observable<A>, IRxRef<A> {
    readonly Subject<A> changes = new Subject<A>();
    A _value;

    public RxRef(A initial) { _value = initial; }

    public A value {
      get => _value;
      set {
        // Equality is checked before storing, so assigning an equal value again notifies no one.
        if (EqualityComparer<A>.Default.Equals(_value, value)) return;
        _value = value;
        changes.push(value);
      }
    }

    public override ISubscription subscribe(Act<A> f) {
      // The current value goes to f synchronously, before f is added to the change Subject.
      f(_value);
      return changes.subscribe(f);
    }

    public override string ToString() => $"RxRef({_value})";
  }

  public static partial class RxRef {
    public static IRxRef<A> a<A>(A initial) => new RxRef<A>(initial);
  }

  /// <summary>A value computed from other values on every read; subscribers only see changes.</summary>
  sealed class DerivedRxVal<A> : Observable<A>, IRxVal<A> {
    readonly Fn<A> get;
    readonly Fn<Act<A>, ISubscription> subscribeSources;

    public DerivedRxVal(Fn<A> get, Fn<Act<A>, ISubscription> subscribeSources) {
      this.get = get;
      this.subscribeSources = subscribeSources;
    }

    /// <summary>
    /// Nothing is cached: each read calls get, which reads the sources.
    /// </summary>
    public A value => get();

    public override ISubscription subscribe(Act<A> f) {
      // last is kept per subscriber, so its first value passes and later repeats are dropped.
      var last = Option<A>.None;
      return subscribeSources(a => {
        if (last.exists(a)) return;
        last = a.some();
        f(a);
      });
    }

    public override string ToString() => $"RxVal({value})";
  }

  public static partial class RxVal {
    public static IRxVal<A> a<A>(A value) => new RxRef<A>(value);
    public static IRxVal<A> cached<A>(A value) => new RxRef<A>(value);
  }

  public static partial class RxValExts {
    /// <summary>
    /// Reading recomputes f from rx's current value; subscribers get f of each source emission,
    /// with repeats dropped by DerivedRxVal.
    /// </summary>
    public static IRxVal<B> map<A, B>(this IRxVal<A> rx, Fn<A, B> f) =>
      new DerivedRxVal<B>(() => f(rx.value), obs => rx.subscribe(a => obs(f(a))));

    public static IRxVal<Tpl<A, B>> zip<A, B>(this IRxVal<A> ra, IRxVal<B> rb) =>
      new DerivedRxVal<Tpl<A, B>>(() => F.t(ra.value, rb.value), obs => {
        // If ra replays its current value during subscribe, ready drops that event; rb's replay
        // then sends the first pair, so the subscriber starts with one (a, b) instead of two.
        var ready = false;
        var s1 = ra.subscribe(a => { if (ready) obs(F.t(a, rb.value)); });
        var s2 = rb.subscribe(b => obs(F.t(ra.value, b)));
        ready = true;
        return new Subscription(() => { s1.unsubscribe(); s2.unsubscribe(); });
      });

    /// <summary>
    /// Two pairwise zips build ((a, b), c), and map flattens it to (a, b, c).
    /// </summary>
    public static IRxVal<Tpl<A, B, C>> zip<A, B, C>(this IRxVal<A> ra, IRxVal<B> rb, IRxVal<C> rc) =>
      ra.zip(rb).zip(rc).map(t => F.t(t._1._1, t._1._2, t._2));
  }

  public static partial class FutureRxExts {
    /// <summary>None until the future completes, then Some of its value.</summary>
    public static IRxVal<Option<A>> toRxVal<A>(this Future<A> f) {
      var r = new RxRef<Option<A>>(Option<A>.None);
      // Completion sets value to Some(a), which notifies subscribers; until then value stays None.
      f.onComplete(a => r.value = a.some());
      return r;
    }
  }
}
