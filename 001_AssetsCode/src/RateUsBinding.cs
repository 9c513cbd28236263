using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code {
  /// <summary>The rate-us dialog; hidden until asked for.</summary>
  public partial class RateUsBinding : MonoBehaviour {
    public UIClickForwarder rate, later;
    bool joined;

    public void init() => gameObject.SetActive(false);

    /// <summary>Opens the dialog unless the player has rated: rate opens the store page, later closes it.</summary>
    public void show() {
      var rated = PrefVal.player.boolean("rate_us_rated", false);
      if (rated.value) return;
      if (!joined) {
        joined = true;
        rate.onClick.subscribe(_ => {
          rated.value = true;
          Application.OpenURL($"market://details?id={Application.identifier}");
          gameObject.SetActive(false);
        });
        later.onClick.subscribe(_ => gameObject.SetActive(false));
      }
      gameObject.SetActive(true);
    }
  }
}
