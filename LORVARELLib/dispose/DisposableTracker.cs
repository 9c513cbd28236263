/*
 * Collects disposables and disposes them all together.
 */
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.dispose {
  /// <summary>Disposes everything it tracks when disposed.</summary>
  public sealed partial class DisposableTracker : IDisposable {
    readonly List<IDisposable> tracked = new List<IDisposable>();

    public void track(IDisposable d) => tracked.Add(d);

    public void Dispose() {
      // Copying and clearing first means a Dispose that tracks something new doesn't change the
      // list being looped over.
      var all = tracked.ToArray();
      tracked.Clear();
      foreach (var d in all) d.Dispose();
    }
  }
}
