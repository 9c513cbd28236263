// Stands in for the Unity Ads SDK (UnityEngine.Advertisements): placements ready a frame after Initialize, Show finishes a frame later.
using System;

namespace UnityEngine.Advertisements {
  public enum ShowResult { Finished }
  public enum PlacementState { Ready, NotAvailable, Disabled, Waiting, NoFill }

  public partial class ShowOptions {
    public Action<ShowResult> resultCallback { get; set; }
  }

  public static partial class Advertisement {
    static volatile bool ready;
    public static void Initialize(string gameId) => EngineHost.runNextFrame(() => ready = true);
    public static bool IsReady(string placementId) => ready;
    public static PlacementState GetPlacementState(string placementId) => ready ? PlacementState.Ready : PlacementState.Waiting;
    public static void Show(string placementId, ShowOptions showOptions) =>
      EngineHost.runNextFrame(() => showOptions?.resultCallback?.Invoke(ShowResult.Finished));
  }
}
