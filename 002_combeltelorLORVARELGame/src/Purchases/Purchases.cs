/*
 * Declares the billing interface the framework uses, the subscription product it sells, the
 * purchase details the store returns, and IAPState, which pairs a product's price future with a
 * reactive purchase state. Through IAPState, code can wait for a price and follow purchase changes
 * without knowing which store implementation is behind it.
 */
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.Purchases {
  /// <summary>The in-app billing the framework uses.</summary>
  public interface ITLPSupportedIAB {
    IAPState getState(SubscriptionIAP iap);
    IRxVal<bool> isPurchased(SubscriptionIAP iap);
    /// <summary>The store's purchase flow; completes with whether it was paid.</summary>
    Future<bool> buy(SubscriptionIAP iap);
  }

  public partial class SubscriptionIAP {
    /// <summary>
    /// This is the store's product id; StandInIAB keys its prices and purchases by it.
    /// </summary>
    public readonly string uniqueId;
    public SubscriptionIAP(string uniqueId) { this.uniqueId = uniqueId; }
    public override string ToString() => $"SubscriptionIAP({uniqueId})";
  }

  public interface ISubscriptionHandler {
    IRxVal<bool> contactingServer { get; }
    SubscriptionIAP iap { get; }
    IRxVal<bool> subscriptionActive { get; }
  }

  public partial class PurchaseDetails {
    public readonly string sku, token;
    public PurchaseDetails(string sku, string token) { this.sku = sku; this.token = token; }
    /// <summary>
    /// Only the sku is shown, so logging a purchase never prints its token.
    /// </summary>
    public override string ToString() => $"PurchaseDetails({sku})";
  }
}

namespace com.beltelor.LORVARELGame.tlpiab {
  public partial class IAPPrice {
    public readonly string price;
    public IAPPrice(string price) { this.price = price; }
  }

  /// <summary>A product's store price and its purchase (Some with the details once bought).</summary>
  public partial class IAPState {
    public readonly Future<IAPPrice> storePrice;
    /// <summary>
    /// None means not purchased; Some holds a future of the purchase details.
    /// </summary>
    public readonly IRxVal<Option<Future<Purchases.PurchaseDetails>>> isPurchased;

    public IAPState(Future<IAPPrice> storePrice, IRxVal<Option<Future<Purchases.PurchaseDetails>>> isPurchased) {
      this.storePrice = storePrice; this.isPurchased = isPurchased;
    }
  }
}
