using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace com.beltelor.LORVARELLib.Data {
  public sealed partial class Ref<A> {
    public A value { get; set; }
    public Ref(A value) { this.value = value; }
    public override string ToString() => $"Ref({value})";
  }

  public static partial class Ref {
    public static Ref<A> a<A>(A initial) => new Ref<A>(initial);
  }

  /// <summary>Integers from..to, both inclusive.</summary>
  public readonly partial struct Range {
    public readonly int from, to;
    public Range(int from, int to) { this.from = from; this.to = to; }
    public override string ToString() => $"[{from}..{to}]";
  }

  /// <summary>Immutable xorshift random number generator; each draw gives the next state through ref.</summary>
  public readonly partial struct Rng {
    readonly ulong seed;
    public Rng(ulong seed) { this.seed = seed == 0 ? 0x9E3779B97F4A7C15UL : seed; }

    public static Rng now => new Rng((ulong) DateTime.Now.Ticks);

    ulong next {
      get {
        var x = seed;
        x ^= x << 13; x ^= x >> 7; x ^= x << 17;
        return x;
      }
    }

    public int nextIntInRange(Range range, ref Rng rng) {
      if (range.to < range.from) throw new ArgumentException($"Empty range {range}");
      var n = next;
      var result = range.from + (int) (n % (ulong) ((long) range.to - range.from + 1));
      rng = new Rng(n);
      return result;
    }
  }

  public readonly partial struct Point2D : IEquatable<Point2D> {
    public readonly int x, y;
    public Point2D(int x, int y) { this.x = x; this.y = y; }
    public bool Equals(Point2D o) => x == o.x && y == o.y;
    public override bool Equals(object o) => o is Point2D p && Equals(p);
    public override int GetHashCode() => HashCode.Combine(x, y);
    public static bool operator ==(Point2D a, Point2D b) => a.Equals(b);
    public static bool operator !=(Point2D a, Point2D b) => !a.Equals(b);
    public override string ToString() => $"({x}, {y})";
  }

  public readonly partial struct Size {
    public readonly int width, height;
    public Size(int width, int height) { this.width = width; this.height = height; }
    public override string ToString() => $"{width}x{height}";
  }

  public readonly partial struct ErrorMsg {
    public readonly string s;
    public ErrorMsg(string s) { this.s = s; }
    public override string ToString() => $"ErrorMsg({s})";
  }

  [Serializable]
  public partial struct Url {
    [SerializeField] string _url;
    public Url(string url) { _url = url; }
    public static explicit operator string(Url u) => u._url;
    public override string ToString() => _url;
  }

  /// <summary>A scene referenced by name, set in the inspector.</summary>
  [Serializable]
  public partial class RuntimeSceneRef {
    public string sceneName;
    public override string ToString() => $"{GetType().Name}({sceneName})";
  }

  /// <summary>A scene whose root holds a component of type A, which load hands back.</summary>
  [Serializable]
  public partial class RuntimeSceneRefWithComponent<A> : RuntimeSceneRef where A : Component {
    public Future<A> load(LoadSceneMode mode) => Future<A>.async(p => ASync.StartCoroutine(loadScene(mode, p)));

    System.Collections.IEnumerator loadScene(LoadSceneMode mode, Promise<A> p) {
      yield return SceneManager.LoadSceneAsync(sceneName, mode);
      A a = null;
      foreach (var root in SceneManager.GetSceneByName(sceneName).GetRootGameObjects())
        if (a = root.GetComponentInChildren<A>(true)) break;
      if (a) p.complete(a);
      else Log.@default.error($"Scene '{sceneName}' has no {typeof(A).Name}");
    }
  }
}
