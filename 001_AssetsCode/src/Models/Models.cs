using System;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using Assets.Code.Screens.LevelFinish;

namespace Assets.Code.Models {
  public partial class WorldModel {
    public readonly WorldBinding binding;
    /// <summary>Total stars collected in the world.</summary>
    public readonly IRxVal<int> totalStars;
    /// <summary>Number of completed levels.</summary>
    public readonly IRxVal<int> levelsCompleted;
    /// <summary>The store item that unlocks this world.</summary>
    public readonly IAPState purchaseInfo;

    public WorldModel(WorldBinding binding, IRxVal<int> totalStars, IRxVal<int> levelsCompleted, IAPState purchaseInfo) {
      this.binding = binding;
      this.totalStars = totalStars;
      this.levelsCompleted = levelsCompleted;
      this.purchaseInfo = purchaseInfo;
    }

    /// <summary>A won level counts as completed, and stars beyond its best add to the world's total.</summary>
    public void completed(LevelId level, int stars) {
      var best = PrefVal.player.integer($"world.{binding.name}.level{level.index}.stars", 0);
      ((IRxRef<int>) levelsCompleted).value = Math.Max(levelsCompleted.value, level.index + 1);
      if (stars <= best.value) return;
      ((IRxRef<int>) totalStars).value += stars - best.value;
      best.value = stars;
    }
  }

  /// <summary>
  /// Fuel of the advanced game: one unit comes back every refillEvery up to maxFuel. The fuel and the time its next unit
  /// counts from are kept in the player prefs, so a new start has what was left plus what the clock refilled since.
  /// </summary>
  public partial class AdvancedGameModel {
    public readonly int maxFuel;
    readonly TimeSpan refillEvery;
    readonly IRxRef<uint> _currentFuel;
    readonly PrefVal<DateTime> refillFrom = PrefVal.player.dateTime("fuel_last_refill", DateTime.Now);
    public IRxVal<uint> currentFuel { get { refill(); return _currentFuel; } }

    public AdvancedGameModel(int maxFuel, TimeSpan refillEvery) {
      this.maxFuel = maxFuel;
      this.refillEvery = refillEvery;
      var fuel = PrefVal.player.integer("fuel", maxFuel);
      _currentFuel = RxRef.a((uint) fuel.value);
      _currentFuel.subscribe(f => fuel.value = (int) f);
    }

    void refill() {
      while (_currentFuel.value < maxFuel && DateTime.Now - refillFrom.value >= refillEvery) {
        _currentFuel.value++;
        refillFrom.value += refillEvery;
      }
    }

    /// <summary>Time until the next fuel unit; zero when full.</summary>
    public TimeSpan timeTillRefill() {
      refill();
      return _currentFuel.value >= maxFuel ? TimeSpan.Zero : refillFrom.value + refillEvery - DateTime.Now;
    }

    /// <summary>Uses one unit of fuel (from a full tank the refill clock starts now); false when the tank is empty.</summary>
    public bool tryUse() {
      refill();
      if (_currentFuel.value == 0) return false;
      if (_currentFuel.value >= maxFuel) refillFrom.value = DateTime.Now;
      _currentFuel.value--;
      return true;
    }

    /// <summary>Fills the tank (a watched rewarded video).</summary>
    public void fill() => _currentFuel.value = (uint) maxFuel;
  }

  /// <summary>The player's coins, kept in PlayerPrefs.</summary>
  public partial class GameCoinsModel {
    public readonly IRxRef<int> coins = PrefVal.player.integer("coins", 0).toRxRef();
    public void add(int amount) => coins.value += amount;

    /// <summary>Spends amount when there are that many coins.</summary>
    public bool trySpend(int amount) {
      if (coins.value < amount) return false;
      coins.value -= amount;
      return true;
    }
  }

  /// <summary>A car skin that can be won; owned once won.</summary>
  public partial class CarsSkinModel {
    public readonly string name;
    public readonly IRxRef<bool> owned;
    public CarsSkinModel(string name) { this.name = name; owned = PrefVal.player.boolean($"car_owned_{name}", false).toRxRef(); }
  }
  public partial class AdvancedLevelResult { }

  /// <summary>A level of a world, 0-based.</summary>
  public struct LevelId : IEquatable<LevelId> {
    public readonly int index;
    public LevelId(int index) { this.index = index; }
    public bool Equals(LevelId o) => index == o.index;
    public override bool Equals(object o) => o is LevelId l && Equals(l);
    public override int GetHashCode() => index;
    public override string ToString() => $"Level#{index}";
  }

  /// <summary>A level as players count it, 1-based.</summary>
  public struct LevelNumber {
    public readonly int number;
    public LevelNumber(int number) { this.number = number; }
    public override string ToString() => number.ToString();
  }

  public partial class LevelCompletedData {
    public readonly bool won;
    /// <summary>The race place; None when the level has no ranking.</summary>
    public readonly Option<FinishPlace> finishPlaceOpt;

    /// <summary>Level time in seconds and the stars collected (0..3).</summary>
    public readonly float time;
    public readonly int stars;

    public LevelCompletedData(bool won, Option<FinishPlace> finishPlaceOpt, float time = 0, int stars = 0) {
      this.won = won;
      this.finishPlaceOpt = finishPlaceOpt;
      this.time = time;
      this.stars = stars;
    }
  }
}
