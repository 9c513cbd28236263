/*
 * Handles Android subscriptions by reacting to the purchase state of the in-app billing service.
 * On each emission it takes a token from the fresh purchase, or else from a file in the public
 * Downloads directory. It sends that token with the device's Google account names to the
 * validator. A server answer replaces the handler's state and deletes the stored token. Otherwise
 * the token is saved to that file, so a later emission can retry. The token struct serializes its
 * three strings for the file, and debug console commands read or delete it.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings.android.accounts;
using com.beltelor.LORVARELLib.Android.Bindings.android.os;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;

namespace com.beltelor.LORVARELGame.tlpiab {
  class SubscriptionHandlerAndroid : SubscriptionHandlerBase {
    /// <summary>
    /// Set true before each validator request and set false when the request's result is mapped. It
    /// is exposed read-only through contactingServer.
    /// </summary>
    readonly IRxRef<bool> _contactingServer = new RxRef<bool>(false);
    public override IRxVal<bool> contactingServer => _contactingServer;

    public SubscriptionHandlerAndroid(ITLPSupportedIAB iab, SubscriptionIAP iap) : base(iab, iap) {
      // Computed once, so the console commands and the purchase handling use the same file for
      // this IAP.
      var dataFilePath = AndroidSubscriptionToken.dataFilePath(iap);

      // The commands are registered each time the debug console is shown.
      DConsole.instance.onShow += dc => {
        var sc = dc.registrarFor(nameof(SubscriptionHandlerAndroid));
        sc.register("readTokenFromSD", () => AndroidSubscriptionToken.readTokenFromSD(dataFilePath));
        sc.register("deleteTokenFromSD", () => AndroidSubscriptionToken.deleteTokenFromSD(dataFilePath));
      };

      // Runs on every emission, including ones with no purchase, in which case any token stored on
      // disk is used instead.
      iab.getState(iap).isPurchased.subscribe(purchaseDetailsOpt => {
        if (Log.d.isDebug()) Log.d.debug($"Subscription purchase data: {purchaseDetailsOpt}");
        if (purchaseDetailsOpt.isSome && accountsOpt.isNone) Log.d.error("No google accounts found after purchasing subscription!");
        // With no Google accounts the loop body never runs and nothing is checked, since the
        // validator needs at least one email.
        foreach (var accounts in accountsOpt) {
          // Either we have subscription token data (because of purchasing after having connection),
          // OR we don't and we should get it from shared disk
          var
          newTokenOptF =
            purchaseDetailsOpt.fold(
              () => Future.successful(AndroidSubscriptionToken.readTokenFromSD(dataFilePath)),
              f => f.map(d => new AndroidSubscriptionToken(GeneratedBuildInfo.bundleIdentifier, d.sku, d.token).some())
            );

          // Based on response, decide what to do with sub token data (if any)
          newTokenOptF
            .flatMap(tokenOpt =>
              checkSubscription(accounts, tokenOpt)
                .map(s => F.t(s, tokenOpt))
            )
            .onComplete(t => {
              var state = t._1;
              var tokenOpt = t._2;
              // Only a state that reports contact with the server replaces the handler's state.
              // Otherwise the current state is kept and any token is persisted for a later
              // attempt.
              if (state.contactedWithServer) {
                // We've got an answer from the server - set state and clean token data
                this.state.value = state;
                AndroidSubscriptionToken.deleteTokenFromSD(dataFilePath);
              }
              else {
                // We couldn't get server response, save token to disk
                foreach (var newToken in tokenOpt) newToken.saveTokenToSD(dataFilePath);
              }
            });
        }
      });
    }

    /// <summary>
    /// Static, so Google accounts are read when the type is initialized. It is None when the device
    /// reports no accounts.
    /// </summary>
    static readonly Option<NonEmpty<ImmutableArray<string>>> accountsOpt =
      AccountManager.getGoogleAccounts()
        .map(a => a.name)
        .toNonEmpty();

    /// <summary>
    /// Maps the validator result to a State: Left becomes noInfo, Right(None) becomes
    /// notSubscribed, and Right(Some(date)) becomes hasDate with that date.
    /// </summary>
    Future<State> checkSubscription(
      NonEmpty<ImmutableArray<string>> accounts, Option<AndroidSubscriptionToken> subTokenOpt
    ) {
      if (Log.d.isDebug()) Log.d.debug(
        $"Checking subscription for {"accounts"}: [{accounts.a.mkString(", ")}], {"subTokenOpt"}: {subTokenOpt}"
      );

      _contactingServer.value = true;
      return
        ServerSubscriptionValidator.validateSubscription(accounts, subTokenOpt)
          .map(result => {
            _contactingServer.value = false;

            return result.fold(
              err => {
                Log.d.error($"Connection error while validating subscription: {err}");
                // we encountered an error communicating with server
                return State.noInfo;
              },
              dateOpt => {
                if (Log.d.isDebug()) Log.d.debug($"Checking subscription result: {dateOpt}");
                return dateOpt.fold(State.notSubscribed, State.hasDate);
              }
            );
          });
    }
  }

  struct AndroidSubscriptionToken {
    public readonly string appSku;
    public readonly string purchaseSku;
    public readonly string purchaseToken;

    /// <summary>
    /// The file name includes the IAP's unique id, so each subscription product gets its own token
    /// file.
    /// </summary>
    public static PathStr dataFilePath(SubscriptionIAP iap) =>
      PathStr.a(Environment.getExternalStoragePublicDirectoryDownloads().getPath()) /
      $"ValsaViaGamesData_{iap.uniqueId}.data";

    public AndroidSubscriptionToken(string appSku, string purchaseSku, string purchaseToken) {
      this.appSku = appSku;
      this.purchaseSku = purchaseSku;
      this.purchaseToken = purchaseToken;
    }

    public override string ToString() =>
      $"{nameof(AndroidSubscriptionToken)}[" +
      $"{nameof(appSku)}: {appSku}, " +
      $"{nameof(purchaseSku)}: {purchaseSku}, " +
      $"{nameof(purchaseToken)}: {purchaseToken}" +
      "]";

    public void saveTokenToSD(PathStr path) {
      try {
        if (Log.d.isInfo()) Log.d.info($"{nameof(saveTokenToSD)}({path})");
        // Failures are logged and swallowed, so the caller is not told when the token wasn't
        // saved.
        File.WriteAllBytes(path, serializedRW.serialize(this).toArray());
      }
      catch (Exception e) {
        Log.d.error($"Exception in {nameof(saveTokenToSD)}", e);
      }
    }

    /// <summary>
    /// Returns None when the file is missing, when reading throws (the error is logged), or when
    /// the bytes don't deserialize. In the last case the file is deleted so the same bad data isn't
    /// read again.
    /// </summary>
    public static Option<AndroidSubscriptionToken> readTokenFromSD(PathStr path) =>
      F.doTry(() =>
          File.Exists(path)
            .opt(() => {
              var deserialized = serializedRW.deserialize(File.ReadAllBytes(path));
              var result = deserialized.map(a => a.value);
              if (result.isNone) {
                if (Log.d.isInfo()) Log.d.info($"Can't deserialize {path}, deleting.");
                deleteTokenFromSD(path);
              }
              return result;
            }).flatten()
        ).getOrLog("Error in readTokenFromSD")
        .flatten();

    public static void deleteTokenFromSD(PathStr path) {
      try {
        // File.Delete does not throw for a missing file, so calling this after a check with no
        // stored token only logs on other I/O errors.
        File.Delete(path);
      }
      catch (Exception e) {
        Log.d.error($"Exception in {nameof(deleteTokenFromSD)}", e);
      }
    }

    /// <summary>
    /// Stores the three strings as nested pairs ((appSku, purchaseSku), purchaseToken). The map
    /// flattens the pairs on read and unflattens them on write, so this field order must stay fixed
    /// for existing files to read back.
    /// </summary>
    public static ISerializedRW<AndroidSubscriptionToken> serializedRW =
      SerializedRW.and(SerializedRW.and(SerializedRW.str, SerializedRW.str), SerializedRW.str)
        .map(_t => {
          var flat = _t.flatten();
          return new AndroidSubscriptionToken(flat._1, flat._2, flat._3).some();
        }, token => F.t(token.appSku, token.purchaseSku, token.purchaseToken).unflatten());
  }
}
