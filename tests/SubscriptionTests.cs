/*
 * Checks how the subscription handler for Android talks to a local SubscriptionServer whose
 * address it reads from an environment variable. It first sends /check with the emails. Once the
 * store reports a purchase, it sends /checkWithToken with the token. The state is stored in
 * PlayerPrefs as base64: a case byte, followed for case 2 by the DateTime.ToBinary bytes. When the
 * server cannot be reached, the saved state and the store decide, and the purchase token is kept
 * in a file in the downloads folder until the server has answered.
 */
using System.IO;
using System.Linq;
using System.Threading;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using StandInServers;
using UnityEngine;

namespace Tests {
  public class SubscriptionTests : IDisposable {
    /// <summary>
    /// The iap is static and shared by all tests. The prefs key and the token file name are derived
    /// from its id.
    /// </summary>
    static readonly SubscriptionIAP iap = new SubscriptionIAP("sub.monthly");
    const string stateKey = "subscription-state-sub.monthly";
    /// <summary>
    /// Not readonly, because the token test replaces the server partway through.
    /// </summary>
    SubscriptionServer server = new SubscriptionServer();
    readonly StandInIAB iab = new StandInIAB();

    public SubscriptionTests() {
      EngineHost.reset(); AndroidDevice.reset(); PlayerPrefs.DeleteAll();
      Application.platform = RuntimePlatform.Android;
      serve();
    }
    public void Dispose() => server.Dispose();

    /// <summary>
    /// Must run again whenever server is replaced, because the url belongs to the new server.
    /// </summary>
    void serve() => Environment.SetEnvironmentVariable("LORVAREL_SUBSCRIPTIONS_SERVER", server.url);
    static ISubscriptionHandler handler(StandInIAB iab) => SubscriptionHandler.factory.get(iab, iap);
    static void settle(ISubscriptionHandler h) {
      // Polls for up to 1000 rounds, sleeping 2 ms and stepping the engine each time, then fails
      // if the handler is still contacting the server.
      for (var i = 0; i < 1000 && h.contactingServer.value; i++) { Thread.Sleep(2); EngineHost.step(); }
      Assert.False(h.contactingServer.value);
    }
    static byte[] saved() => Convert.FromBase64String(PlayerPrefs.GetString(stateKey));
    static string tokenFile => Path.Combine(AndroidDevice.downloadsDirectory, $"ValsaViaGamesData_{iap.uniqueId}.data");
    /// <summary>
    /// Joins the pairs in order as key=value with escaped values, for example ("a", "b c") gives
    /// "a=b%20c".
    /// </summary>
    static string form(params string[] kv) => string.Join("&", Enumerable.Range(0, kv.Length / 2).Select(i => kv[2 * i] + "=" + Uri.EscapeDataString(kv[2 * i + 1])));

    [Fact] public void handlerAsksServerWithEmailsThenToken() {
      var h = handler(iab);
      Assert.True(h.contactingServer.value);
      settle(h);
      Assert.False(h.subscriptionActive.value);
      var expiry = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeMilliseconds();
      server.expiryMillis = expiry;
      iab.purchase(iap, new PurchaseDetails("sku.monthly", "tok-1"));
      settle(h);
      Assert.True(h.subscriptionActive.value);
      Assert.Equal(new[] {
        ("/check", form("emails", "player@example.com")),
        ("/checkWithToken", form("emails", "player@example.com", "appSku", GeneratedBuildInfo.bundleIdentifier, "purchaseSku", "sku.monthly", "purchaseToken", "tok-1"))
      }, server.requests.ToArray());
      // Byte 0 is the case (2 here) and bytes 1 to 8 are the expiry as a local DateTime. The
      // expiry equals the server's milliseconds in local time.
      var date = DateTime.FromBinary(BitConverter.ToInt64(saved(), 1));
      Assert.Equal((2, DateTimeKind.Local), (saved()[0], date.Kind));
      Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(expiry).LocalDateTime, date);
    }

    // Server down: the saved state (case byte, then its data) and the store decide, and it is saved back unchanged.
    [Fact] public void savedStateAndStoreDecideWhileServerIsDown() {
      server.Dispose();
      // A case-2 state whose expiry lies the given number of days from now.
      byte[] date(int days) => new byte[] { 2 }.Concat(BitConverter.GetBytes(DateTime.Now.AddDays(days).ToBinary())).ToArray();
      // Case 0 is active only with a purchase in the store. Case 1 stays inactive even with one.
      // Case 2 follows its date, whatever the store says.
      foreach (var (state, bought, active) in new[] {
        (new byte[] { 0 }, false, false), (new byte[] { 0 }, true, true), (new byte[] { 1 }, true, false),
        (date(1), false, true), (date(-1), true, false)
      }) {
        EngineHost.reset(); PlayerPrefs.DeleteAll();
        PlayerPrefs.SetString(stateKey, Convert.ToBase64String(state));
        var store = new StandInIAB();
        if (bought) store.purchase(iap, new PurchaseDetails("sku.monthly", "tok-1"));
        var h = handler(store);
        settle(h);
        Assert.Equal(active, h.subscriptionActive.value);
        Assert.Equal(state, saved());
      }
    }

    [Fact] public void tokenKeptOnDiskUntilServerAnswers() {
      server.Dispose();
      iab.purchase(iap, new PurchaseDetails("sku.monthly", "tok-1"));
      // The server is down, so the token is written to disk and stays there.
      settle(handler(iab));
      Assert.True(File.Exists(tokenFile));
      DConsole.instance.show();
      var read = DConsole.instance.commands.Last(c => c.prefix == "SubscriptionHandlerAndroid" && c.name == "readTokenFromSD");
      Assert.Equal($"Some(AndroidSubscriptionToken[appSku: {GeneratedBuildInfo.bundleIdentifier}, purchaseSku: sku.monthly, purchaseToken: tok-1])", read.run());

      // Next start: the store no longer reports the purchase; the token from disk goes to the server.
      EngineHost.reset();
      server = new SubscriptionServer();
      serve();
      settle(handler(new StandInIAB()));
      Assert.Equal("/checkWithToken", server.requests.Single().path);
      Assert.False(File.Exists(tokenFile));
      Assert.Equal("None", read.run());
    }
  }
}
