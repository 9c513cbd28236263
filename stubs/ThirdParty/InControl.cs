// Stand-in for the InControl input library (InControl.PlayerAction); the state is set by the host or tests.
namespace InControl {
  public partial class PlayerAction {
    public PlayerAction(string name = null) { }
    public bool IsPressed { get; set; }
    public static implicit operator bool(PlayerAction action) => action != null && action.IsPressed;
  }
}
