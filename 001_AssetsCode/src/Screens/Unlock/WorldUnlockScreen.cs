/*
 * Unlock screen for one world, adding a coin-purchase button and a price label to the base buy and
 * ad options. On each enter it reads the currently selected world and requests that world's store
 * price for the single-item button.
 */
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Unlock {
  public class WorldUnlockScreen : ItemUnlockScreenWithAds {
    #pragma warning disable CS0649
    [SerializeField] UIClickForwarder _buyWithCoins;
    [SerializeField] Text _coinPrice;
    #pragma warning restore CS0649

    public class Init : ItemUnlockScreenWithAds.Init {
      readonly WorldUnlockScreen backing;
      readonly IRxVal<Models.WorldModel> selectedWorld;

      public Init(
        WorldUnlockScreen backing,
        Future<LORVARELAds> adsF, LORVARELAnalytics analytics,
        IRxVal<Models.WorldModel> selectedWorld
      ) : base(backing, adsF, analytics, Screens.enums.ScreensEnum.WorldUnlock) {
        this.backing = backing;
        this.selectedWorld = selectedWorld;
      }

      public UIClickForwarder buyWithCoins => backing._buyWithCoins;
      public Text coinPrice => backing._coinPrice;

      /// <summary>
      /// The coin button counts as active alongside the base buy and ad buttons.
      /// </summary>
      public override bool hasActiveButtons => base.hasActiveButtons || backing._buyWithCoins.gameObject.activeSelf;

      public override void onEnter() {
        base.onEnter();
        // The selected world is read once per enter, so a change while the screen is shown does
        // not update the price; each call also cancels the previous pending price lookup.
        setItemPrice(selectedWorld.value.purchaseInfo);
      }

      public override GameObject gameObject => backing.gameObject;
    }
  }
}
