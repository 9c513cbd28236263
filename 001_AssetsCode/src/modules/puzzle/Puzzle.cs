using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.puzzle {
  public class PuzzleBox : ScriptableObject {
    /// <summary>The puzzle picture.</summary>
    public Texture texture;
  }

  public partial class PuzzleSolveBinding : MonoBehaviour {
    [SerializeField, NotNull] Component retryButton;

    /// <summary>The state of one puzzle piece.</summary>
    public enum PartState : byte { Loose, InPlace }

    public partial class Init : IDisposable {
      readonly IRxRef<bool> completed = RxRef.a(false);
      /// <summary>True while solved.</summary>
      public IRxVal<bool> puzzleCompletionRx => completed;
      public readonly Component retryButton;

      public Init(
        PuzzleSolveBinding binding, PuzzleBox puzzle,
        Option<Dictionary<Point2D, IRxRef<PartState>>> savedPartStates
      ) {
        retryButton = binding.retryButton;
      }

      public void Dispose() {}
    }
  }
}
