using System;
using UnityEngine;

namespace Assets.Code {
  /// <summary>The world's scene binding.</summary>
  public partial class WorldBinding : MonoBehaviour {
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
