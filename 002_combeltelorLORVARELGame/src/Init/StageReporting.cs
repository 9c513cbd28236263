namespace com.beltelor.LORVARELGame.Init {
  /// <summary>Tells the given handlers when each init stage starts and finishes.</summary>
  public partial class StageReporting<A> {
    readonly Act<A> onStart, onFinish;
    public StageReporting(Act<A> onStart, Act<A> onFinish) { this.onStart = onStart; this.onFinish = onFinish; }
    public void start(A stage) => onStart(stage);
    public void finish(A stage) => onFinish(stage);
  }
}
