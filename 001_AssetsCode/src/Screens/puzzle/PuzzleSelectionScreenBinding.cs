/*
 * Puzzle mini-game selection screen: each serialized button shows its puzzle's texture and opens a
 * puzzle-solve scene additively. One button index is stored in player prefs as the unlocked one,
 * chosen at random on first use; every other button is set up as locked through setupButtonFn.
 * Opening a puzzle shows the loading cover, loads the scene, pushes a change-to-screen event and
 * wires the solve screen's next button to go back and open the following puzzle, wrapping around
 * at the end. A flag blocks opening a second solve screen until this screen is entered again.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.MiniGames;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using Assets.modules.puzzle;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Assets.Code.Screens.puzzle {
  public class PuzzleSelectionScreenBinding : ScreenBehaviour {
    [NotNull] [SerializeField, NonEmpty, FormerlySerializedAs("puzzleButtons")]
    PuzzleSelectionButton[] _puzzleButtons;

    MiniGameButtonWithPuzzleSolveScreenRef[] __puzzleButtons;
    /// <summary>
    /// Built on first access from the serialized array and cached afterwards.
    /// </summary>
    public MiniGameButtonWithPuzzleSolveScreenRef[] puzzleButtons => __puzzleButtons ?? (__puzzleButtons =
      _puzzleButtons.Select(psb => psb.puzzleSolve).ToArray());

    [Serializable]
    public class MiniGameButtonWithPuzzleSolveScreenRef : MiniGameButtonWithRuntimeSceneRef<PuzzleSolveScreenRef> {}

    [Serializable]
    public class PuzzleSelectionButton {
      [SerializeField, NotNull]
      PuzzleBox _puzzle;
      public PuzzleBox puzzle => _puzzle;

      [SerializeField, NotNull]
      RawImage _image;
      public RawImage image => _image;

      [SerializeField, NotNull]
      MiniGameButtonWithPuzzleSolveScreenRef _puzzleSolve;
      public MiniGameButtonWithPuzzleSolveScreenRef puzzleSolve => _puzzleSolve;
    }

    public sealed class Init : DefaultScreen {
      readonly PuzzleSelectionScreenBinding backing;
      readonly IObserver<Screens.Events.ScreenEvent> eventStream;
      readonly MiniGamesScreen.Init.SetupMiniGameLockableButtonFn setupButtonFn;
      bool puzzleSolveScreenActive;

      public override Option<IScreenAssociatedScene> associatedScene { get; }
      public override bool useBackground => false;

      public Init(
        PuzzleSelectionScreenBinding backing, IObserver<Screens.Events.ScreenEvent> eventStream,
        RuntimeSceneRef sceneRef, LoadingCoverBinding.Init loading,
        MiniGamesScreen.Init.SetupMiniGameLockableButtonFn setupButtonFn
      ) : base(
        enums.ScreensEnum.MiniGamePuzzle, null
      ) {
        // Relies on the serialized array being non-empty, as its NonEmpty attribute asks.
        var buttons = NonEmpty.toNonEmpty(backing._puzzleButtons.ToImmutableArray()).get;

        this.backing = backing;
        this.eventStream = eventStream;
        this.setupButtonFn = setupButtonFn;
        associatedScene = F.some((IScreenAssociatedScene) new ScreenAssociatedScene(sceneRef));

        foreach (var b in backing._puzzleButtons) {
          b.image.texture = b.puzzle.texture;
        }

        var rng = Rng.now;
        // The random index, drawn from the button array's index range, is only the default for the
        // pref, so once a value is stored the same puzzle stays unlocked across sessions.
        var unlockedIndex = PrefVal.player.integer("mini-games-unlocked-puzzle-index", rng.nextIntInRange(buttons.a.indexRange(), ref rng), true);

        for (int idx = 0; idx < buttons.a.Length; idx++) {
          var btn = buttons.a[idx];
          var btnIdx = idx;
          setupButtonFn(btn.puzzleSolve.button,
            !(unlockedIndex.value == idx),
            this.analyticsScreenName(),
            () => {
              // Ignores further taps while a solve screen is already open or loading.
              if (puzzleSolveScreenActive) return;
              puzzleSolveScreenActive = true;
              loadPuzzleSolveScreen(btn, btnIdx, loading);
            }
          );
        }
      }

      void loadPuzzleSolveScreen(PuzzleSelectionButton button, int idx, LoadingCoverBinding.Init loading) {
        loading.startedLoading(false);
        button.puzzleSolve.sceneRef.load(LoadSceneMode.Additive).onComplete(binding => {
          var screen = new PuzzleSolveScreenBinding.Init(binding, button.puzzle, button.puzzleSolve.sceneRef);
          eventStream.push(new Screens.Events.ScreenEventChangeToScreen(screen));
          loading.finishedLoading();

          // The next button gets true for the same flag that marks every button other than the
          // unlocked one.
          setupButtonFn(screen.nextButton, true,
            this.analyticsScreenName(),
            () => {
              // Going back first removes the current solve screen before the next puzzle loads.
              eventStream.push(Screens.Events.ScreenEventBackClicked.default_);
              // With 4 puzzles and idx 3, (3 + 1) mod 4 opens puzzle 0 but passes idx 4; the next
              // step computes 5 mod 4 = 1, so the sequence stays correct without wrapping idx
              // itself.
              loadPuzzleSolveScreen(backing._puzzleButtons[(idx + 1).modPositive(backing._puzzleButtons.Length)], idx + 1, loading);
            }
          );
        });
      }

      public override void onEnter() {
        base.onEnter();
        // Returning to this screen allows a puzzle to be opened again.
        puzzleSolveScreenActive = false;
      }

      public override GameObject gameObject => backing.gameObject;
    }
  }
  
  [Serializable] public class PuzzleSelectionSceneRef : RuntimeSceneRefWithComponent<PuzzleSelectionScreenBinding> {}
}
