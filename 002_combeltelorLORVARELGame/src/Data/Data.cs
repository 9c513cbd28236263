/*
 * Player data values used by analytics and at start-up: an Age computed from a date of birth,
 * gender, a geocoded country code, and the last session's timestamps with their serializer.
 * LORVARELGameDataMonetization.init combines the user's and the app's permission into one flag and
 * only logs the result.
 */
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELGame.Data {
  /// <summary>Age in whole years.</summary>
  public partial struct Age {
    public readonly int years;
    public Age(int years) { this.years = years; }

    /// <summary>Left when dateOfBirth lies after now.</summary>
    public static Either<string, Age> calculate(DateTime dateOfBirth, DateTime now) {
      if (dateOfBirth > now) return $"Date of birth {dateOfBirth} is after {now}";
      var years = now.Year - dateOfBirth.Year;
      // Subtracts the years, then takes one off if this year's birthday has not come yet: someone
      // born in June and checked the day before the birthday 24 years on gets 24, then 23. A 29
      // February birthday lands on 28 February in a non-leap year through AddYears.
      if (now < dateOfBirth.AddYears(years)) years--;
      return new Age(years);
    }

    public override string ToString() => $"Age({years})";
  }

  public enum Gender { Male, Female }

  public partial struct GeocodeResult {
    public readonly string countryCode;
    public GeocodeResult(string countryCode) { this.countryCode = countryCode; }
    public override string ToString() => $"GeocodeResult({countryCode})";
  }

  public partial struct LastSessionData {
    public readonly DateTime lastBootup, lastActivity;

    public LastSessionData(DateTime lastBootup, DateTime lastActivity) {
      this.lastBootup = lastBootup; this.lastActivity = lastActivity;
    }

    public static LastSessionData now => new LastSessionData(DateTime.Now, DateTime.Now);
    public LastSessionData withLastBootup(DateTime at) => new LastSessionData(at, lastActivity);
    public LastSessionData withLastActivity(DateTime at) => new LastSessionData(lastBootup, at);

    /// <summary>
    /// Writes lastBootup and then lastActivity as two DateTimes; reading maps them back in that
    /// order and always yields Some.
    /// </summary>
    public static readonly ISerializedRW<LastSessionData> serializedRW =
      SerializedRW.and(SerializedRW.dateTime, SerializedRW.dateTime).map(
        t => new LastSessionData(t._1, t._2).some(), d => F.t(d.lastBootup, d.lastActivity)
      );

    public override string ToString() => $"LastSessionData(lastBootup={lastBootup}, lastActivity={lastActivity})";
  }

  /// <summary>
  /// Sharing player data with data partners (outside services, none in this build): only decides
  /// whether it may happen and logs it.
  /// </summary>
  public static partial class LORVARELGameDataMonetization {
    public static void init(
      bool userAllowsDataCollection, bool dataCollectionAllowed, DateTime dateOfBirth, Option<Gender> gender,
      LORVARELAnalytics analytics, Option<string> advertisingId
    ) {
      var enabled = userAllowsDataCollection && dataCollectionAllowed;
      // The isInfo check skips building the message when info logging is off.
      if (Log.d.isInfo()) Log.d.info(
        $"Data monetization {(enabled ? "enabled" : "disabled")} (user allows={userAllowsDataCollection}, " +
        $"allowed={dataCollectionAllowed}, advertising id={advertisingId})"
      );
    }
  }
}
