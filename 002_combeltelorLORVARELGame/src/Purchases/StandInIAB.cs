// Stands in for the store's in-app billing service: it knows prices; nothing is purchased until a test's own call to purchase().
using System.Collections.Generic;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.Purchases {
  public partial class StandInIAB : ITLPSupportedIAB {
    /// <summary>The last one made (the running game's store), so a test can make a purchase in it.</summary>
    public static StandInIAB last { get; private set; }
    public StandInIAB() { last = this; }
    readonly Dictionary<string, IRxRef<Option<Future<PurchaseDetails>>>> purchases = new Dictionary<string, IRxRef<Option<Future<PurchaseDetails>>>>();

    IRxRef<Option<Future<PurchaseDetails>>> purchased(SubscriptionIAP iap) {
      if (!purchases.TryGetValue(iap.uniqueId, out var p)) purchases[iap.uniqueId] = p = RxRef.a(F.none<Future<PurchaseDetails>>());
      return p;
    }

    /// <summary>The store's prices by product id (set by the host); a listed product's price arrives half a second after it is asked for.</summary>
    public static readonly Dictionary<string, string> prices = new Dictionary<string, string>();

    public IAPState getState(SubscriptionIAP iap) => new IAPState(
      prices.TryGetValue(iap.uniqueId, out var p) ? Future.delay(Duration.fromSeconds(.5f), new IAPPrice(p)) : Future<IAPPrice>.unfulfilled,
      purchased(iap)
    );
    /// <summary>Answers unpaid unless a test has purchased it.</summary>
    public Future<bool> buy(SubscriptionIAP iap) => Future.successful(purchased(iap).value.isSome);
    public IRxVal<bool> isPurchased(SubscriptionIAP iap) => purchased(iap).map(p => p.isSome);
    public void purchase(SubscriptionIAP iap, PurchaseDetails details) => purchased(iap).value = Future.successful(details).some();
  }
}
