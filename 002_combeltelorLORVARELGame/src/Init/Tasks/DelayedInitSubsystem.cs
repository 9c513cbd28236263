using com.beltelor.LORVARELLib.Concurrent;

namespace com.beltelor.LORVARELGame.Init.Tasks {
  /// <summary>A subsystem whose init waits until the game asks for it.</summary>
  public interface IDelayedInitSubsystem<A> {
    /// <summary>Starts the init, unless it was started before.</summary>
    void tryInit();
    /// <summary>Completes when the init finished.</summary>
    Future<A> future { get; }
  }

  public partial class DelayedInitSubsystem<A> : IDelayedInitSubsystem<A> {
    readonly Act<Promise<A>> init;
    readonly Promise<A> promise;
    bool started;

    public Future<A> future { get; }

    public DelayedInitSubsystem(Act<Promise<A>> init) {
      this.init = init;
      future = Future<A>.async(out promise);
    }

    public void tryInit() {
      if (started) return;
      started = true;
      init(promise);
    }
  }
}
