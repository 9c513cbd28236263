using UnityEngine;

namespace Assets.modules.legacy_block_bar {
  /// <summary>A bar of blocks, activeActions of maxActions filled.</summary>
  public partial class BlockBar : MonoBehaviour {
    public uint maxActions, activeActions;
  }
}
