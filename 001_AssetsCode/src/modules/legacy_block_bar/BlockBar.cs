using System.Collections.Generic;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.modules.legacy_block_bar {
  /// <summary>
  /// A bar of maxActions blocks (clones of block, named block1, block2...), the first activeActions filled (opaque, the
  /// others faded); a tap on a block gives its 1-based number.
  /// </summary>
  public partial class BlockBar : MonoBehaviour {
    public Image block;
    readonly List<Image> blocks = new List<Image>();
    readonly Subject<int> _blockClicked = new Subject<int>();
    uint max, active;

    public IObservable<int> blockClicked => _blockClicked;
    public uint maxActions { get => max; set { max = value; draw(); } }
    public uint activeActions { get => active; set { active = value; draw(); } }

    void draw() {
      block.gameObject.SetActive(false);
      while (blocks.Count < max) {
        var b = Instantiate(block, block.transform.parent);
        var number = blocks.Count + 1;
        b.name = "block" + number;
        b.gameObject.EnsureComponent<UIClickForwarder>().onClick.subscribe(_ => _blockClicked.push(number));
        blocks.Add(b);
      }
      for (var i = 0; i < blocks.Count; i++) {
        blocks[i].gameObject.SetActive(i < max);
        blocks[i].applyAlpha(i < active ? 1 : .3f);
      }
    }
  }
}
