using com.beltelor.LORVARELLib.Reactive;
using InControl;

namespace com.beltelor.LORVARELGame.Components.Controller {
  /// <summary>The game controller actions the game binds its buttons to.</summary>
  public static partial class InputController {
    public partial class PlayerActions {
      public readonly PlayerAction
        back = new PlayerAction(), start = new PlayerAction(), a = new PlayerAction(), b = new PlayerAction(),
        x = new PlayerAction(), y = new PlayerAction(), reset = new PlayerAction(),
        rightTrigger = new PlayerAction(), leftTrigger = new PlayerAction(), upKey = new PlayerAction(),
        downKey = new PlayerAction(), left = new PlayerAction(), right = new PlayerAction();
    }

    public static readonly PlayerActions playerActions = new PlayerActions();
  }

  public static partial class ControllerIsConnected {
    /// <summary>No game controller can be attached in this build.</summary>
    public static readonly IRxVal<bool> isConnected = RxVal.cached(false);
  }
}
