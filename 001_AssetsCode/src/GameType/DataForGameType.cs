using System;
using Assets.Code.Ads.GreedyGame;
using com.beltelor.LORVARELLib.unity_serialization;
using UnityEngine;

namespace Assets.Code.GameType {
  /// <summary>The game-type data asset of the main scene.</summary>
  public partial class DataForGameType : ScriptableObject {
    public GreedyGamePromotionOption greedyGamePromotion = new GreedyGamePromotionOption();
  }

  /// <summary>Game data of the car-winning (FKR) games; set values override the config defaults.</summary>
  public partial class DataForGameTypeFKR : DataForGameType {
    public UnityOptionFloat baseCarWinningChanceOpt = new UnityOptionFloat();
    public UnityOptionUIntArray guaranteedCarWinningAfterOpt = new UnityOptionUIntArray();
  }

  [Serializable] public class GreedyGamePromotionOption : UnityOption<GreedyGamePromotion> { }
  [Serializable] public class UnityOptionFloat : UnityOption<float> { }
  [Serializable] public class UnityOptionUIntArray : UnityOption<uint[]> { }
}
