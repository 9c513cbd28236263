/*
 * A value computed once from a factory on first read, together with the F helpers that build
 * Options, Eithers, tuples, lazy values and Try results. LazyVal creates its Future at
 * construction and completes the matching promise the first time get runs create. asFuture lets
 * callers wait for the value without forcing it.
 */
using com.beltelor.LORVARELLib.Concurrent;

namespace com.beltelor.LORVARELLib.Functional {
  /// <summary>Computes its value once, on the first get/getM.</summary>
  public partial class LazyVal<A> {
    readonly Fn<A> create;
    A value;
    Promise<A> promise;
    readonly Future<A> future;
    public bool initialized { get; private set; }

    public LazyVal(Fn<A> create) {
      this.create = create;
      // The out parameter hands back the promise that completes this future.
      future = Future<A>.async(out promise);
    }

    public A get {
      get {
        if (!initialized) {
          // If create throws, initialized stays false and the next read calls create again.
          value = create();
          initialized = true;
          promise.complete(value);
        }
        return value;
      }
    }

    public A getM() => get;
    /// <summary>
    /// The mapped value is itself lazy: reading it forces this one, then applies f once.
    /// </summary>
    public LazyVal<B> map<B>(Fn<A, B> f) => new LazyVal<B>(() => f(get));
    /// <summary>Completes once someone forces the value; does not force it.</summary>
    public Future<A> asFuture() => future;
    public override string ToString() => initialized ? $"LazyVal({value})" : "LazyVal(<not initialized>)";
  }

  public static partial class F {
    public static Option<A> some<A>(A a) => new Option<A>(a);
    public static Option<A> none<A>() => Option<A>.None;
    public static Option<A> opt<A>(A a) where A : class =>
      a == null || (a is UnityEngine.Object o && !o) ? Option<A>.None : new Option<A>(a);
    public static Either<A, B> left<A, B>(A a) => new Either<A, B>(a);
    public static Either<A, B> right<A, B>(B b) => new Either<A, B>(b);
    public static Tpl<A, B> t<A, B>(A a, B b) => new Tpl<A, B>(a, b);
    public static Tpl<A, B, C> t<A, B, C>(A a, B b, C c) => new Tpl<A, B, C>(a, b, c);
    public static readonly Unit unit = new Unit();
    public static LazyVal<A> lazy<A>(Fn<A> f) => new LazyVal<A>(f);
    public static Try<A> doTry<A>(Fn<A> f) {
      // Exceptions from f become a failed Try instead of propagating.
      try { return new Try<A>(f()); }
      catch (Exception e) { return new Try<A>(e); }
    }
    public static readonly IDisposable emptyDisposable = new EmptyDisposable();
    /// <summary>
    /// Because the return type is free, a throw can stand where an expression of type A is needed,
    /// such as in a ternary.
    /// </summary>
    public static A throws<A>(Exception e) => throw e;

    sealed class EmptyDisposable : IDisposable { public void Dispose() { } }
  }
}
