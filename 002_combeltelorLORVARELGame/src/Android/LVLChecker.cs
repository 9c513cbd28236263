/*
 * Verifies a license response from LVLService and reduces it to an optional error message. The
 * public check fetches a response within the timeout and verifies its signature over the UTF-8
 * bytes of signedData against the given key. It then parses signedData into ResponseData and
 * compares the parsed fields with the response's own fields. The returned future completes
 * successfully in every branch shown: None means all checks passed, and Some carries the first
 * failure, including a service exception rendered with ToString.
 */
using System;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Android {
  public static class LVLChecker {
    /// <summary>
    /// Overload for a key given as base64 text; it is decoded here and passed to the byte-array
    /// overload, so malformed base64 throws instead of producing Some.
    /// </summary>
    public static Future<Option<string>> check(
      Duration timeout, string base64PublicKey
    ) { return check(timeout, Convert.FromBase64String(base64PublicKey)); }

    public static Future<Option<string>> check(
      Duration timeout, byte[] publicKey
    ) {
      // Failures are wrapped as successful futures holding Some(message), so callers inspect the
      // option rather than handling a failed future.
      Fn<string, Future<Option<string>>> failedFuture = msg => Future.successful(msg.some());
      return LVLService.check(timeout).flatMap(
        responseTry => responseTry.fold(
          response => {
            var bytes = System.Text.Encoding.UTF8.GetBytes(response.signedData);
            var signature = Convert.FromBase64String(response.signature);
            // The signature is checked before parsing, so no field of unverified data reaches the
            // comparisons below.
            var verified = CryptUtil.VerifySignature_2048_Bit_PKCS1_v1_5(bytes, signature, publicKey);
            if (!verified) return failedFuture("Cannot validate server response!");
            return ResponseData.parse(response.signedData).fold(
              failedFuture,
              parsedData => {
                var possibleError = check(response, parsedData);
                return possibleError.fold(
                  () => Future.successful(F.none<string>()),
                  failedFuture
                );
              }
            );
          },
          ex => failedFuture(ex.ToString())
        )
      );
    }

    /// <summary>
    /// Checks run in a fixed order and the first mismatch wins; each message appends both the raw
    /// response and the parsed data. A response passes only when codes, nonce, package and version
    /// agree, userId is non-empty and the response code is 0.
    /// </summary>
    static Option<string> check(LVLService.Response response, ResponseData parsedData) {
      Fn<string, Option<string>> pre = prefix => F.some(
        prefix + ": [response=" + response + "] [parsed=" + parsedData + "]"
      );
      if (response.responseCode != parsedData.responseCode) return pre("Response codes don't match");
      if (response.nonce != parsedData.nonce) return pre("Nonce doesn't match");
      if (response.packageName != parsedData.packageName) return pre("Package name doesn't match");
      if (response.versionCode != parsedData.versionCode) return pre("Version code doesn't match");
      if (string.IsNullOrEmpty(parsedData.userId)) return pre("User ID is empty");
      if (parsedData.responseCode != 0) return pre("Bad response code");
      return F.none<string>();
    }

    struct ResponseData {
      public readonly int responseCode;
      public readonly long nonce;
      public readonly long timestamp;
      public readonly string packageName;
      public readonly string versionCode;
      public readonly string userId;
      public readonly string extra;

      public ResponseData(
        int responseCode, long nonce, long timestamp, string packageName,
        string versionCode, string userId, string extra
      ) {
        this.responseCode = responseCode;
        this.nonce = nonce;
        this.timestamp = timestamp;
        this.packageName = packageName;
        this.versionCode = versionCode;
        this.userId = userId;
        this.extra = extra;
      }

      public override string ToString() { return $"responseCode: {responseCode}, nonce: {nonce}, timestamp: {timestamp}, packageName: {packageName}, versionCode: {versionCode}, userId: {userId}, extra: {extra}"; }

      public static Either<string, ResponseData> parse(string signedData) {
        // Splitting with a limit of 2 keeps any further colons in the extra part:
        // "0|7|pkg|3|u|99:a:b" gives main data "0|7|pkg|3|u|99" and extra "a:b"; with no colon,
        // extra becomes empty.
        var signedParts = signedData.Split(new[] { ':' }, 2);
        var signedMainData = signedParts[0];
        var extraData = signedParts.get(1).getOrElse("");

        var parts = signedMainData.Split('|');
        // Fields past the sixth are ignored.
        if (parts.Length < 6) return F.left<string, ResponseData>("Wrong number of fields.");

        var responseCodeE = parts[0].parseInt();
        var nonceE = parts[1].parseLong();
        var packageName = parts[2];
        var versionCode = parts[3];
        var userId = parts[4];
        var timestampE = parts[5].parseLong();

        // Parse failures are reported in field order: a bad response code wins over a bad nonce,
        // which wins over a bad timestamp.
        return responseCodeE.flatMapRight(
          responseCode => nonceE.flatMapRight(
            nonce => timestampE.mapRight(
              timestamp => new ResponseData(
                responseCode, nonce, timestamp, packageName, versionCode, userId, extraData
              )
            )
          )
        );
      }
    }
  }
}
