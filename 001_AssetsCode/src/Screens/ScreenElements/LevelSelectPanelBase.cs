/*
 * Base for level-select panels. Subclasses register LevelButtons in level order with add, and
 * every button's clicks are merged into one levelButtonClick stream. refresh binds each button to
 * the stored world with a LevelId equal to its list index. It runs on every OnEnable with whatever
 * world init last stored.
 */
using System.Collections.Generic;
using Assets;
using Assets.Code.Models;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.Screens.ScreenElements {
  public abstract class LevelSelectPanelBase : UIBehaviour, IWorldBoundedScreenElement {
    #pragma warning disable 169
    protected readonly List<LevelButton> buttons = new List<LevelButton>();
    protected readonly Subject<LevelId> _levelButtonClick = new Subject<LevelId>();
    private WorldModel world;

    public Observable<LevelId> levelButtonClick => _levelButtonClick;
    #pragma warning restore 169

    public void init(WorldModel world) {
      this.world = world;
    }

    protected override void OnEnable() {
      refresh();
    }

    /// <summary>Adds a button (in level order); its taps go to levelButtonClick.</summary>
    protected void add(LevelButton button) {
      buttons.Add(button);
      button.click.subscribe(_levelButtonClick.push);
    }

    protected void refresh() {
      for (var num = 0; num < buttons.Count; num++) {
        var button = buttons[num];
        // The index is the level number, so the button order from add is the level order: the
        // third button added gets LevelId(2).
        button.setWorld(world, new LevelId(num));
      }
    }
  }
}
