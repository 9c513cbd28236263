using System;
using System.Collections;
using System.Collections.Immutable;
using Assets.Code;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Configuration;
using Assets.Code.Init;
using Assets.Code.Models;
using Assets.Code.MiniGames;
using Assets.Code.Screens;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.Forwarded;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.cfg;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Components.MouseCursor;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELGame.Init.Tasks;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.sweet_pricing;
using com.beltelor.LORVARELLib.Collection;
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
      // The ads are made from the LORVARELConfig once its subsystem is initialised (at load or at a later level load).
      var lorvarelCfg = parseConfigsStage.lorvarelCfgSubsystem;
      var adsSubsystem = new DelayedInitSubsystem<LORVARELAds>(p => {
        lorvarelCfg.tryInit();
        lorvarelCfg.future.onComplete(cfg => p.complete(LORVARELAds_.create(
          cfg, analytics, new AdTargetingData(age, F.none<Gender>()), timing.some(), somethingEverPurchased: false
        )));
      });
      var adsF = initAds(new AdsInitPartArgs(
        new OfferwallButtonPositions(), adsSubsystem, analytics, parseConfigsStage.immediateConfigs.gameCommon, ggPromotion
      ), lorvarelCfg, log);

      var events = new Subject<ScreenEvent>();
      var loading = new LoadingCoverBinding.Init(main.loadingCover);
      var dialogFactory = new DialogFactory(main.shortInfoDialog, main.canvas.transform);
      var screens = new ScreenController(events, ignoreBackPresses, analytics, log);
      // The device's back key (Escape) goes back.
      Observable.everyFrame.subscribeWhileAlive(main.gameObject, _ => { if (Input.GetKeyDown(KeyCode.Escape)) events.push(ScreenEventBackClicked.default_); });
      // The store and its buy-whole-game product; the stand-in answers unpaid.
      ITLPSupportedIAB store = new StandInIAB();
      var allContent = new SubscriptionIAP("all_content");
      // Screens: a binding field on Main and one line here each.
      screens.add(new StartScreenBinding.Init(main.startScreen, events));
      var coins = new GameCoinsModel();
      var play = new PlayScreen.Init(main.play, events);
      screens.add(play);
      // Unless the loader started it (0), the LORVARELConfig subsystem starts at the Nth level load of this run.
      var levelLoads = 0;
      play.levelLoaded.subscribe(_ => {
        if (++levelLoads == parseConfigsStage.immediateConfigs.gameCommon.init.initLORVARELConfigAtNthLevelLoad) lorvarelCfg.tryInit();
      });
      var worlds = new Worlds(main.worlds, store, allContent);
      screens.add(levelFinished(main, events, parseConfigsStage, analytics, coins, adsF, worlds.selected.value));
      screens.add(new WorldSelectBinding.Init(main.worldSelect, worlds, events));
      screens.add(new LevelSelectBinding.Init(main.levelSelect, worlds, adsF, events, log));
      screens.add(new WorldUnlock(main.worldUnlock, worlds, coins, adsF, analytics, events, log));
      // The mini-games load their scenes in Single mode; Main outlives those loads.
      UnityEngine.Object.DontDestroyOnLoad(main.gameObject);
      var miniGames = new MiniGamesScreen.Init(
        main.miniGames, loading, main.cars.ToImmutableList().toNonEmpty().get, events, canvasCamera, dialogFactory,
        parseConfigsStage.immediateConfigs.gameCommon.miniGames, adsF, store.isPurchased(allContent),
        adsF.toRxVal().flatMap(ads => ads.fold(RxVal.cached(false), a => a.bannerShowing.map(b => b.isSome))).toRxVal(false)
      );
      miniGames.buyAllContent.onClick.subscribe(_ => store.buy(allContent).onComplete(paid =>
        log.info($"MiniGames: {allContent} {(paid ? "paid" : "not paid")}")
      ));
      screens.add(miniGames);

      screenDataP.complete(() => screens.screenInfo);
      onInitializationFinishedP.complete(() => screens.open(ScreensEnum.Start));
      stageReporting.finish(InitStageName.InitGame);
    }

    /// <summary>The ads part: the ads subsystem starts when the LORVARELConfig one has finished.</summary>
    static Future<LORVARELAds> initAds(AdsInitPartArgs args, IDelayedInitSubsystem<LORVARELConfig> lorvarelCfg, ILog log) {
      args.subsystem.future.onComplete(ads => log.info($"Ads: {ads.GetType().Name}"));
      lorvarelCfg.future.onComplete(_ => args.subsystem.tryInit());
      return args.subsystem.future;
    }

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
