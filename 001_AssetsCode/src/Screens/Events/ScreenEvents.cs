/*
 * Defines the messages that screens push onto an event stream. These cover navigation (by a built
 * screen object or by a screen name), the back, home, restart, next-level and continue clicks, and
 * the start and end of a level. The click events carry no data and have private constructors, so
 * each one's static instance is the value to send. The level events carry the world and level, and
 * LevelEnded also carries the result fields that the level-finished screen's prepareForShowing
 * takes.
 */
using Assets.Code.Models;
using Assets.Code.Screens.enums;
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code.Screens.Events {
  /// <summary>Pushed by screens, consumed by ScreenController.</summary>
  public abstract class ScreenEvent {}

  /// <summary>
  /// Switches to a screen object that already exists, unlike ScreenEventOpenScreen, which names the
  /// screen.
  /// </summary>
  public sealed class ScreenEventChangeToScreen : ScreenEvent {
    public readonly IUsableScreen screen;
    public ScreenEventChangeToScreen(IUsableScreen screen) { this.screen = screen; }
  }

  /// <summary>Opens the screen joined under that name.</summary>
  public sealed class ScreenEventOpenScreen : ScreenEvent {
    public readonly ScreensEnum screen;
    public ScreenEventOpenScreen(ScreensEnum screen) { this.screen = screen; }
  }

  public sealed class ScreenEventBackClicked : ScreenEvent {
    /// <summary>
    /// The only instance, since the constructor is private; the other click events follow the same
    /// pattern.
    /// </summary>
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

  /// <summary>Starts a level of a world (level select, restart, next level).</summary>
  public sealed class ScreenEventPlayLevel : ScreenEvent {
    public readonly WorldModel world;
    public readonly LevelId level;
    public ScreenEventPlayLevel(WorldModel world, LevelId level) { this.world = world; this.level = level; }
  }

  /// <summary>A level ended (won or lost); the level-finished screen takes over.</summary>
  public sealed class ScreenEventLevelEnded : ScreenEvent {
    public readonly WorldModel world;
    public readonly LevelId level;
    public readonly LevelCompletedData data;
    public readonly Option<AdvancedLevelResult> advancedResult;
    public readonly bool firstPlayExperience;
    public ScreenEventLevelEnded(
      WorldModel world, LevelId level, LevelCompletedData data, Option<AdvancedLevelResult> advancedResult,
      bool firstPlayExperience
    ) {
      this.world = world; this.level = level; this.data = data; this.advancedResult = advancedResult;
      this.firstPlayExperience = firstPlayExperience;
    }
  }
}
