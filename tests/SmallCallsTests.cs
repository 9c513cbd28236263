/*
 * Calls small parsers and builders directly, without starting the game. ScreensEnum is parsed from
 * display names, both as an Either with an error message and as an Option, and is written back as
 * a string. Mascot triggers are looked up by name. AmazonAdSize values are parsed from JSON
 * elements. BlockLevelBackgroundTerrains is given two terrains through reflection, then checked
 * for the vertices it builds and for rebuilding only one dirty terrain per call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Assets.Code.Endless;
using Assets.Code.Screens.enums;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace Tests {
  public class SmallCallsTests {
    public SmallCallsTests() { EngineHost.reset(); AndroidDevice.reset(); }

    [Fact] public void screenNames() {
      var names = new[] { "Start", "Car Select", "Level Select", "World Select", "World Unlock", "No Ads", "Play",
        "Level Finished", "Parental Gate", "Settings" };
      // Display names map to enum values by position in this array.
      for (var i = 0; i < names.Length; i++) Assert.Equal((ScreensEnum) i, names[i].parseScreensEnumE().rightValue.get);
      // Matching is case-sensitive: "car select" fails, with the message below.
      Assert.Equal("Unknown screen name 'car select'", "car select".parseScreensEnumE().leftValue.get);
      Assert.True("MiniGames".parseScreensEnum().isNone);
      Assert.Equal(ScreensEnum.NoAds, "No Ads".parseScreensEnum().get);
      Assert.Equal("CarSelect", ScreensEnumExts.str.s(ScreensEnum.CarSelect));
      Assert.Equal(MascotTriggers.scale, MascotTriggers_.getEnumFromString("scale").get);
      Assert.True(MascotTriggers_.getEnumFromString("Talk").isNone);
    }

    static Either<string, AmazonAdSize> amazon(string json) => AmazonAdSize_.parser(JsonDocument.Parse(json).RootElement);

    [Fact] public void amazonAdSizes() {
      var sizes = new[] { "320x50", "300x250", "600x90", "728x90", "1024x50", "auto_scale_width", "auto_no_scale" };
      // The position of each size string in the array equals its enum value.
      for (var i = 0; i < sizes.Length; i++) Assert.Equal((AmazonAdSize) i, amazon($"\"{sizes[i]}\"").rightValue.get);
      Assert.True(AmazonAdSize_.parse("AUTO_NO_SCALE").isNone);
      Assert.Equal("Can't convert '320X50'", amazon("\"320X50\"").leftValue.get);
      // Parsing a JSON number instead of a string fails with the element kind and the value.
      Assert.Equal("Expected string, got Number: 320", amazon("320").leftValue.get);
    }

    static (BlockLevelBackgroundTerrains, Ferr2DT_PathTerrain[]) terrains() {
      var go = new GameObject("bg");
      // The object stays inactive while the private terrain array is set through reflection, and
      // is activated only after the array is in place.
      go.SetActive(false);
      var b = go.AddComponent<BlockLevelBackgroundTerrains>();
      var ts = new[] { new GameObject("t0"), new GameObject("t1") }.Select(_ => _.AddComponent<Ferr2DT_PathTerrain>()).ToArray();
      typeof(BlockLevelBackgroundTerrains).GetField("backgroundTerrains", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(b, ts);
      go.SetActive(true);
      return (b, ts);
    }

    static readonly List<Vector3> points = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(250, 0, 0) };

    [Fact] public void backgroundTerrainBuild() {
      var (b, ts) = terrains();
      b.regenerateBackgrounds(points, new Vector2(0, 50), true);
      foreach (var t in ts) {
        // For the points 0 and 250 and the offset (0, 50), the span 0…250 is cut into thirds
        // (83.333, 166.667), with two points of 100 spacing added beyond each end. Every terrain
        // gets the same vertices and the same fill at -250.
        Assert.Equal(new[] { -200f, -100f, 0f, 83.333f, 166.667f, 250f, 350f, 450f }, t.builtVerts.Select(_ => _.x), (x, y) => Math.Abs(x - y) < 1e-3f);
        Assert.Equal(-250f, t.builtFillY);
      }
    }

    [Fact] public void oneDirtyTerrainPerCall() {
      var (b, ts) = terrains();
      // On a fresh object nothing is dirty, so the call returns false and builds nothing.
      Assert.False(b.regenerateBackgrounds(points, Vector2.zero, false));
      Assert.Null(ts[0].builtVerts);
      b.setDirty();
      // After setDirty, each call builds one terrain in order, first ts[0] and then ts[1]. The
      // third call finds none left and returns false.
      Assert.True(b.regenerateBackgrounds(points, Vector2.zero, false));
      Assert.Null(ts[1].builtVerts);
      Assert.True(b.regenerateBackgrounds(points, Vector2.zero, false));
      Assert.NotNull(ts[1].builtVerts);
      Assert.False(b.regenerateBackgrounds(points, Vector2.zero, false));
    }
  }
}
