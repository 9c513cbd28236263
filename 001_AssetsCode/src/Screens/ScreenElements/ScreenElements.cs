using Assets.Code.Models;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.Screens.ScreenElements {
  /// <summary>A level-select element that shows something of the selected world.</summary>
  public interface IWorldBoundedScreenElement {
    void init(WorldModel world);
  }

  /// <summary>A level-select element that shows the advanced game's fuel.</summary>
  public interface IAdvancedScreenElement {
    void initAdvanced(AdvancedGameModel model);
  }

  /// <summary>A level's button, named level1, level2... and showing its number; a tap gives its level.</summary>
  public partial class LevelButton : MonoBehaviour, IPointerClickHandler {
    public Text number;
    LevelId level;
    readonly Subject<LevelId> _click = new Subject<LevelId>();
    public IObservable<LevelId> click => _click;

    public void setWorld(WorldModel world, LevelId level) {
      this.level = level;
      name = "level" + (level.index + 1);
      number.text = (level.index + 1).ToString();
    }

    public void OnPointerClick(PointerEventData eventData) => _click.push(level);
  }
}
