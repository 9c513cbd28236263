/*
 * Shows or hides fog blocks on a world map according to how many levels are completed, and resizes
 * the scroll content to match. init listens to the world's completed-level count for as long as
 * this object lives; each new value activates every block whose inclusive range contains it and
 * deactivates the rest.
 */
using System;
using Assets;
using Assets.Code.Models;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using Random = System.Random;

namespace Assets.Code.Screens.ScreenElements {
  class AdvancedMapFog : MonoBehaviour, IWorldBoundedScreenElement {
    [Serializable]
    internal class FogBlockData {
      public GameObject go;
      public int minLevel;
      public int maxLevel;
      public int scrollWidth;
    }

    public FogBlockData[] blockDatas;
    public RectTransform scrollContent;

    public void init(WorldModel world) {
      world.levelsCompleted.subscribeWhileAlive(gameObject, level => {
        foreach (var blockData in blockDatas) {
          var shown = level >= blockData.minLevel && level <= blockData.maxLevel;
          if (blockData.go) blockData.go.SetActive(shown);
          if (shown) {
            // When several blocks match, the last matching block in array order sets the width;
            // when none match, the width stays unchanged.
            scrollContent.sizeDelta = new Vector2(blockData.scrollWidth, scrollContent.sizeDelta.y);
          }
        }
      });
    }
  }
}
