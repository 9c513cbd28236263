/*
 * UI elements fed by the game models. RefillTimer shows a once-per-second countdown while fuel is
 * below maximum. WorldFuel draws fuel on a block bar, shows the refill button only while fuel is
 * below maximum, and exposes taps on it. WorldTotalStars writes the world's total star count into
 * text.
 */
using Assets.Code.Models;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Sounds;
using Assets.modules.legacy_block_bar;
using com.beltelor.LORVARELGame.Components.Controller;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using InControl;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.ScreenElements {
  class RefillTimer : MonoBehaviour, IAdvancedScreenElement, IMB_Start, IMB_OnEnable {
    public string prefix;
    public Text timer;
    AdvancedGameModel model;

    public void Start() {
      timer.text = "";
    }

    public void OnEnable() {
      // Calls tick once per second while enabled.
      ASync.EveryXSeconds(1, this, () => {
        tick();
        return true;
      });
    }

    public void initAdvanced(AdvancedGameModel model) {
      this.model = model;
    }

    void tick() {
      // Before initAdvanced runs, the model is null and ticks do nothing.
      if (model == null) return;
      if (model.currentFuel.value < model.maxFuel) {
        timer.gameObject.SetActive(value: true);
        var timeLeft = model.timeTillRefill();
        // With an empty prefix and 5 min 7 s left this shows "5:07"; minutes are not padded and
        // whole hours are dropped.
        timer.text = string.Format("{0}{1}:{2:D2}", prefix, timeLeft.Minutes, timeLeft.Seconds);
      }
      else {
        // At full fuel the text is cleared, but the timer object stays active.
        timer.text = "";
      }
    }
  }

  public class WorldFuel : MonoBehaviour, IAdvancedScreenElement {
    [SerializeField, NotNull] BlockBar bar;
    [SerializeField, NotNull] GameObject refillButton;

    /// <summary>Taps on the refill button.</summary>
    public IObservable<Unit> refillClick => refillButton.EnsureComponent<UIClickForwarder>().onClick;

    public void initAdvanced(AdvancedGameModel model) {
      // Sets the bar size once from the model's maximum fuel; later changes to maximum fuel are
      // not reflected.
      bar.maxActions = (uint)model.maxFuel;
      model.currentFuel.subscribeWhileAlive(gameObject, f => {
        bar.activeActions = f;
        refillButton.SetActive(f < model.maxFuel);
      });
    }
  }

  class WorldTotalStars : MonoBehaviour, IWorldBoundedScreenElement {
    public Text text;

    public void init(WorldModel world) {
      world.totalStars.subscribeWhileAlive(gameObject, num => {
        text.text = num.ToString();
      });
    }
  }
}
