/*
 * Exposes a factory for subscription handlers on Android only. On every other platform the factory
 * is None.
 */
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELGame.tlpiab {
  public static class SubscriptionHandler {
    public delegate ISubscriptionHandler Factory(ITLPSupportedIAB iab, SubscriptionIAP iap);

    public static readonly Option<Factory> factory =
      Application.platform == RuntimePlatform.Android
      ? ((Factory) ((iab, iap) => new SubscriptionHandlerAndroid(iab, iap))).some()
      : Option<Factory>.None;
  }
}
