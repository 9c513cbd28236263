/*
 * Small value types: Unit stands for a result with no information, Tpl is a pair or triple with
 * structural equality, and OneOf is a three-way union tagged by a byte. TplExts converts between a
 * nested pair-plus-third and a flat triple. Equality compares each component with
 * EqualityComparer<T>.Default, and hashing uses HashCode.Combine.
 */
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Functional {
  public readonly partial struct Unit : IEquatable<Unit> {
    /// <summary>
    /// Every Unit equals every other, so all of them share the hash 0.
    /// </summary>
    public bool Equals(Unit other) => true;
    public override bool Equals(object o) => o is Unit;
    public override int GetHashCode() => 0;
    public override string ToString() => "()";
  }

  public readonly partial struct Tpl<A, B> : IEquatable<Tpl<A, B>> {
    public readonly A _1;
    public readonly B _2;
    public Tpl(A _1, B _2) { this._1 = _1; this._2 = _2; }
    public bool Equals(Tpl<A, B> o) => EqualityComparer<A>.Default.Equals(_1, o._1) && EqualityComparer<B>.Default.Equals(_2, o._2);
    public override bool Equals(object o) => o is Tpl<A, B> t && Equals(t);
    public override int GetHashCode() => HashCode.Combine(_1, _2);
    public override string ToString() => $"({_1}, {_2})";
  }

  public readonly partial struct Tpl<A, B, C> : IEquatable<Tpl<A, B, C>> {
    public readonly A _1;
    public readonly B _2;
    public readonly C _3;
    public Tpl(A _1, B _2, C _3) { this._1 = _1; this._2 = _2; this._3 = _3; }
    /// <summary>
    /// Passes the three components to f as separate arguments.
    /// </summary>
    public R ua<R>(Fn<A, B, C, R> f) => f(_1, _2, _3);
    public bool Equals(Tpl<A, B, C> o) =>
      EqualityComparer<A>.Default.Equals(_1, o._1) && EqualityComparer<B>.Default.Equals(_2, o._2) && EqualityComparer<C>.Default.Equals(_3, o._3);
    public override bool Equals(object o) => o is Tpl<A, B, C> t && Equals(t);
    public override int GetHashCode() => HashCode.Combine(_1, _2, _3);
    public override string ToString() => $"({_1}, {_2}, {_3})";
  }

  public static partial class TplExts {
    /// <summary>
    /// ((1, 2), 3) becomes (1, 2, 3); unflatten reverses it.
    /// </summary>
    public static Tpl<A, B, C> flatten<A, B, C>(this Tpl<Tpl<A, B>, C> t) => new Tpl<A, B, C>(t._1._1, t._1._2, t._2);
    public static Tpl<Tpl<A, B>, C> unflatten<A, B, C>(this Tpl<A, B, C> t) => new Tpl<Tpl<A, B>, C>(new Tpl<A, B>(t._1, t._2), t._3);
  }

  /// <summary>Exactly one of three cases; equality compares the case and its value.</summary>
  public readonly partial struct OneOf<A, B, C> : IEquatable<OneOf<A, B, C>> {
    readonly A a;
    readonly B b;
    readonly C c;
    // 0 = A, 1 = B, 2 = C
    internal readonly byte which;

    /// <summary>
    /// Each constructor fills only its own field and sets which; the other two stay default.
    /// </summary>
    public OneOf(A a) { this.a = a; b = default; c = default; which = 0; }
    public OneOf(B b) { a = default; this.b = b; c = default; which = 1; }
    public OneOf(C c) { a = default; b = default; this.c = c; which = 2; }

    public bool isB => which == 1;
    public bool isC => which == 2;

    /// <summary>
    /// Picks the handler by which: 0 calls onA, 1 calls onB, anything else calls onC.
    /// </summary>
    public R fold<R>(Fn<A, R> onA, Fn<B, R> onB, Fn<C, R> onC) => which == 0 ? onA(a) : which == 1 ? onB(b) : onC(c);

    /// <summary>
    /// Tags must match first, so A(x) and B(x) are unequal even when the values are equal.
    /// </summary>
    public bool Equals(OneOf<A, B, C> o) => which == o.which && (which == 0
      ? EqualityComparer<A>.Default.Equals(a, o.a)
      : which == 1 ? EqualityComparer<B>.Default.Equals(b, o.b) : EqualityComparer<C>.Default.Equals(c, o.c));
    public override bool Equals(object o) => o is OneOf<A, B, C> other && Equals(other);
    /// <summary>
    /// fold boxes the held value to object so that it can be hashed together with the tag.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(which, fold<object>(x => x, x => x, x => x));
    public override string ToString() => fold(x => $"A({x})", x => $"B({x})", x => $"C({x})");
  }
}
