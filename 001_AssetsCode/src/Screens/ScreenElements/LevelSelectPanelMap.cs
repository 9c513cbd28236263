using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Screens.ScreenElements {
  /// <summary>
  /// Map layout. Button refresh and the click stream come from the base class.
  /// </summary>
  public class LevelSelectPanelMap : LevelSelectPanelBase, IWorldBoundedScreenElement {
    public LevelButton button;
    public List<RectTransform> buttonPositions;
  }
}
