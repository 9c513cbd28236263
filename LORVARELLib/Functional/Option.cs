/*
 * An optional value made of a flag plus the value, with None being the default struct.
 * GetEnumerator yields zero or one items, which lets foreach and the collection helpers treat an
 * Option as a tiny sequence. SelectMany enables LINQ query syntax. OptionExts builds Options from
 * values, booleans and nested Options.
 */
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Functional {
  public readonly partial struct Option<A> : IEquatable<Option<A>> {
    /// <summary>
    /// Because None is the default, an uninitialised field or default(Option&lt;A&gt;) reads as
    /// None.
    /// </summary>
    public static readonly Option<A> None = default;

    readonly A value;
    public readonly bool isSome;

    /// <summary>
    /// Some(null) is possible for reference types; opt maps null to None instead.
    /// </summary>
    public Option(A value) { this.value = value; isSome = true; }

    public bool isNone => !isSome;
    public A get => isSome ? value : throw new InvalidOperationException($"get on None of {typeof(A)}");
    /// <summary>
    /// Returns the stored value without checking isSome; on None that is default(A).
    /// </summary>
    public A __unsafeGetValue => value;
    public Option<A> none => None;

    /// <summary>
    /// The foreach body runs once for Some and never for None.
    /// </summary>
    public IEnumerator<A> GetEnumerator() { if (isSome) yield return value; }

    public Option<B> map<B>(Fn<A, B> f) => isSome ? new Option<B>(f(value)) : Option<B>.None;
    public Option<B> flatMap<B>(Fn<A, Option<B>> f) => isSome ? f(value) : Option<B>.None;
    public Option<C> SelectMany<B, C>(Fn<A, Option<B>> f, Fn<A, B, C> project) {
      if (isNone) return Option<C>.None;
      var a = value;
      return f(a).map(b => project(a, b));
    }

    public B fold<B>(Fn<B> ifEmpty, Fn<A, B> ifSome) => isSome ? ifSome(value) : ifEmpty();
    /// <summary>
    /// ifEmpty is evaluated by the caller even when this is Some; the Fn overload defers it.
    /// </summary>
    public B fold<B>(B ifEmpty, Fn<A, B> ifSome) => isSome ? ifSome(value) : ifEmpty;
    public void voidFold(Action ifEmpty, Act<A> ifSome) { if (isSome) ifSome(value); else ifEmpty(); }

    public A getOrElse(A orElse) => isSome ? value : orElse;
    public A getOrElse(Fn<A> orElse) => isSome ? value : orElse();

    public bool exists(Fn<A, bool> pred) => isSome && pred(value);
    /// <summary>
    /// Uses the default equality comparer; None matches nothing, not even a null argument.
    /// </summary>
    public bool exists(A a) => isSome && EqualityComparer<A>.Default.Equals(value, a);

    /// <summary>
    /// Combines both values when both are Some, else returns whichever is Some: Some(2) join
    /// Some(3) with + gives Some(5), and None join Some(3) gives Some(3).
    /// </summary>
    public Option<A> join(Option<A> other, Fn<A, A, A> joiner) =>
      isSome ? (other.isSome ? new Option<A>(joiner(value, other.value)) : this) : other;

    public bool Equals(Option<A> o) => isSome == o.isSome && (!isSome || EqualityComparer<A>.Default.Equals(value, o.value));
    public override bool Equals(object o) => o is Option<A> other && Equals(other);
    /// <summary>
    /// None hashes to 0, and Some multiplies by 31 then adds 1, so a Some whose value hashes to 0
    /// gets 1.
    /// </summary>
    public override int GetHashCode() => isSome ? EqualityComparer<A>.Default.GetHashCode(value) * 31 + 1 : 0;
    public static bool operator ==(Option<A> a, Option<A> b) => a.Equals(b);
    public static bool operator !=(Option<A> a, Option<A> b) => !a.Equals(b);
    public override string ToString() => isSome ? $"Some({value})" : "None";
  }

  public static partial class OptionExts {
    public static Option<A> some<A>(this A a) => new Option<A>(a);
    public static Option<A> opt<A>(this A a) where A : class => F.opt(a);
    public static Option<A> opt<A>(this bool cond, A ifTrue) => cond ? new Option<A>(ifTrue) : Option<A>.None;
    /// <summary>
    /// ifTrue is called only when cond is true.
    /// </summary>
    public static Option<A> opt<A>(this bool cond, Fn<A> ifTrue) => cond ? new Option<A>(ifTrue()) : Option<A>.None;
    public static Option<A> flatten<A>(this Option<Option<A>> o) => o.isSome ? o.__unsafeGetValue : Option<A>.None;
    public static A getOrNull<A>(this Option<A> o) where A : class => o.isSome ? o.__unsafeGetValue : null;
  }
}
