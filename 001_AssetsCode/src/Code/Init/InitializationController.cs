using System;
using System.Collections;
using Assets.Code;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Configuration;
using Assets.Code.Screens;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Components.MouseCursor;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELGame.sweet_pricing;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace Code.Init {
  /// <summary>The loading stages, in the order the loader goes through them.</summary>
  public enum InitStageName { StartFetchConfigs, MiscInit, WaitingForConfigs, ParsingGameConfig, InitGame, GC }

  /// <summary>The game's own init, run by the loader once the configs are parsed and the main scene is loaded.</summary>
  public static partial class InitializationController {
    public static IEnumerator init(
      StageReporting<InitStageName> stageReporting, Main main,
      ParseConfigsStage<GameConfigCommon, IImmediateConfig> parseConfigsStage,
      LORVARELAnalytics analytics, LORVARELAnalyticsSettings analyticsSettings, ITiming timing, ILog log,
      Camera canvasCamera, ControllerMouseCursor.Init controllerMouseCursor, IRxRef<bool> controllerMouseCursorInScreens,
      Option<Age> age, IRxVal<bool> dataCollectionAllowed, ScreenController.IgnoreBackClicks ignoreBackPresses,
      Option<SweetPricingInit> sweetPricing, Option<GreedyGamePromotion.Init> ggPromotion,
      Promise<Action> onInitializationFinishedP, Promise<Fn<CurrentScreenInfo>> screenDataP
    ) {
      stageReporting.start(InitStageName.InitGame);
      yield return null;
      screenDataP.complete(() => new CurrentScreenInfo("Main", F.none<string>()));
      onInitializationFinishedP.complete(() => main.canvas.gameObject.SetActive(true));
      stageReporting.finish(InitStageName.InitGame);
    }
  }
}
