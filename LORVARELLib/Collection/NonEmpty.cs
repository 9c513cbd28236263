/*
 * Wraps a collection in NonEmpty only after checking that it has an element. Because the
 * constructor is internal, other assemblies cannot skip that check.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Collection {
  /// <summary>A collection known to hold at least one element.</summary>
  public readonly partial struct NonEmpty<A> {
    public readonly A a;
    internal NonEmpty(A a) { this.a = a; }
    public override string ToString() => $"NonEmpty({a})";
  }

  public static partial class NonEmpty {
    /// <summary>
    /// IsDefaultOrEmpty also rejects a default, uninitialized array, which gives None just like an
    /// empty one.
    /// </summary>
    public static Option<NonEmpty<ImmutableArray<A>>> toNonEmpty<A>(this ImmutableArray<A> a) =>
      !a.IsDefaultOrEmpty ? new NonEmpty<ImmutableArray<A>>(a).some() : Option<NonEmpty<ImmutableArray<A>>>.None;
    public static Option<NonEmpty<ImmutableList<A>>> toNonEmpty<A>(this ImmutableList<A> a) =>
      a.Count > 0 ? new NonEmpty<ImmutableList<A>>(a).some() : Option<NonEmpty<ImmutableList<A>>>.None;
  }
}
