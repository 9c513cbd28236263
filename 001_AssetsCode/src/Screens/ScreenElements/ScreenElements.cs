using Assets.Code.Models;
using UnityEngine;

namespace Assets.Code.Screens.ScreenElements {
  /// <summary>A level-select element that shows something of the selected world.</summary>
  public interface IWorldBoundedScreenElement {
    void init(WorldModel world);
  }

  /// <summary>A level-select element that shows the advanced game's fuel.</summary>
  public interface IAdvancedScreenElement {
    void initAdvanced(AdvancedGameModel model);
  }

  public partial class LevelButton : MonoBehaviour {
    WorldModel world;
    LevelId level;

    /// <summary>world can be null.</summary>
    public void setWorld(WorldModel world, LevelId level) {
      this.world = world;
      this.level = level;
    }
  }
}
