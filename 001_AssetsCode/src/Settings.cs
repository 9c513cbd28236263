using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace Assets.Code {
  /// <summary>Player settings, kept in player prefs.</summary>
  public static partial class Settings {
    /// <summary>Below this age no data is collected, whatever the switch says.</summary>
    public const int MIN_DATA_COLLECTION_AGE = 13;

    public static readonly IRxRef<bool> userAllowsDataCollection =
      PrefVal.player.boolean("settings_data_collection", true).toRxRef();

    /// <summary>True uses the accelerometer and hides the key controls.</summary>
    public static readonly IRxRef<bool> accelerometerControls =
      PrefVal.player.boolean("settings_accelerometer", false).toRxRef();

    /// <summary>The user's switch, and an age (when known) old enough for data collection.</summary>
    public static IRxVal<bool> dataCollectionAllowed(Option<Age> age) =>
      userAllowsDataCollection.map(allowed => allowed && age.fold(true, a => a.years >= MIN_DATA_COLLECTION_AGE));
  }
}
