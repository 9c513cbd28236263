/*
 * Ephemeral screen that wraps a puzzle-solve scene: it builds the puzzle binding for the given
 * puzzle with no saved part states, and shows the next and retry buttons only while the puzzle is
 * complete. Dispose drops the completion subscription and disposes the inner binding, so it must
 * run when the screen is discarded.
 */
using System;
using System.Collections.Generic;
using Assets.Code.MiniGames;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using Assets.modules.puzzle;
using UnityEngine;
using Assets;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using com.beltelor.LORVARELLib.Utilities;

namespace Assets.Code.Screens.puzzle {
  public class PuzzleSolveScreenBinding : ScreenBehaviour {
    [NotNull, SerializeField]
    PuzzleSolveBinding puzzleSolveBinding;

    [NotNull, SerializeField]
    MiniGameSelectButton nextButton;

    public class Init : DefaultScreen, IEphemeralScreen, IDisposable {
      public override Option<IScreenAssociatedScene> associatedScene { get; }
      public override bool useBackground => false;

      readonly ISubscription subscription;
      readonly PuzzleSolveBinding.Init init;
      readonly PuzzleSolveScreenBinding backing;

      /// <summary>
      /// Exposed so the selection screen can attach the move-to-next-puzzle action.
      /// </summary>
      public MiniGameSelectButton nextButton => backing.nextButton;

      public Init(PuzzleSolveScreenBinding backing, PuzzleBox puzzleBox, RuntimeSceneRef sceneRef) : base(
        enums.ScreensEnum.PuzzleSolve, null
      ) {
        this.backing = backing;
        associatedScene = F.some((IScreenAssociatedScene) new ScreenAssociatedScene(sceneRef));
        // No saved part states are passed, so each solve screen starts the puzzle fresh.
        init = new PuzzleSolveBinding.Init(backing.puzzleSolveBinding, puzzleBox, F.none<Dictionary<Point2D, IRxRef<PuzzleSolveBinding.PartState>>>());
        // Kept so that Dispose can cancel it; both buttons are hidden again if completion goes
        // back to false, for example after a retry.
        subscription = init.puzzleCompletionRx.subscribe(puzzleCompleted => {
          backing.nextButton.gameObject.SetActive(puzzleCompleted);
          init.retryButton.gameObject.SetActive(puzzleCompleted);
        });
      }

      public override GameObject gameObject => backing.gameObject;

      public void Dispose() {
        subscription.unsubscribe();
        init.Dispose();
      }
    }
  }

  [Serializable] public class PuzzleSolveScreenRef : RuntimeSceneRefWithComponent<PuzzleSolveScreenBinding> {}
}
