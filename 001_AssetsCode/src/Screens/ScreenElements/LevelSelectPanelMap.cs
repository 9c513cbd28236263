/*
 * Level-select panel that puts one button under each designer-placed position, in list order, so
 * position k gets level k; the buttons are created on the first init only and reused on later
 * calls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Screens.ScreenElements {
  public class LevelSelectPanelMap : LevelSelectPanelBase, IWorldBoundedScreenElement {
    public LevelButton button;
    public List<RectTransform> buttonPositions;

    /// <summary>Makes one button per position, once.</summary>
    void IWorldBoundedScreenElement.init(Assets.Code.Models.WorldModel world) {
      init(world);
      if (buttons.Count == 0) foreach (var position in buttonPositions) add(Instantiate(button, position));
    }
  }
}
