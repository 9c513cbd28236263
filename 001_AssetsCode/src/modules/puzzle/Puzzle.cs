using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.modules.puzzle {
  public class PuzzleBox : ScriptableObject {
    /// <summary>The puzzle picture.</summary>
    public Texture texture;
  }

  /// <summary>The solve board showing the picture: a click on a loose part puts it in its place; retry takes them all out again.</summary>
  public partial class PuzzleSolveBinding : MonoBehaviour {
    [SerializeField, NotNull] RawImage picture;
    [SerializeField, NotNull] UIClickForwarder retryButton;
    /// <summary>The picture's parts in one row: part i belongs at (i, 0).</summary>
    [SerializeField, NotNull] UIClickForwarder[] parts;

    /// <summary>The state of one puzzle piece.</summary>
    public enum PartState : byte { Loose, InPlace }

    public partial class Init : IDisposable {
      readonly IRxRef<bool> completed = RxRef.a(false);
      readonly List<ISubscription> subscriptions = new List<ISubscription>();
      /// <summary>True while every part is in place.</summary>
      public IRxVal<bool> puzzleCompletionRx => completed;
      public readonly Component retryButton;

      public Init(
        PuzzleSolveBinding binding, PuzzleBox puzzle,
        Option<Dictionary<Point2D, IRxRef<PartState>>> savedPartStates
      ) {
        retryButton = binding.retryButton;
        binding.picture.texture = puzzle.texture;
        var states = savedPartStates.getOrElse(() => new Dictionary<Point2D, IRxRef<PartState>>());
        for (var i = 0; i < binding.parts.Length; i++) {
          var at = new Point2D(i, 0);
          if (!states.ContainsKey(at)) states[at] = RxRef.a(PartState.Loose);
          var state = states[at];
          subscriptions.Add(binding.parts[i].onClick.subscribe(_ => state.value = PartState.InPlace));
        }
        foreach (var state in states.Values)
          subscriptions.Add(state.subscribe(_ => completed.value = states.Values.All(s => s.value == PartState.InPlace)));
        subscriptions.Add(binding.retryButton.onClick.subscribe(_ => {
          foreach (var state in states.Values) state.value = PartState.Loose;
        }));
      }

      public void Dispose() => subscriptions.ForEach(s => s.unsubscribe());
    }
  }
}
