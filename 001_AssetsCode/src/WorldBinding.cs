using System;
using UnityEngine;

namespace Assets.Code {
  /// <summary>The world's scene binding.</summary>
  public partial class WorldBinding : MonoBehaviour {
    // Play: the car prefab (its BaseCar subclass is the world's car kind), the play UI prefab (its variant) and the levels.
    public BaseCar car;
    public Screens.PlayUI.PlayUI playUI;
    public Level[] levels;
    /// <summary>The store item that unlocks the world (empty: unlocked from the start) and its price in coins (0: not for coins).</summary>
    public string unlockIap;
    public int coinPrice;

    /// <summary>
    /// Won when the car's body reaches finishX; a star is collected when a car collider's bounds hold it;
    /// startingHealth 0 gives no health; content (blocks, fires) is spawned with the level when set. A won level's place is
    /// 1 + the rivals' finish times (seconds) under the player's; a level with no rival times gives no place.
    /// </summary>
    [Serializable]
    public class Level {
      public float finishX;
      public float[] rivalTimes;
      public Vector2[] stars;
      public uint startingHealth;
      public LevelAchievments achievements;
      public GameObject content;
    }

    /// <summary>Starting health of the player's car.</summary>
    [Serializable]
    public struct PlayerHp {
      public uint value;
      public PlayerHp(uint value) { this.value = value; }
    }

    public enum AchievementType { TIME, STAR, BACKFLIPS, FRONTFLIPS }

    /// <summary>
    /// TIME: value is a limit in seconds, met when the whole seconds played are at most value.
    /// BACKFLIPS/FRONTFLIPS: value is the count needed. STAR ignores value.
    /// </summary>
    [Serializable]
    public class Achievment {
      public AchievementType type;
      public int value;
    }

    [Serializable]
    public class LevelAchievments {
      public Achievment achievement1, achievement2;
    }
  }
}
