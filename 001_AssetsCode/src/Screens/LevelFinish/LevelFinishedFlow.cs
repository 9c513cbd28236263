using Assets.Code;
using Assets.Code.Configuration;
using Assets.Code.Models;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Forwarded;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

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

namespace Code.Init {
  public static partial class InitializationController {
    /// <summary>Creates Main's level-finished variant and answers its interstitial, rate-us and new-car requests.</summary>
    static LevelFinishedScreenBase.Init levelFinished(
      Main main, IObserver<ScreenEvent> events, ParseConfigsStage<GameConfigCommon, IImmediateConfig> configs,
      LORVARELAnalytics analytics, GameCoinsModel coins, Future<LORVARELAds> adsF, WorldModel world
    ) {
      var screen = main.levelFinished.createScreen(
        events, world, (IGameSpecificConfig) configs.immediateConfigs.game, configs.immediateConfigs.gameCommon, analytics,
        coins.some(), main.watchAdToGetMoreCoinsSound.value, adsF
      );
      screen.showInterstitial.subscribe(_ => { foreach (var ads in adsF.value) ads.showInterstitial(screen.analyticsScreenName()); });
      screen.showRateUs.subscribe(_ => main.rateUs.show());
      screen.selectNewCar.subscribe(car => PlayerPrefs.SetString("selected_car", car.name));
      return screen;
    }
  }
}

namespace Assets.Code {
  /// <summary>The rate-us dialog; hidden until asked for.</summary>
  public partial class RateUsBinding : MonoBehaviour {
    public UIClickForwarder rate, later;
    bool joined;

    public void init() => gameObject.SetActive(false);

    /// <summary>Opens the dialog unless the player has rated: rate opens the store page, later closes it.</summary>
    public void show() {
      var rated = PrefVal.player.boolean("rate_us_rated", false);
      if (rated.value) return;
      if (!joined) {
        joined = true;
        rate.onClick.subscribe(_ => {
          rated.value = true;
          Application.OpenURL($"market://details?id={Application.identifier}");
          gameObject.SetActive(false);
        });
        later.onClick.subscribe(_ => gameObject.SetActive(false));
      }
      gameObject.SetActive(true);
    }
  }
}
