/*
 * The start screen's two buttons push open-screen events, one for world select and one for the
 * mini-games menu. Those events open with remember on, so the start screen goes onto the history
 * and back returns to it.
 */
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens {
  /// <summary>The first screen: play leads to world select, mini-games to the mini-games menu.</summary>
  public partial class StartScreenBinding : ScreenBehaviour {
    public UIClickForwarder play, miniGames;

    public partial class Init : DefaultScreen {
      readonly StartScreenBinding backing;

      public Init(StartScreenBinding backing, IObserver<ScreenEvent> events) : base(ScreensEnum.Start) {
        this.backing = backing;
        // The button subscriptions are made once, in the constructor.
        backing.play.onClick.subscribe(_ => events.push(new ScreenEventOpenScreen(ScreensEnum.WorldSelect)));
        backing.miniGames.onClick.subscribe(_ => events.push(new ScreenEventOpenScreen(ScreensEnum.MiniGames)));
      }

      public override GameObject gameObject => backing.gameObject;
    }
  }
}
