/*
 * Posts the player's Google account emails, plus an Android purchase token when one is given, to a
 * subscriptions server, and turns the text reply into an optional expiry date. The server base
 * address comes from an environment setting, with the constant as the fallback. Requests that
 * carry a token go to a separate endpoint. The reply is parsed as a Unix timestamp in
 * milliseconds, where a single dash means no subscription, and the timestamp is converted to local
 * time. Transport, parse and conversion failures all come back as error strings on the Left side.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using UnityEngine.Networking;
using DateTime = System.DateTime;

namespace com.beltelor.LORVARELGame.tlpiab {
  static class ServerSubscriptionValidator {
    public const string LORVAREL_SUBSCRIPTIONS_SERVER = "https://subscriptions.example/";
    /// <summary>
    /// Expression-bodied, so the setting is looked up on each access rather than cached here.
    /// </summary>
    static string server => Configuration.LORVARELSettings.env(nameof(LORVAREL_SUBSCRIPTIONS_SERVER)).getOrElse(LORVAREL_SUBSCRIPTIONS_SERVER);
    public static string CHECK_URL => server + "check";
    public static string CHECK_WITH_TOKEN_URL => server + "checkWithToken";

    /// Returns None if no subscription was found.
    public static Future<Either<string, Option<DateTime>>> validateSubscription(
      NonEmpty<ImmutableArray<string>> googleAccountEmails,
      Option<AndroidSubscriptionToken> subTokenOpt
    ) {
      try {
        var post = new WWWForm();
        // Each email is added under the same field name, so the form carries that field once per
        // account.
        foreach (var email in googleAccountEmails.a)
          post.AddField("emails", email);
        foreach (var subToken in subTokenOpt) {
          post.AddField("appSku", subToken.appSku);
          post.AddField("purchaseSku", subToken.purchaseSku);
          post.AddField("purchaseToken", subToken.purchaseToken);
        }
          
        var url = subTokenOpt.isSome ? CHECK_WITH_TOKEN_URL : CHECK_URL;
        var www = UnityWebRequest.Post(url, post);

        // Transport failures stay Left, and a reply is parsed and converted. For example, a reply
        // of "-" gives Right(None), while "abc" gives a Left parse error.
        return
          www.toFuture()
            .map(
              e => e.SelectMany(
                re => {
                  var dateOptResult = parseResponse(re.downloadHandler.text);
                  return dateOptResult.flatMapRight(opt => opt.fold<Either<string, Option<DateTime>>>(F.none<DateTime>(),
                           value => {
                             var localDateE = fromUTC(value);
                             return localDateE.mapRight(d => d.some());
                           }
                         )
                       );
                },
                (re, opt) => opt
              )
            );
      }
      catch (System.Exception e) {
        // An exception while building the request becomes an already completed future holding the
        // exception text as Left, so callers only handle the Either.
        return Future<Either<string, Option<DateTime>>>.successful(e.ToString());
      }
    }
    
    static Either<string, DateTime> fromUTC(long milliseconds) =>
      F.doTry(() => DateTimeExts.fromUnixTimestampInMilliseconds(milliseconds).ToLocalTime()).toEitherStr;

    /// <summary>
    /// A reply of exactly "-" means no subscription; anything else must parse as a long. For
    /// example, "1234" gives Right(Some(1234)).
    /// </summary>
    static Either<string, Option<long>> parseResponse(string text) =>
      text != "-" ? text.parseLong().mapRight(a => a.some()) : F.none<long>();
  }
}
