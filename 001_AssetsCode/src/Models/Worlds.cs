using System.Linq;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("example")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("tests")]

namespace Assets.Code.Models {
  /// <summary>
  /// The game's worlds: one WorldModel per binding (stars and levels completed kept in the player prefs, the store item that
  /// unlocks it), the selected one, and the fuel that playing a level uses.
  /// </summary>
  public partial class Worlds {
    public readonly WorldModel[] all;
    public readonly IRxRef<WorldModel> selected;
    public readonly ITLPSupportedIAB store;
    public readonly SubscriptionIAP allContent;
    public readonly AdvancedGameModel fuel = new AdvancedGameModel(5, System.TimeSpan.FromMinutes(10));

    public Worlds(WorldBinding[] bindings, ITLPSupportedIAB store, SubscriptionIAP allContent) {
      this.store = store;
      this.allContent = allContent;
      all = bindings.Select(b => new WorldModel(b, pref(b, "stars"), pref(b, "levels"), store.getState(iap(b)))).ToArray();
      selected = RxRef.a(all.FirstOrDefault());
    }

    /// <summary>Writable (IRxRef&lt;int&gt;); changes are kept in the player prefs.</summary>
    static IRxVal<int> pref(WorldBinding b, string what) => PrefVal.player.integer($"world.{b.name}.{what}", 0).toRxRef();
    public static SubscriptionIAP iap(WorldBinding b) => new SubscriptionIAP(b.unlockIap);
    static string unlockedKey(WorldModel w) => $"world.{w.binding.name}.unlocked";

    /// <summary>Free (no store item), bought alone or with all content, or unlocked by a watched ad or coins.</summary>
    public bool unlocked(WorldModel w) =>
      string.IsNullOrEmpty(w.binding.unlockIap) || w.purchaseInfo.isPurchased.value.isSome || store.isPurchased(allContent).value
      || PlayerPrefs.GetInt(unlockedKey(w)) == 1;

    public void unlock(WorldModel w) => PlayerPrefs.SetInt(unlockedKey(w), 1);
  }
}
