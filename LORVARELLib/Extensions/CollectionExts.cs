/*
 * Extension methods over lists, arrays, dictionaries and sequences that give an Option instead of
 * throwing on a missing index, key or empty list, map arrays eagerly, and build display strings.
 * collect and collectFirst flatten Option results by enumerating each Option as a sequence of zero
 * or one items. The only shared state is the single Random instance, which every draw locks.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Extensions {
  public static partial class CollectionExts {
    static readonly Random random_ = new Random();

    /// <summary>
    /// Both bounds are checked, so a negative index or one equal to Count gives None; for a list of
    /// 3, only indexes 0 to 2 give Some.
    /// </summary>
    public static Option<A> get<A>(this IList<A> list, int index) =>
      index >= 0 && index < list.Count ? list[index].some() : Option<A>.None;
    public static Option<V> get<K, V>(this IDictionary<K, V> dict, K key) =>
      dict.TryGetValue(key, out var v) ? v.some() : Option<V>.None;
    public static Option<A> random<A>(this IList<A> list) {
      if (list.Count == 0) return Option<A>.None;
      int i;
      // System.Random is not thread-safe, so each draw takes the lock on the shared instance; the
      // index falls in 0 to Count - 1.
      lock (random_) i = random_.Next(list.Count);
      return list[i].some();
    }

    public static B[] map<A, B>(this A[] arr, Fn<A, B> f) {
      var r = new B[arr.Length];
      for (var i = 0; i < arr.Length; i++) r[i] = f(arr[i]);
      return r;
    }
    public static ImmutableArray<B> map<A, B>(this ImmutableArray<A> arr, Fn<A, B> f) {
      // Capacity is set to the source length because MoveToImmutable throws unless Count equals
      // Capacity.
      var b = ImmutableArray.CreateBuilder<B>(arr.Length);
      foreach (var a in arr) b.Add(f(a));
      return b.MoveToImmutable();
    }

    public static IEnumerable<B> collect<A, B>(this IEnumerable<A> e, Fn<A, Option<B>> f) {
      // The inner foreach uses Option's enumerator, so None adds nothing and Some adds its one
      // value.
      foreach (var a in e) foreach (var b in f(a)) yield return b;
    }
    public static Option<B> collectFirst<A, B>(this IEnumerable<A> e, Fn<A, Option<B>> f) {
      // Stops at the first Some, so f is not called on later elements.
      foreach (var a in e) { var o = f(a); if (o.isSome) return o; }
      return Option<B>.None;
    }

    public static string mkString<A>(this IEnumerable<A> e, string separator) => string.Join(separator, e.Select(a => a.s()));
    public static string mkStringEnum<A>(this IEnumerable<A> e, string separator, string start, string end) =>
      start + e.mkString(separator) + end;
    /// <summary>
    /// A null sequence prints as "null"; otherwise the items are joined by ", " inside square
    /// brackets.
    /// </summary>
    public static string asDebugString<A>(this IEnumerable<A> e) =>
      e == null ? "null" : e.mkStringEnum(", ", "[", "]");

    public static void forEach<A>(this IEnumerable<A> e, Act<A> f) { foreach (var a in e) f(a); }

    /// <summary>Any without allocating an enumerator.</summary>
    public static bool anyGCFree<A>(this IList<A> list, Fn<A, bool> pred) {
      for (var i = 0; i < list.Count; i++) if (pred(list[i])) return true;
      return false;
    }

    public static bool nonEmpty<A>(this IReadOnlyCollection<A> c) => c.Count > 0;

    public static Dictionary<K, V> addOptAnd<K, V>(this Dictionary<K, V> d, K key, Option<V> value) {
      // Adds only when value is Some, and Dictionary.Add throws if the key is already present; the
      // same dictionary is returned for chaining.
      foreach (var v in value) d.Add(key, v);
      return d;
    }

    /// <summary>The valid indexes of the array.</summary>
    public static Data.Range indexRange<A>(this ImmutableArray<A> a) => new Data.Range(0, a.Length - 1);
  }
}
