namespace Assets.Code.Screens.Events {
  /// <summary>Pushed by screens, consumed by ScreenController.</summary>
  public abstract class ScreenEvent {}

  public sealed class ScreenEventChangeToScreen : ScreenEvent {
    public readonly IUsableScreen screen;
    public ScreenEventChangeToScreen(IUsableScreen screen) { this.screen = screen; }
  }

  public sealed class ScreenEventBackClicked : ScreenEvent {
    public static readonly ScreenEventBackClicked default_ = new ScreenEventBackClicked();
    ScreenEventBackClicked() {}
  }

  public sealed class ScreenEventHomeClicked : ScreenEvent {
    public static readonly ScreenEventHomeClicked instance = new ScreenEventHomeClicked();
    ScreenEventHomeClicked() {}
  }

  public sealed class ScreenEventRestartClicked : ScreenEvent {
    public static readonly ScreenEventRestartClicked instance = new ScreenEventRestartClicked();
    ScreenEventRestartClicked() {}
  }

  public sealed class ScreenEventNextLevelClicked : ScreenEvent {
    public static readonly ScreenEventNextLevelClicked instance = new ScreenEventNextLevelClicked();
    ScreenEventNextLevelClicked() {}
  }

  /// <summary>Sent on the first-play continue.</summary>
  public sealed class ScreenEventContinueClicked : ScreenEvent {
    public static readonly ScreenEventContinueClicked instance = new ScreenEventContinueClicked();
    ScreenEventContinueClicked() {}
  }
}
