/*
 * Lists the device's Google accounts by getting Android's AccountManager for the current activity,
 * and wraps each Java account so C# can read its name.
 */
using System.Collections.Immutable;
using System.Linq;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.accounts {
  public partial class Account : Binding {
    public Account(AndroidJavaObject java) : base(java) { }
    public string name => java.Get<string>("name");
  }

  public static partial class AccountManager {
    public static ImmutableArray<Account> getGoogleAccounts() {
      var manager = Droid.csjo(Droid.javaClass("android.accounts.AccountManager"), "get", AndroidActivity.current.java);
      // The "com.google" account type keeps only Google accounts; an empty Java array gives an
      // empty array.
      return manager.Call<AndroidJavaObject[]>("getAccountsByType", "com.google").Select(a => new Account(a)).ToImmutableArray();
    }
  }
}
