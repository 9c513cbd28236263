/*
 * Base for screens that offer to buy either one item or all content. The MonoBehaviour holds the
 * serialized buttons and price labels. The nested Init screen wraps it: on construction it hides
 * both buttons and clears both prices, and a button appears only when its store price arrives.
 * Each price setter keeps its own subscription, so calling it again cancels the pending lookup
 * before starting a new one. disableNoAds switches the configured objects on or off.
 */
using Assets.Code.Utils;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Code.Screens.Unlock {
  public abstract class ItemUnlockScreen : ScreenBehaviour {
    #pragma warning disable CS0649
    [SerializeField] protected UIClickForwarder _buyOneItem;
    [SerializeField] protected UIClickForwarder _buyAllContent;
    [SerializeField] protected Text oneItemPrice;
    [SerializeField] protected Text allContentPrice;
    #pragma warning restore CS0649
    [SerializeField] GameObject[] noAdsObjectsToEnable;
    [SerializeField] GameObject[] noAdsObjectsToDisable;

    public abstract class Init : DefaultScreen, IHasBuyWholeGameButton {
      readonly ItemUnlockScreen backing;
      public UIClickForwarder buyOneItem => backing._buyOneItem;
      public UIClickForwarder buyAllContent => backing._buyAllContent;

      public bool buyAllContentActive {
        get { return buyAllContent.gameObject.activeSelf; }
        set { buyAllContent.gameObject.SetActive(value); }
      }

      /// <summary>
      /// Always true for this screen type.
      /// </summary>
      public bool buyAllContentHasPrice => true;

      protected Init(
        ItemUnlockScreen backing, Screens.enums.ScreensEnum screenType, string nameSuffix = null
      ) : base(screenType, nameSuffix) {
        this.backing = backing;
        backing._buyOneItem.gameObject.SetActive(false);
        backing._buyAllContent.gameObject.SetActive(false);
        // Both labels stay empty until a store price completes.
        backing.oneItemPrice.text = backing.allContentPrice.text = "";
      }

      public override GameObject gameObject => backing.gameObject;

      /// <summary>
      /// Virtual so that subclasses can count their extra buttons as well.
      /// </summary>
      public virtual bool hasActiveButtons =>
        backing._buyOneItem.gameObject.activeSelf || backing._buyAllContent.gameObject.activeSelf;

      Option<ISubscription> oneItemPriceSubscription = F.none<ISubscription>();
      Option<ISubscription> allContentPriceSubscription = F.none<ISubscription>();

      public void setItemPrice(IAPState purchase) =>
        setPrice(purchase, backing._buyOneItem, backing.oneItemPrice, ref oneItemPriceSubscription);

      public void setAllContentPrice(IAPState purchase) =>
        setPrice(purchase, backing._buyAllContent, backing.allContentPrice, ref allContentPriceSubscription);

      /// <summary>
      /// The previous pending price subscription, if any, is cancelled first. Then the setter
      /// subscribes to the store price; when the price completes, the button is activated and the
      /// label shows the price. subscriptionOpt is passed by ref so the caller's field holds the
      /// new subscription. A button that is already shown stays shown while the new price loads.
      /// </summary>
      public static void setPrice(
        IAPState iapState, Component button, Text text, ref Option<ISubscription> subscriptionOpt
      ) {
        foreach (var subscription in subscriptionOpt)
          subscription.unsubscribe();
        subscriptionOpt = F.some(
          iapState.storePrice
          .onCompleteCancellable(price => {
            button.gameObject.SetActive(true);
            text.text = price.price;
          })
        );
      }

      public void disableNoAds() {
        foreach (var go in backing.noAdsObjectsToEnable) go.SetActive(true);
        foreach (var go in backing.noAdsObjectsToDisable) go.SetActive(false);
      }
    }
  }
}
