/*
 * Sets up the mini-game screens, each of which lives in its own scene. Serialized scene references
 * pair a select button with the scene that holds a screen binding, and each binding's nested Init
 * turns that binding into a DefaultScreen tied to its scene. Memory and MatchShapes have private
 * constructors and are built through create, which checks the car list against the binding's
 * requiredCars and hands back either an error or the screen. BalloonPopping and Coloring are
 * constructed directly, with no car check.
 */
using System;
using System.Collections.Immutable;
using Assets.Code.Cars;
using Assets.Code.Screens;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.MiniGames {
  /// <summary>
  /// Two flags for the mini-games, both fixed at construction: whether monetization is on, and
  /// whether rewarded-video monetization is on.
  /// </summary>
  public class MiniGamesCfg {
    public readonly bool monetizationEnabled, rewardedVideoMonetizationEnabled;

    public MiniGamesCfg(bool monetizationEnabled, bool rewardedVideoMonetizationEnabled) {
      this.monetizationEnabled = monetizationEnabled;
      this.rewardedVideoMonetizationEnabled = rewardedVideoMonetizationEnabled;
    }
  }

  /// <summary>
  /// A mini-game select button with a lock overlay; onClick reads the clicks of the
  /// UIClickForwarder that EnsureComponent gives on the same object.
  /// </summary>
  public class MiniGameSelectButton : MonoBehaviour {
    [NotNull] public GameObject lockedImage;

    public IObservable<Unit> onClick => gameObject.EnsureComponent<UIClickForwarder>().onClick;
  }

  /// <summary>
  /// One serialized entry that pairs a mini-game's select button with the scene reference of its
  /// game.
  /// </summary>
  [Serializable]
  public class MiniGameButtonWithRuntimeSceneRef<T> where T : RuntimeSceneRef {
    [NotNull] public MiniGameSelectButton button;
    [NotNull] public T sceneRef;
  }

  /// <summary>
  /// Concrete, non-generic scene-ref types, one per mini-game, each naming the screen binding
  /// component its scene holds, so they can be used as serialized fields.
  /// </summary>
  [Serializable] public class MemoryGameSceneRef : RuntimeSceneRefWithComponent<MemoryScreenBinding> {}
  [Serializable] public class MatchShapesGameSceneRef : RuntimeSceneRefWithComponent<MatchShapesScreenBinding> {}
  [Serializable] public class BalloonPopingGameSceneRef : RuntimeSceneRefWithComponent<BalloonPoppingScreenBinding> {}
  [Serializable] public class ColoringBookSceneRef : RuntimeSceneRefWithComponent<ColoringBookBinding> {}

  /// <summary>A mini-game screen living in its own scene.</summary>
  public abstract class MiniGameScreenInit<B> : DefaultScreen where B : MonoBehaviour {
    /// <summary>
    /// Set once by the constructor; gameObject and the subclasses reach the screen through it.
    /// </summary>
    protected readonly B binding;
    public override Option<IScreenAssociatedScene> associatedScene { get; }
    public override bool useBackground => false;
    public override GameObject gameObject => binding.gameObject;

    protected MiniGameScreenInit(ScreensEnum screen, B binding, RuntimeSceneRef sceneRef) : base(screen) {
      this.binding = binding;
      // Fixed for the screen's life, so associatedScene is always Some.
      associatedScene = F.some((IScreenAssociatedScene) new ScreenAssociatedScene(sceneRef));
    }

    /// <summary>Left when there are fewer cars than required.</summary>
    protected static Either<ErrorMsg, I> validated<I>(
      MiniGamesScreen.MiniGameType type, NonEmpty<ImmutableList<CarBinding>> cars, int requiredCars, Fn<I> init
    ) {
      // The foreach runs at most once over the optional error, and the first error returns Left;
      // init runs only when validate gave no error, so no Init is built for a rejected car list.
      foreach (var error in MiniGamesScreen.validate(type, cars, requiredCars)) return F.left<ErrorMsg, I>(error);
      return F.right<ErrorMsg, I>(init());
    }
  }

  public partial class MemoryScreenBinding : ScreenBehaviour {
    /// <summary>
    /// Serialized, so the scene can override the default of 6; create passes it to the validation.
    /// </summary>
    [SerializeField] int requiredCars = 6;

    public sealed partial class Init : MiniGameScreenInit<MemoryScreenBinding> {
      /// <summary>
      /// Private, so outside this class an instance comes from create, after the car check.
      /// </summary>
      Init(MemoryScreenBinding binding, MemoryGameSceneRef sceneRef)
        : base(ScreensEnum.MiniGameMemory, binding, sceneRef) {}

      /// <summary>
      /// Validates the cars as the Memory game type against this binding's requiredCars before
      /// building the screen.
      /// </summary>
      public static Either<ErrorMsg, Init> create(
        NonEmpty<ImmutableList<CarBinding>> cars, MemoryScreenBinding binding, IObserver<ScreenEvent> eventStream,
        MemoryGameSceneRef sceneRef, LoadingCoverBinding.Init loading
      ) => validated(
        MiniGamesScreen.MiniGameType.Memory, cars, binding.requiredCars, () => new Init(binding, sceneRef)
      );
    }
  }

  public partial class MatchShapesScreenBinding : ScreenBehaviour {
    /// <summary>
    /// Default of 3 cars for MatchShapes; the scene can override it.
    /// </summary>
    [SerializeField] int requiredCars = 3;

    public sealed partial class Init : MiniGameScreenInit<MatchShapesScreenBinding> {
      Init(MatchShapesScreenBinding binding, MatchShapesGameSceneRef sceneRef)
        : base(ScreensEnum.MiniGameMatchShapes, binding, sceneRef) {}

      public static Either<ErrorMsg, Init> create(
        NonEmpty<ImmutableList<CarBinding>> cars, MatchShapesScreenBinding binding,
        IObserver<ScreenEvent> eventStream, MatchShapesGameSceneRef sceneRef, LoadingCoverBinding.Init loading,
        com.beltelor.LORVARELLib.Reactive.IRxVal<bool> bannerIsShowing
      ) => validated(
        MiniGamesScreen.MiniGameType.MatchShapes, cars, binding.requiredCars, () => new Init(binding, sceneRef)
      );
    }
  }

  public partial class BalloonPoppingScreenBinding : ScreenBehaviour {
    public sealed partial class Init : MiniGameScreenInit<BalloonPoppingScreenBinding> {
      /// <summary>
      /// Public and unchecked: the balloon screen is built without any car count validation.
      /// </summary>
      public Init(
        BalloonPoppingScreenBinding binding, IObserver<ScreenEvent> eventStream,
        NonEmpty<ImmutableList<CarBinding>> cars, BalloonPopingGameSceneRef sceneRef, LoadingCoverBinding.Init loading
      ) : base(ScreensEnum.MiniGameBalloonPopping, binding, sceneRef) {}
    }
  }

  public partial class ColoringBookBinding : ScreenBehaviour {
    public sealed partial class Init : MiniGameScreenInit<ColoringBookBinding> {
      /// <summary>
      /// Public and unchecked like the balloon screen; no car list is passed or validated.
      /// </summary>
      public Init(
        ColoringBookBinding binding, IObserver<ScreenEvent> eventStream, ColoringBookSceneRef sceneRef,
        MiniGamesScreen.Init.SetupMiniGameLockableButtonFn setupButton
      ) : base(ScreensEnum.MiniGameColoring, binding, sceneRef) {}
    }
  }
}
