/*
 * Screen and mascot-animation identifiers with string parsers. parseScreensEnumE maps display
 * names, which contain spaces, to enum values and returns a Left message for anything else;
 * parseScreensEnum keeps only the value as an Option. Only the first ten screens have names, so
 * mini-game screens cannot be parsed. str formats a value by its identifier, so a formatted
 * CarSelect does not parse back, because the parser expects "Car Select".
 */
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code.Screens.enums {
  /// <summary>
  /// Stored as a byte; the values follow declaration order.
  /// </summary>
  public enum ScreensEnum : byte {
    Start, CarSelect, LevelSelect, WorldSelect, WorldUnlock, NoAds, Play, LevelFinished, ParentalGate, Settings,
    MiniGames, MiniGamePuzzle, PuzzleSolve, MiniGameMemory, MiniGameMatchShapes, MiniGameBalloonPopping, MiniGameColoring
  }

  public enum MascotTriggers : byte { eyes, jump, sad, scale, talk }

  public static class ScreensEnumExts {
    public static Option<ScreensEnum> parseScreensEnum(this string name) => parseScreensEnumE(name).rightValue;
    public static Either<string, ScreensEnum> parseScreensEnumE(this string name) {
      // The match is exact and case-sensitive.
      if (name == "Start") return Either<string, ScreensEnum>.Right(ScreensEnum.Start);
      if (name == "Car Select") return Either<string, ScreensEnum>.Right(ScreensEnum.CarSelect);
      if (name == "Level Select") return Either<string, ScreensEnum>.Right(ScreensEnum.LevelSelect);
      if (name == "World Select") return Either<string, ScreensEnum>.Right(ScreensEnum.WorldSelect);
      if (name == "World Unlock") return Either<string, ScreensEnum>.Right(ScreensEnum.WorldUnlock);
      if (name == "No Ads") return Either<string, ScreensEnum>.Right(ScreensEnum.NoAds);
      if (name == "Play") return Either<string, ScreensEnum>.Right(ScreensEnum.Play);
      if (name == "Level Finished") return Either<string, ScreensEnum>.Right(ScreensEnum.LevelFinished);
      if (name == "Parental Gate") return Either<string, ScreensEnum>.Right(ScreensEnum.ParentalGate);
      if (name == "Settings") return Either<string, ScreensEnum>.Right(ScreensEnum.Settings);
      return Either<string, ScreensEnum>.Left($"Unknown screen name '{name}'");
    }

    public static readonly Str<ScreensEnum> str = new Str.LambdaStr<ScreensEnum>(_ => _.ToString());
  }

  public class MascotTriggers_ {
    /// <summary>
    /// Names must equal the identifiers exactly; any other string gives none.
    /// </summary>
    public static Option<MascotTriggers> getEnumFromString(string name) {
      if (name == "eyes") return F.some(MascotTriggers.eyes);
      if (name == "jump") return F.some(MascotTriggers.jump);
      if (name == "sad") return F.some(MascotTriggers.sad);
      if (name == "scale") return F.some(MascotTriggers.scale);
      if (name == "talk") return F.some(MascotTriggers.talk);
      return F.none<MascotTriggers>();
    }
  }
}
