using System.Threading;
using com.beltelor.LORVARELLib.Threading;

namespace com.beltelor.LORVARELLib.Threads {
  public static partial class OnMainThread {
    // Touching the loop here makes sure it exists; the first use is expected on the main thread.
    static OnMainThread() { var _ = MainLoop.instance; }

    // Reading the loop first re-creates it (on this thread) when the world it lived in is gone.
    public static bool isMainThread { get { var _ = MainLoop.instance; return Thread.CurrentThread == MainLoop.mainThread; } }

    /// <summary>
    /// Runs a at once when called on the main thread, otherwise queues it for the next frame; with
    /// waitTillExecuted the calling thread blocks until a has run.
    /// </summary>
    public static void run(Action a, bool waitTillExecuted = false) {
      if (isMainThread) { a(); return; }
      if (!waitTillExecuted) { MainLoop.queue.Enqueue(a); return; }
      using (var done = new ManualResetEventSlim()) {
        Exception error = null;
        MainLoop.queue.Enqueue(() => {
          try { a(); }
          catch (Exception e) { error = e; }
          finally { done.Set(); }
        });
        done.Wait();
        if (error != null) throw new Exception("Error while running on the main thread", error);
      }
    }
  }
}
