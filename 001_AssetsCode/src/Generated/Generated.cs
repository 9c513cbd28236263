using System;
using com.beltelor.LORVARELGame.Configuration;

// Classes a Unity build would generate. Values that differ between builds come from LORVARELSettings.env.

public enum GameFlavor { Moto, Ponies, OnlineFotos }

public static class FKRsGeneratedBuildInfo {
  /// <summary>GAME_FLAVOR: Moto (default), Ponies or OnlineFotos; any other name is an unknown flavor.</summary>
  public static GameFlavor flavor =>
    Enum.TryParse(LORVARELSettings.env("GAME_FLAVOR").getOrElse(nameof(GameFlavor.Moto)), true, out GameFlavor f)
    && Enum.IsDefined(typeof(GameFlavor), f) ? f : (GameFlavor) (-1);

  /// <summary>GAME_TESTING_SHORTCUTS=true in development/testing builds.</summary>
  public static bool testingShortcuts => LORVARELSettings.env("GAME_TESTING_SHORTCUTS").exists("true");
}

/// <summary>Unity layer indices.</summary>
public enum SRLayers { Body = 8, Wheel = 9, Biker_Cage = 10 }

public enum SRSortingLayers { Default, Foreground }

public static class SRScenes {
  public struct SceneName {
    public readonly string name;
    public SceneName(string name) { this.name = name; }
  }
  public static readonly SceneName Loader = new SceneName("Loader");
}

public static class CIBuildInfo {
  /// <summary>The CI run that made the build (CI_BUILD_INFO); "local" outside CI.</summary>
  public static string buildInfo => LORVARELSettings.env("CI_BUILD_INFO").getOrElse("local");
}

namespace Assets.Generated {
  public static class SpritePackerBuildSettings {
    public const string textureOverride = "none";
  }
}
