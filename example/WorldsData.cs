using System.Linq;
using Assets.Code;
using Assets.Code.Screens.ScreenElements;
using com.beltelor.LORVARELGame.Purchases;
using UnityEngine;

namespace Example {
  /// <summary>The worlds and the level select's elements.</summary>
  public partial class GameHost {
    /// <summary>
    /// Worlds moto, fire, blocks and sea (one per play kind) are free; mountain (motorbike; store $0.99 or 100 coins) and moon
    /// (boat; $1.99 or 300 coins) are locked. The store prices all content at $4.99.
    /// </summary>
    static void setUpWorlds(Main main) {
      var holder = new GameObject("worlds");
      holder.transform.SetParent(main.transform, false);
      WorldBinding world(string name, PlayKind kind, string iap = "", int coins = 0) {
        var go = new GameObject(name);
        go.transform.SetParent(holder.transform, false);
        var w = go.AddComponent<WorldBinding>();
        w.unlockIap = iap;
        w.coinPrice = coins;
        setUpPlay(main, w, kind);
        return w;
      }
      main.worlds = new[] {
        world("moto", PlayKind.Advanced), world("fire", PlayKind.Firefighter), world("blocks", PlayKind.Minecraft),
        world("sea", PlayKind.Boat), world("mountain", PlayKind.Advanced, "world.mountain", 100), world("moon", PlayKind.Boat, "world.moon", 300)
      };
      StandInIAB.prices["world.mountain"] = "$0.99";
      StandInIAB.prices["world.moon"] = "$1.99";
      StandInIAB.prices["all_content"] = "$4.99";
      setUpLevelSelect(main.levelSelect.transform);
    }

    /// <summary>
    /// Stars, fog (blocks fog1 for 0 levels completed, fog2 for 1-2, fog3 for 3 or more), fuel, refill timer, a grid of two
    /// levels a page and a map of two positions; the button and page prefabs sit under an inactive "prefabs" child.
    /// </summary>
    static void setUpLevelSelect(Transform select) {
      T add<T>(string name) where T : Component {
        var c = EngineHost.create<T>(name);
        c.transform.SetParent(select, false);
        return c;
      }
      var prefabs = new GameObject("prefabs");
      prefabs.SetActive(false);
      prefabs.transform.SetParent(select, false);
      void prefab(object o, string name) {
        var v = field(o, name).GetValue(o);
        (v as GameObject ?? ((Component) v).gameObject).transform.SetParent(prefabs.transform, false);
      }

      add<WorldTotalStars>("stars");
      var fog = add<AdvancedMapFog>("fog");
      fog.blockDatas = new[] { (0, 0, 400), (1, 2, 800), (3, 99, 1200) }.Select((b, i) => new AdvancedMapFog.FogBlockData {
        go = new GameObject("fog" + (i + 1)), minLevel = b.Item1, maxLevel = b.Item2, scrollWidth = b.Item3
      }).ToArray();
      foreach (var b in fog.blockDatas) b.go.transform.SetParent(fog.transform, false);
      add<WorldFuel>("fuel");
      add<RefillTimer>("timer").prefix = "Fuel in ";
      var grid = add<LevelSelectPanelGrid>("grid");
      set(grid, "levelsPerScreen", 2);
      prefab(grid, "grid");
      prefab(grid, "button");
      var map = add<LevelSelectPanelMap>("map");
      prefab(map, "button");
      for (var i = 1; i <= 2; i++) {
        var spot = new GameObject("spot" + i);
        spot.transform.SetParent(map.transform, false);
        map.buttonPositions.Add((RectTransform) spot.transform);
      }
    }
  }
}
