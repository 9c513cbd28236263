using System;
using UnityEngine;

namespace Assets.Code.Cars {
  /// <summary>The prefab binding of a car.</summary>
  public partial class CarBinding : MonoBehaviour { }

  /// <summary>The sprites of a car skin.</summary>
  [Serializable]
  public partial class CarSprites { }
}
