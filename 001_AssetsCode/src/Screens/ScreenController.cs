/*
 * Keeps screens by their ScreensEnum, shows one at a time and keeps a back stack of screens that
 * were left. Every screen event goes to onEvent, where the first matching case wins. That order
 * matters: the play-screen back case must stay above the general back case, and anything else is
 * tried by the level-finished handling before being logged. show disables the current screen, then
 * either disposes and unloads it if it is ephemeral or pushes it onto the history. It then enters
 * the new screen and reports a screen view.
 */
using System.Collections.Generic;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.Screens {
  /// <summary>Shows one screen at a time and moves between them on the screen events.</summary>
  public partial class ScreenController {
    /// <summary>While it returns true, back presses are ignored.</summary>
    public delegate bool IgnoreBackClicks();

    readonly Dictionary<ScreensEnum, IUsableScreen> screens = new Dictionary<ScreensEnum, IUsableScreen>();
    readonly Stack<IUsableScreen> history = new Stack<IUsableScreen>();
    readonly IgnoreBackClicks ignoreBackClicks;
    readonly LORVARELAnalytics analytics;
    readonly ILog log;
    public Option<IUsableScreen> current { get; private set; }

    public ScreenController(
      IObservable<ScreenEvent> events, IgnoreBackClicks ignoreBackClicks, LORVARELAnalytics analytics, ILog log
    ) {
      this.ignoreBackClicks = ignoreBackClicks;
      this.analytics = analytics;
      this.log = log;
      events.subscribe(onEvent);
    }

    /// <summary>Joins a screen under its ScreensEnum; it stays hidden until opened.</summary>
    public void add(DefaultScreen screen) {
      // A second screen with the same ScreensEnum replaces the first.
      screens[screen.screen] = screen;
      screen.disable();
    }

    /// <summary>
    /// Reports "None" before any screen has been shown.
    /// </summary>
    public CurrentScreenInfo screenInfo => new CurrentScreenInfo(current.fold("None", name), F.none<string>());

    static string name(IUsableScreen s) => s is DefaultScreen d ? d.analyticsScreenName() : s.GetType().Name;

    void onEvent(ScreenEvent e) {
      switch (e) {
        case ScreenEventChangeToScreen c: show(c.screen, true); break;
        case ScreenEventOpenScreen o: open(o.screen); break;
        case ScreenEventBackClicked _ when current.exists(s => s is PlayScreen.Init):
          // On the play screen, back goes to the play UI and never to the history.
          if (!ignoreBackClicks()) ((PlayScreen.Init) current.get).handleBack();
          break;
        case ScreenEventPlayLevel p:
          if (screens.TryGetValue(ScreensEnum.Play, out var play)) ((PlayScreen.Init) play).prepare(p.world, p.level);
          // From the level-finished screen (restart, next), back still leads to the screen that started the first level.
          open(ScreensEnum.Play, !current.exists(s => s is Forwarded.LevelFinishedScreenBase.Init));
          break;
        case ScreenEventBackClicked _:
          // With an empty history, back does nothing.
          if (!ignoreBackClicks() && history.Count > 0) show(history.Pop(), false);
          break;
        // Home drops the whole history, so pressing back on the start screen then does nothing.
        case ScreenEventHomeClicked _: history.Clear(); open(ScreensEnum.Start, false); break;
        case ScreenEvent _ when onLevelFinishedEvent(e): break;
        default: log.info($"{nameof(ScreenController)}: nothing handles {e.GetType().Name}"); break;
      }
    }

    public void open(ScreensEnum screen, bool remember = true) {
      if (screens.TryGetValue(screen, out var s)) show(s, remember);
      else log.info($"{nameof(ScreenController)}: screen {screen} isn't there");
    }

    /// <summary>A left ephemeral screen is disposed and its scene unloaded; others are remembered for back.</summary>
    void show(IUsableScreen screen, bool remember) {
      // current is an Option, so on the first show there is nothing to leave.
      foreach (var left in current) {
        left.disable();
        if (left is IEphemeralScreen) {
          (left as System.IDisposable)?.Dispose();
          // The scene unload is started but not awaited.
          foreach (var scene in left.associatedScene) SceneManager.UnloadSceneAsync(scene.sceneRef.sceneName);
        }
        else if (remember) history.Push(left);
      }
      current = screen.some();
      screen.onEnter();
      analytics.report(new AE_ScreenView(name(screen)));
      if (log.isInfo()) log.info($"{nameof(ScreenController)}: showing {name(screen)}");
    }
  }
}
