/*
 * Keeps a grid that maps cells to blocks, and a view that fires a UnityEvent for each state of a
 * block action. Each block records itself in a static set while it is enabled and registers with
 * the current grid when one exists. createInstance then registers every block in that set, so
 * blocks enabled before or after the grid was made both end up in it. Lookups treat destroyed
 * blocks as empty cells and remove their entries.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using UnityEngine.Events;

namespace Code.Blocks {
  /// <summary>A block of the block levels; it registers itself with the current grid while enabled.</summary>
  public partial class Block : MonoBehaviour {
    public bool canBeMined = true;
    /// <summary>The block spawned in this one's place when it is mined.</summary>
    [SerializeField] Block _nextBlockState;
    public Option<Block> nextBlockState => F.opt(_nextBlockState);

    /// <summary>
    /// Enabled blocks are kept here so that a grid made later can pick up blocks enabled before it
    /// existed.
    /// </summary>
    internal static readonly HashSet<Block> live = new HashSet<Block>();

    public void OnEnable() {
      live.Add(this);
      // If no grid is current, this only records the block in live, and createInstance registers
      // it later.
      foreach (var grid in BlockGridManager.current) grid.register(this);
    }

    public void OnDisable() {
      live.Remove(this);
      foreach (var grid in BlockGridManager.current) grid.unregister(this);
    }
  }

  /// <summary>Shows a block action's state; each state fires its own events (animations).</summary>
  public partial class BlockActionIndicator : MonoBehaviour {
    public enum ActionState { Started, Completed, Invalid, Cancelled, Stopped }

    [SerializeField] UnityEvent started = new UnityEvent(), completed = new UnityEvent(),
      invalid = new UnityEvent(), cancelled = new UnityEvent(), stopped = new UnityEvent();

    public void invokeEvents(ActionState state) {
      switch (state) {
        case ActionState.Started: started.Invoke(); break;
        case ActionState.Completed: completed.Invoke(); break;
        case ActionState.Invalid: invalid.Invoke(); break;
        case ActionState.Cancelled: cancelled.Invoke(); break;
        case ActionState.Stopped: stopped.Invoke(); break;
        // This is reached only by a cast value outside the five states.
        default: throw new ArgumentOutOfRangeException(nameof(state), state, null);
      }
    }
  }

  /// <summary>The grid of blocks, with cells of blockWidth x blockHeight and cell (0,0) at the origin.</summary>
  public partial class BlockGridManager : IDisposable {
    public static Option<BlockGridManager> current { get; private set; }

    readonly float blockWidth, blockHeight;
    readonly Dictionary<Point2D, Block> blocks = new Dictionary<Point2D, Block>();

    BlockGridManager(float blockWidth, float blockHeight) {
      this.blockWidth = blockWidth;
      this.blockHeight = blockHeight;
    }

    /// <summary>Makes the current grid, holding every enabled block.</summary>
    public static BlockGridManager createInstance(float blockWidth, float blockHeight) {
      var grid = new BlockGridManager(blockWidth, blockHeight);
      current = F.some(grid);
      foreach (var block in Block.live) grid.register(block);
      return grid;
    }

    /// <summary>
    /// A later block in the same cell replaces the earlier one. The cell comes from the block's
    /// position when it registers.
    /// </summary>
    internal void register(Block block) => blocks[worldToGridPos(block.transform.position)] = block;

    internal void unregister(Block block) {
      var pos = worldToGridPos(block.transform.position);
      // The cell is removed only while it still holds this block, so disabling a block that was
      // replaced leaves the newer block registered.
      if (blocks.TryGetValue(pos, out var b) && b == block) blocks.Remove(pos);
    }

    /// <summary>The cell's centre.</summary>
    public Vector2 gridToWorldPos(Point2D p) => new Vector2((p.x + 0.5f) * blockWidth, (p.y + 0.5f) * blockHeight);

    /// <summary>
    /// FloorToInt rounds down, not toward zero. With blockWidth 2, x = 3.9 gives cell 1 and x =
    /// -0.1 gives cell -1.
    /// </summary>
    public Point2D worldToGridPos(Vector3 v) =>
      new Point2D(Mathf.FloorToInt(v.x / blockWidth), Mathf.FloorToInt(v.y / blockHeight));

    public Option<Block> getBlock(Point2D p) {
      // Unity's bool check on b treats a destroyed block as absent. Its stale entry is then
      // dropped so later lookups skip it.
      if (blocks.TryGetValue(p, out var b) && b) return F.some(b);
      blocks.Remove(p);
      return F.none<Block>();
    }

    public bool isPositionTaken(Point2D p) => getBlock(p).isSome;

    public void Dispose() {
      blocks.Clear();
      // current is cleared only when this grid is the current one, so disposing an older grid
      // leaves a newer one in place.
      if (current.exists(this)) current = F.none<BlockGridManager>();
    }
  }
}
