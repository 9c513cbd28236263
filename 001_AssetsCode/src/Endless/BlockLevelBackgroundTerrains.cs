/*
 * Rebuilds the vertex paths of a set of background Ferr2D terrains from a list of track points.
 * setDirty marks every terrain, and regenerateBackgrounds then rebuilds one dirty terrain per call
 * unless forced. Awake must run first so that the dirty flags exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Assets.Code.Endless {
  public class BlockLevelBackgroundTerrains : MonoBehaviour, IMB_Awake {
    [SerializeField] float lastPartOffset = 100f;
    [SerializeField] float fillY = 300f;
    [SerializeField] Ferr2DT_PathTerrain[] backgroundTerrains;
    bool[] dirty;

    public void Awake() {
      dirty = backgroundTerrains.map(_ => false);
    }

    public void setDirty() {
      for (var i = 0; i < dirty.Length; i++) {
        dirty[i] = true;
      }
    }

    /// <summary>
    /// Without force, this rebuilds the first dirty terrain and returns true, so callers can spread
    /// the work over several calls. With force, it rebuilds every terrain and returns false.
    /// </summary>
    public bool regenerateBackgrounds(List<Vector3> points, Vector2 carPos, bool force) {
      for (var i = 0; i < dirty.Length; i++) {
        if (!dirty[i] && !force) continue;
        dirty[i] = false;
        generateBackground(points, carPos, backgroundTerrains[i]);
        if (!force) return true;
      }
      return false;
    }

    void generateBackground(List<Vector3> points, Vector2 carPos, Ferr2DT_PathTerrain backgroundTerrain) {
      if (points.Count < 1) return;
      var verts = backgroundTerrain.Path.pathVerts;
      verts.Clear();
      // Splits each gap into steps no longer than lastPartOffset. With offset 100, a gap of 250
      // gives count 3 and adds vertices at about 83, 167 and 250. A repeated point gives count 0
      // and adds nothing.
      Action<Vector2> addPoint = vert => {
        if (verts.Count == 0) verts.Add(vert);
        else {
          var prevVert = verts.Last();
          var dist = Vector2.Distance(prevVert, vert);
          var dir = (vert - prevVert).normalized;
          var count = Mathf.CeilToInt(dist / lastPartOffset);
          for (var i = 1; i <= count; i++) {
            verts.Add(prevVert + dir * dist * i / count);
          }
        }
      };
      for (int i = 0; i < points.Count; i++) {
        var point = points[i];
        // Two vertices at 2 and 1 offsets left of the first point, and two right of the last,
        // extend the terrain past both track ends.
        if (i == 0) {
          for (var x = 2; x >= 1; x--)
            verts.Add(point - new Vector3(lastPartOffset * x, 0, 0));

        }
        addPoint(point);
        if (i == points.Count - 1) {
          for (var x = 1; x <= 2; x++)
            verts.Add(point + new Vector3(lastPartOffset * x, 0, 0));
        }
      }
      // The fill bottom sits fillY below the car's height.
      backgroundTerrain.fillY = carPos.y - fillY;
      backgroundTerrain.Build(false);
    }
  }
}
