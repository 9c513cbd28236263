using Assets.Code.Models;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Forwarded;
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code.Screens {
  public partial class ScreenController {
    Option<ScreenEventLevelEnded> lastLevel;

    /// <summary>A level's end shows the level-finished screen; its restart, next and continue buttons act here.</summary>
    bool onLevelFinishedEvent(ScreenEvent e) {
      switch (e) {
        case ScreenEventLevelEnded l when screens.TryGetValue(ScreensEnum.LevelFinished, out var s):
          lastLevel = l.some();
          if (l.data.won) l.world.completed(l.level, l.data.stars);
          var screen = (LevelFinishedScreenBase.Init) s;
          if (screen is LevelFinishedScreen.Init withWorld) withWorld.world = l.world.binding;
          screen.prepareForShowing(l.level, l.data, l.advancedResult, l.firstPlayExperience);
          show(screen, false);
          return true;
        case ScreenEventRestartClicked _: playLevel(0); return true;
        case ScreenEventNextLevelClicked _ when lastLevel.exists(l => l.level.index + 1 < l.world.binding.levels.Length):
          playLevel(1);
          return true;
        // After the last level, and after a first play, the world's level select.
        case ScreenEventNextLevelClicked _:
        case ScreenEventContinueClicked _: toLevelSelect(); return true;
        default: return false;
      }
    }

    /// <summary>Starts the level as its level button does; with no fuel left the level select shows.</summary>
    void playLevel(int offset) {
      foreach (var l in lastLevel)
        if (!((LevelSelectBinding.Init) screens[ScreensEnum.LevelSelect]).play(l.world, new LevelId(l.level.index + offset)))
          toLevelSelect();
    }

    /// <summary>The level select that started the level leaves the back history, so back goes where it went from there.</summary>
    void toLevelSelect() {
      if (history.Count > 0 && screens.TryGetValue(ScreensEnum.LevelSelect, out var select) && history.Peek() == select) history.Pop();
      open(ScreensEnum.LevelSelect, false);
    }
  }
}
