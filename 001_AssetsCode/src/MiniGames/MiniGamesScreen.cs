/*
 * Drives the mini-games menu: serialized button and scene pairs for five mini-games plus a buy-all
 * button, and an Init screen that wires each button. A press may first require a watched rewarded
 * video. The game's scene is then loaded in single mode behind a loading cover, its screen object
 * is built, and a screen-change event is pushed. Failures show a dialog to the user and are
 * logged. One of three lockable games, picked at random as a player pref default, is left
 * unlocked.
 */
using Assets.Code.Cars;
using Assets.Code.Screens;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.puzzle;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.UI;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using UnityEngine.SceneManagement;
using Assets.Code.Screens.Unlock;
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Data.serialized;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Extensions.serialized;
using JetBrains.Annotations;

namespace Assets.Code.MiniGames {
  /// <summary>
  /// Scene-side component whose serialized game refs supply both the select buttons and the scene
  /// refs used by Init.
  /// </summary>
  public class MiniGamesScreen : ScreenBehaviour {
    [SerializeField, NotNull] MemoryGameRef memory;
    [SerializeField, NotNull] PuzzleGameRef puzzle;
    [SerializeField, NotNull] ColoringGameRef coloring;
    [SerializeField, NotNull] BalloonPopingGameRef balloonPopping;
    [SerializeField, NotNull] MatchShapesGameRef matchShapes;
    [SerializeField, NotNull] UIClickForwarder buyAllButton;

    public MemoryGameSceneRef memoryRef => memory.sceneRef;
    public PuzzleSelectionSceneRef puzzleRef => puzzle.sceneRef;
    public ColoringBookSceneRef coloringRef => coloring.sceneRef;
    public BalloonPopingGameSceneRef balloonRef => balloonPopping.sceneRef;
    public MatchShapesGameSceneRef matchRef => matchShapes.sceneRef;

    /// <summary>
    /// These return the same refs as coloringRef and puzzleRef.
    /// </summary>
    public ColoringBookSceneRef coloringSceneRef => coloring.sceneRef;
    public PuzzleSelectionSceneRef puzzleSelectionSceneRef => puzzle.sceneRef;

    /// <summary>
    /// Evaluated on first get. Order is puzzle, memory, coloring, balloon, match shapes, which
    /// differs from the MiniGameType order.
    /// </summary>
    public readonly LazyVal<ImmutableList<RuntimeSceneRef>> miniGamesScenesL;
    public ImmutableList<RuntimeSceneRef> miniGamesScenes => miniGamesScenesL.get;

    MiniGamesScreen() {
      // must be lazy becuase fields are initialized
      // after this expression otherwise
      miniGamesScenesL = F.lazy(() => ImmutableList.Create<RuntimeSceneRef>(
        puzzle.sceneRef, memory.sceneRef, coloring.sceneRef, balloonPopping.sceneRef,
        matchShapes.sceneRef
      ));
    }

    #region Prefabs storage

    /// <summary>
    /// Serializable so Unity stores these in the inspector. Init reads each one's button and
    /// sceneRef.
    /// </summary>
    [System.Serializable]
    public sealed class MemoryGameRef : MiniGameButtonWithRuntimeSceneRef<MemoryGameSceneRef> {}
    
    [System.Serializable]
    public sealed class PuzzleGameRef : MiniGameButtonWithRuntimeSceneRef<PuzzleSelectionSceneRef> {}

    [System.Serializable]
    public sealed class ColoringGameRef : MiniGameButtonWithRuntimeSceneRef<ColoringBookSceneRef> {}


    [System.Serializable]
    public sealed class BalloonPopingGameRef : MiniGameButtonWithRuntimeSceneRef<BalloonPopingGameSceneRef> {}

    [System.Serializable]
    public sealed class MatchShapesGameRef : MiniGameButtonWithRuntimeSceneRef<MatchShapesGameSceneRef> {}

    #endregion

    #region Runtime

    /// <summary>
    /// Values are persisted as bytes through MiniGameType_.rw, so reordering members changes what
    /// stored bytes mean.
    /// </summary>
    public enum MiniGameType : byte { Memory, MatchShapes, BalloonPopping, Puzzle, Coloring }

    public static class MiniGameType_ {
      /// <summary>
      /// Reading casts the stored byte straight to MiniGameType and writing casts it back. For
      /// example, Puzzle is saved as 3.
      /// </summary>
      public static ISerializedRW<MiniGameType> rw = SerializedRW.map(
        SerializedRW.byte_,
        a => ((MiniGameType) a).some(),
        a => (byte) a
      );
    }

    public sealed class Init : DefaultScreen, IHasBuyWholeGameButton {
      /// <summary>
      /// The default picks MatchShapes, Memory or BalloonPopping at random. setupButton turns the
      /// lock off for whichever game this pref holds.
      /// </summary>
      readonly PrefVal<MiniGameType> randomlyUnlocked = PrefVal.player.custom(
        "randomly-unlocked-minigame", 
        new [] {
          MiniGameType.MatchShapes, MiniGameType.Memory, MiniGameType.BalloonPopping
        }.random().__unsafeGetValue, 
        MiniGameType_.rw, 
        true
      );

      readonly MiniGamesScreen backing;
      readonly LoadingCoverBinding.Init loading;
      readonly Camera mainCamera;
      readonly IObserver<ScreenEvent> eventStream;
      readonly DialogFactory dialogFactory;
      readonly NonEmpty<ImmutableList<CarBinding>> cars;
      readonly Future<LORVARELAds> adsF;
      readonly MiniGamesCfg cfg;
      readonly IRxVal<bool> unlockedAll;
      readonly IRxVal<bool> bannerIsShowing;

      const string ERROR_MESSAGE_TO_USER = "Sorry, an error has occured. We have been notified and will fix this issue as soon as we can!";

      public UIClickForwarder buyAllContent => backing.buyAllButton;
      /// <summary>
      /// The setter ANDs with monetizationEnabled, so with monetization off, setting true still
      /// hides the button.
      /// </summary>
      public bool buyAllContentActive {
        get { return buyAllContent.gameObject.activeSelf; }
        set { buyAllContent.gameObject.SetActive(cfg.monetizationEnabled && value);  }
      }
      /// <summary>
      /// Always false: the buy-all button here shows no price.
      /// </summary>
      public bool buyAllContentHasPrice => false;

      public Init(
        MiniGamesScreen backing,
        LoadingCoverBinding.Init loading,
        NonEmpty<ImmutableList<CarBinding>> cars,
        IObserver<ScreenEvent> eventStream,
        Camera mainCamera,
        DialogFactory dialogFactory,
        MiniGamesCfg cfg,
        Future<LORVARELAds> adsF,
        IRxVal<bool> unlockedAll,
        IRxVal<bool> bannerIsShowing
      ) : base(ScreensEnum.MiniGames) {
        this.backing = backing;
        this.loading = loading;
        this.eventStream = eventStream;
        this.mainCamera = mainCamera;
        this.dialogFactory = dialogFactory;
        this.cars = cars;
        this.adsF = adsF;
        this.cfg = cfg;
        this.unlockedAll = unlockedAll;
        this.bannerIsShowing = bannerIsShowing;

        buyAllContentActive = cfg.monetizationEnabled;
        
        // Only these three can be locked. Coloring and puzzle pass lockEnabled false and never
        // require a video.
        setupButton(backing.matchShapes.button, MiniGameType.MatchShapes, lockEnabled: true);
        setupButton(backing.memory.button, MiniGameType.Memory, lockEnabled: true);
        setupButton(backing.balloonPopping.button, MiniGameType.BalloonPopping, lockEnabled: true);
        setupButton(backing.coloring.button, MiniGameType.Coloring, lockEnabled: false);
        setupButton(backing.puzzle.button, MiniGameType.Puzzle, lockEnabled: false);
      }

      /// <summary>
      /// Locks only when lockEnabled is set and gameType is not the randomly unlocked game. The
      /// click runs runGame for that type.
      /// </summary>
      void setupButton(
        MiniGameSelectButton button, MiniGameType gameType, bool lockEnabled
      ) => setupLockableButton(
        button, lockEnabled && gameType != randomlyUnlocked.value, this.analyticsScreenName(), 
        // ReSharper disable once ImplicitlyCapturedClosure
        () => runGame(gameType)
      );

      /// <summary>
      /// Same signature as setupLockableButton, which is passed as a method group to the puzzle and
      /// coloring screen inits so their buttons lock the same way.
      /// </summary>
      public delegate void SetupMiniGameLockableButtonFn(
        MiniGameSelectButton button, bool lockEnabled, string analyticsScreenName, System.Action run
      );

      void setupLockableButton(
        MiniGameSelectButton button, bool lockEnabled, string analyticsScreenName, System.Action run
      ) {
        // When locking applies and rewarded video monetization is on, this follows the negation of
        // unlockedAll, so buying everything clears the lock. Otherwise it is a constant false.
        var shouldRequireRewarded =
          lockEnabled && cfg.rewardedVideoMonetizationEnabled
            ? unlockedAll.map(unlocked => !unlocked)
            : RxVal.cached(false);
        
        // The lock image tracks the requirement for as long as the button's game object lives.
        shouldRequireRewarded.subscribeWhileAlive(
          button.gameObject,
          require => button.lockedImage.SetActive(require)
        );

        // If a video is required and ads have loaded, the result is whether the rewarded video was
        // watched. If no video is required, or ads are not ready yet, it falls back to an already
        // successful true. run is called only on true.
        button.onClick.subscribeWhileAlive(button.gameObject, _ => {
          ( 
            shouldRequireRewarded.value.opt(
              () => adsF.value.flatMap(ads => ads.showRewarded(analyticsScreenName).map(
                result => result.videoWatched
              ))
            ).flatten().getOrElse(Future.successful(true))
          ).onComplete(unlocked => {
            if (unlocked) run();
          });
        });
      }

      /// <summary>
      /// Loads the scene's component and applies create to it; it adds nothing beyond
      /// loadMiniGameScene.
      /// </summary>
      Future<Either<ErrorMsg, IUsableScreen>> loadWithNonEmptyCars<BindingType>(
        RuntimeSceneRefWithComponent<BindingType> miniGameSceneRef,
        System.Fn<BindingType, Either<ErrorMsg, IUsableScreen>> create
      ) where BindingType : MonoBehaviour =>
        loadMiniGameScene(miniGameSceneRef).map(create);

      /// <summary>
      /// Memory, match shapes and balloon popping go through loadWithNonEmptyCars; puzzle and
      /// coloring load directly. Any other value throws.
      /// </summary>
      Future<Either<ErrorMsg, IUsableScreen>> createMiniGameScreen(MiniGameType type) {
        switch (type) {
          case MiniGameType.Memory:
            return loadWithNonEmptyCars<MemoryScreenBinding>(backing.memory.sceneRef, createMemoryScreen);
          case MiniGameType.MatchShapes:
            return loadWithNonEmptyCars<MatchShapesScreenBinding>(backing.matchShapes.sceneRef, createMatchShapesScreen);
          case MiniGameType.BalloonPopping:
            return loadWithNonEmptyCars<BalloonPoppingScreenBinding>(backing.balloonPopping.sceneRef, createBalloonPoppingScreen);
          case MiniGameType.Puzzle:
            return loadMiniGameScene(backing.puzzle.sceneRef).map(createPuzzleScreen);
          case MiniGameType.Coloring:
            return loadMiniGameScene(backing.coloring.sceneRef).map(createColoringScreen);
          default:
            throw new System.ArgumentOutOfRangeException(nameof(type), type, null);
        }
      }

      void runGame(MiniGameType type) {
        // While the loading cover is active, presses are ignored, so a second press during a load
        // starts no extra scene load.
        if (loading.isActive.value) return;
        createMiniGameScreen(type).onComplete(
          e => e.voidFold(msg => logMiniGameError(msg, dialogFactory), switchToMiniGameScreen)
        );
      }
      
      /// <summary>
      /// Static so other screens can report failures the same way. It shows a fixed message to the
      /// user and logs the detailed one.
      /// </summary>
      public static void logMiniGameError(ErrorMsg errorMessage, DialogFactory dialogFactory) {
        dialogFactory.createShortInfo(
          ERROR_MESSAGE_TO_USER, "Close", ModalDialog.ButtonColor.ORANGE
        );
        Log.d.error(errorMessage.s);
      }

      /// <summary>
      /// Turns the main camera back on, since switchToMiniGameScreen disables it.
      /// </summary>
      public override void onEnter() {
        base.onEnter();
        mainCamera.enabled = true;
      }

      void switchToMiniGameScreen(IUsableScreen miniGameScreen) {
        // The camera is disabled before the change event is pushed, leaving the mini-game's scene
        // to render.
        mainCamera.enabled = false;
        eventStream.push(new ScreenEventChangeToScreen(miniGameScreen));
      }

      /// <summary>
      /// Shows the loading cover before the scene load starts and hides it once the load future
      /// completes.
      /// </summary>
      Future<A> loadMiniGameScene<A>(RuntimeSceneRefWithComponent<A> sceneRef)
      where A : MonoBehaviour {
        loading.startedLoading(false);
        var f = sceneRef.load(LoadSceneMode.Single);
        f.onComplete(_ => loading.finishedLoading());
        return f;
      }

      public override GameObject gameObject => backing.gameObject;

      /// <summary>
      /// The memory and match shapes creators can return an error; the other creators always return
      /// right. mapRight only widens the type to IUsableScreen.
      /// </summary>
      Either<ErrorMsg, IUsableScreen> createMemoryScreen(MemoryScreenBinding binding) {
        return MemoryScreenBinding.Init.create(
          cars, binding, eventStream, backing.memory.sceneRef, loading
        ).mapRight<IUsableScreen>(a => a);
      }

      /// <summary>
      /// Match shapes also receives bannerIsShowing, unlike the other games.
      /// </summary>
      Either<ErrorMsg, IUsableScreen> createMatchShapesScreen(MatchShapesScreenBinding binding) {
        return MatchShapesScreenBinding.Init.create(
          cars, binding, eventStream, backing.matchShapes.sceneRef, loading, bannerIsShowing
        ).mapRight<IUsableScreen>(a => a);
      }

      Either<ErrorMsg, IUsableScreen> createBalloonPoppingScreen(BalloonPoppingScreenBinding binding) {
        return F.right<ErrorMsg, IUsableScreen>(new BalloonPoppingScreenBinding.Init(
          binding, eventStream, cars, backing.balloonPopping.sceneRef, loading
        ));
      }

      /// <summary>
      /// Puzzle and coloring get setupLockableButton so their own inner buttons can require
      /// rewarded videos.
      /// </summary>
      Either<ErrorMsg, IUsableScreen> createPuzzleScreen(PuzzleSelectionScreenBinding binding)
        => F.right<ErrorMsg, IUsableScreen>(
          new PuzzleSelectionScreenBinding.Init(
            binding, eventStream, backing.puzzle.sceneRef, loading, setupLockableButton
          )
        );

      Either<ErrorMsg, IUsableScreen> createColoringScreen(ColoringBookBinding binding)
        => F.right<ErrorMsg, IUsableScreen>(
          new ColoringBookBinding.Init(
            binding, eventStream, backing.coloring.sceneRef, setupLockableButton
          )
        );
    }

    #endregion

    #region Validation

    /// <summary>
    /// Returns None when there are enough cars. For example, 2 cars with requiredCarCount 3 returns
    /// an error naming the game, given 2, required 3.
    /// </summary>
    public static Option<ErrorMsg> validate(MiniGameType type, NonEmpty<ImmutableList<CarBinding>> cars, int requiredCarCount) =>
      cars.a.Count >= requiredCarCount
        ? Option<ErrorMsg>.None
        : F.some(new ErrorMsg($"{type} was given insufficient number of cars " +
                              $"(given {cars.a.Count}, required {requiredCarCount}).")
                            );

    #endregion
  }
}
