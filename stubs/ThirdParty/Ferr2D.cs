// Stand-in for the Ferr2D Terrain asset (Ferr2DT_PathTerrain, Ferr2D_Path); nothing is meshed.
using System.Collections.Generic;
using UnityEngine;

public partial class Ferr2DT_PathTerrain : MonoBehaviour {
  public float fillY;
  public Ferr2D_Path Path => GetComponent<Ferr2D_Path>() ?? gameObject.AddComponent<Ferr2D_Path>();
  public List<Vector2> builtVerts;
  public float builtFillY;
  /// <summary>
  /// Ignores aFullBuild and only stores a copy of the path vertices and fillY.
  /// </summary>
  public void Build(bool aFullBuild) { builtVerts = new List<Vector2>(Path.pathVerts); builtFillY = fillY; }
}

public partial class Ferr2D_Path : MonoBehaviour {
  public List<Vector2> pathVerts = new List<Vector2>();
}
