// Stands in for the store's in-app billing service: nothing is purchased until a test's own call to purchase().
using System.Collections.Generic;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.Purchases {
  public partial class StandInIAB : ITLPSupportedIAB {
    readonly Dictionary<string, IRxRef<Option<Future<PurchaseDetails>>>> purchases = new Dictionary<string, IRxRef<Option<Future<PurchaseDetails>>>>();

    IRxRef<Option<Future<PurchaseDetails>>> purchased(SubscriptionIAP iap) {
      if (!purchases.TryGetValue(iap.uniqueId, out var p)) purchases[iap.uniqueId] = p = RxRef.a(F.none<Future<PurchaseDetails>>());
      return p;
    }

    public IAPState getState(SubscriptionIAP iap) => new IAPState(Future<IAPPrice>.unfulfilled, purchased(iap));
    public IRxVal<bool> isPurchased(SubscriptionIAP iap) => purchased(iap).map(p => p.isSome);
    public void purchase(SubscriptionIAP iap, PurchaseDetails details) => purchased(iap).value = Future.successful(details).some();
  }
}
