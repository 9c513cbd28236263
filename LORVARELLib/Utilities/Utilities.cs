using System.Collections.Generic;
using System.Diagnostics;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Utilities {
  public partial interface ITiming {
    void openScope(string scope);
    void closeScope();
  }

  /// <summary>Measures nested scopes in real time; closing a scope reports its path and duration.</summary>
  public sealed partial class Timing : ITiming {
    public readonly struct ScopeData {
      /// <summary>Names of the open scopes joined by "/", e.g. "root/signals".</summary>
      public readonly string scope;
      public readonly Duration duration;
      public ScopeData(string scope, Duration duration) { this.scope = scope; this.duration = duration; }
      public string durationStr => $"{duration.millis}ms";
      public override string ToString() => $"{scope}: {durationStr}";
    }

    readonly Act<ScopeData> onScopeClosed;
    readonly Stopwatch clock = Stopwatch.StartNew();
    readonly List<(string name, long startMs)> scopes = new List<(string, long)>();

    public Timing(Act<ScopeData> onScopeClosed) { this.onScopeClosed = onScopeClosed; }

    public void openScope(string scope) => scopes.Add((scope, clock.ElapsedMilliseconds));

    public void closeScope() {
      if (scopes.Count == 0) throw new InvalidOperationException("No open timing scope to close");
      var path = string.Join("/", scopes.ConvertAll(s => s.name));
      var last = scopes[scopes.Count - 1];
      scopes.RemoveAt(scopes.Count - 1);
      onScopeClosed(new ScopeData(path, new Duration((int) (clock.ElapsedMilliseconds - last.startMs))));
    }
  }

  public static partial class EnumUtils {
    public static IEnumerable<A> GetValues<A>() where A : struct, Enum => (A[]) Enum.GetValues(typeof(A));
  }

  public static partial class EditorUtils {
    /// <summary>Records an undo step for editor changes; outside the Unity editor there is nothing to record.</summary>
    public static void recordEditorChanges(UnityEngine.Object o, string undoName) { }
  }

  /// <summary>While active, multiplies Time.timeScale by its multiplier, together with all other active ones.</summary>
  public sealed partial class TimeScaleMultiplier {
    static readonly List<TimeScaleMultiplier> actives = new List<TimeScaleMultiplier>();

    public readonly float multiplier;
    TimeScaleMultiplier(float multiplier) { this.multiplier = multiplier; }
    public static TimeScaleMultiplier a(float multiplier) => new TimeScaleMultiplier(multiplier);

    public bool active {
      get => actives.Contains(this);
      set {
        if (value == active) return;
        if (value) actives.Add(this); else actives.Remove(this);
        var scale = 1f;
        foreach (var m in actives) scale *= m.multiplier;
        Time.timeScale = scale;
      }
    }
  }
}
