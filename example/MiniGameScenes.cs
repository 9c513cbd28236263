using System.Linq;
using Assets.Code;
using Assets.Code.Cars;
using Assets.Code.MiniGames;
using Assets.Code.Screens.puzzle;
using Assets.modules.puzzle;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace Example {
  /// <summary>The mini-game scenes, each with its binding at its root, and the menu joined to them.</summary>
  public partial class GameHost {
    public const string PUZZLE_SOLVE = "puzzleSolve";
    public const int PUZZLES = 3, PUZZLE_PARTS = 2;
    static readonly string[] miniGames = { "memory", "matchShapes", "balloonPopping", "coloring", "puzzle" };
    /// <summary>How many car bindings the main scene holds.</summary>
    public int carCount = 6;

    static void registerMiniGameScenes() {
      EngineHost.registerScene("memory", () => EngineHost.create<MemoryScreenBinding>("memory"));
      EngineHost.registerScene("matchShapes", () => EngineHost.create<MatchShapesScreenBinding>("matchShapes"));
      EngineHost.registerScene("balloonPopping", () => EngineHost.create<BalloonPoppingScreenBinding>("balloonPopping"));
      EngineHost.registerScene("coloring", () => EngineHost.create<ColoringBookBinding>("coloring"));
      EngineHost.registerScene("puzzle", buildPuzzleSelection);
      EngineHost.registerScene(PUZZLE_SOLVE, buildPuzzleSolve);
    }

    /// <summary>The cars, and each menu button named after its game (Main/miniGames/memory, ...) and pointed at its scene.</summary>
    void setUpMiniGames(Main main) {
      main.cars = Enumerable.Range(0, carCount).Select(i => child<CarBinding>(main, "car" + i)).ToArray();
      foreach (var name in miniGames) {
        var game = field(main.miniGames, name).GetValue(main.miniGames);
        ((Component) field(game, "button").GetValue(game)).name = name;
        ((RuntimeSceneRef) field(game, "sceneRef").GetValue(game)).sceneName = name;
      }
    }

    static A child<A>(Component parent, string name) where A : Component {
      var a = new GameObject(name).AddComponent<A>();
      a.transform.SetParent(parent.transform, false);
      return a;
    }

    /// <summary>PUZZLES buttons (puzzle/puzzle0/button, ...) with pictures picture0, ..., all opening the solve scene.</summary>
    static void buildPuzzleSelection() {
      var selection = EngineHost.create<PuzzleSelectionScreenBinding>("puzzle");
      var buttons = Enumerable.Range(0, PUZZLES).Select(i => {
        var holder = EngineHost.create<PuzzleButton>("puzzle" + i);
        holder.transform.SetParent(selection.transform, false);
        holder.button.puzzleSolve.sceneRef.sceneName = PUZZLE_SOLVE;
        holder.button.puzzle.texture = new Texture2D(64, 64) { name = "picture" + i };
        return holder.button;
      }).ToArray();
      field(selection, "_puzzleButtons").SetValue(selection, buttons);
    }

    /// <summary>Holds one selection button while the engine fills it, as the scene's saved data would.</summary>
    class PuzzleButton : MonoBehaviour { public PuzzleSelectionScreenBinding.PuzzleSelectionButton button; }

    /// <summary>PUZZLE_PARTS parts: puzzleSolve/puzzleSolveBinding/part0, ...; puzzleSolve/nextButton, puzzleSolve/puzzleSolveBinding/retryButton.</summary>
    static void buildPuzzleSolve() {
      var solve = EngineHost.create<PuzzleSolveScreenBinding>(PUZZLE_SOLVE);
      var board = (PuzzleSolveBinding) field(solve, "puzzleSolveBinding").GetValue(solve);
      field(board, "parts").SetValue(board, Enumerable.Range(0, PUZZLE_PARTS).Select(i => child<UIClickForwarder>(board, "part" + i)).ToArray());
    }
  }
}
