/*
 * Builds each world's play prefabs in code: a car, a play UI chosen by PlayKind, and per-level
 * content, all under an inactive holder. setUpPlay calls car, playUI and content, which share the
 * child, comp and set helpers. Private serialized fields are written through reflection. comp
 * hands each new component to EngineHost.fill before the caller sets more fields.
 */
using System.Linq;
using Assets.Code;
using Assets.Code.Firefighters;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Sounds;
using Assets.Code.Utils;
using Assets.modules.legacy_block_bar;
using Code.Blocks;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Example {
  /// <summary>The worlds' play data: each world's car and play UI prefabs and its levels.</summary>
  public partial class GameHost {
    /// <summary>A world's car kind and play UI variant: motorbike, fire engine, block car, boat (standard UI).</summary>
    public enum PlayKind { Advanced, Firefighter, Minecraft, Boat }

    /// <summary>
    /// One row per level index, read by setUpPlay as achievements[i]; the three rows match its
    /// three levels, so another level needs another row.
    /// </summary>
    static readonly WorldBinding.Achievment[][] achievements = {
      new[] { ach(WorldBinding.AchievementType.TIME, 30), ach(WorldBinding.AchievementType.STAR, 0) },
      new[] { ach(WorldBinding.AchievementType.BACKFLIPS, 1), ach(WorldBinding.AchievementType.FRONTFLIPS, 1) },
      new[] { ach(WorldBinding.AchievementType.TIME, 20), ach(WorldBinding.AchievementType.BACKFLIPS, 2) }
    };

    static WorldBinding.Achievment ach(WorldBinding.AchievementType type, int value) => new WorldBinding.Achievment { type = type, value = value };

    /// <summary>
    /// Gives a world its car, play UI and three levels (finish at 20, 30, 40; a star at x 8; the boat's levels give 3 health;
    /// three rivals at 16, 8 and 6 units a second);
    /// the prefabs sit under an inactive "prefabs" child of the world.
    /// </summary>
    public static void setUpPlay(Main main, WorldBinding world, PlayKind kind) {
      // A graphic style turns the tricks pop-ups on; the empty play UI that filling the binding made goes.
      ((UnityOptionGraphicStyle) field(main.play, "graphicStyle").GetValue(main.play)).value = new GraphicStyle().some();
      if (world.playUI) UnityEngine.Object.Destroy(world.playUI.gameObject);
      var prefabs = new GameObject("prefabs");
      // An inactive parent leaves everything built beneath it inactive in the hierarchy, so the
      // prefabs' behaviours don't run in the scene.
      prefabs.SetActive(false);
      prefabs.transform.SetParent(world.transform, false);
      world.car = car(prefabs, kind);
      world.playUI = playUI(prefabs, kind);
      // Level i finishes at 20 + 10i, and each rival time is distance over speed: level 0 gives
      // 20/16 = 1.25, 2.5 and about 3.33 seconds; level 2 gives 2.5, 5 and about 6.67.
      world.levels = Enumerable.Range(0, 3).Select(i => new WorldBinding.Level {
        finishX = 20 + 10 * i, rivalTimes = new[] { 16f, 8f, 6f }.Select(speed => (20 + 10 * i) / speed).ToArray(),
        stars = new[] { new Vector2(8, 0) }, startingHealth = kind == PlayKind.Boat ? 3u : 0,
        achievements = new WorldBinding.LevelAchievments { achievement1 = achievements[i][0], achievement2 = achievements[i][1] },
        content = content(prefabs, kind, i)
      }).ToArray();
    }

    /// <summary>Sets a serialized field, also one declared in a base class.</summary>
    static void set(object o, string name, object value) {
      // Walks from the runtime type up through its base types until one declares the name, because
      // GetField does not return private fields declared in a base class.
      var t = o.GetType();
      while (t.GetField(name, FIELDS) == null) t = t.BaseType;
      t.GetField(name, FIELDS).SetValue(o, value);
    }

    static GameObject child(GameObject parent, string name, float x = 0, float y = 0) {
      var go = new GameObject(name);
      go.transform.SetParent(parent.transform, false);
      go.transform.localPosition = new Vector3(x, y, 0);
      return go;
    }

    /// <summary>
    /// The fill runs before the component is returned, so the caller's later set calls come after
    /// it.
    /// </summary>
    static T comp<T>(GameObject parent, string name, float x = 0, float y = 0) where T : Component {
      var c = child(parent, name, x, y).AddComponent<T>();
      EngineHost.fill(c);
      return c;
    }

    /// <summary>
    /// Wheels, and the head, are a child with a Rigidbody2D and a circle collider of radius 0.4.
    /// </summary>
    static GameObject wheel(GameObject car, string name, float x, float y) {
      var go = child(car, name, x, y);
      go.AddComponent<Rigidbody2D>();
      go.AddComponent<CircleCollider2D>().radius = 0.4f;
      return go;
    }

    /// <summary>The car's own object is its body (a 2 x 1 box); wheels and head are children.</summary>
    static BaseCar car(GameObject prefabs, PlayKind kind) {
      var go = child(prefabs, kind + "Car");
      // AdvancedCar for the motorbike, the boat type looked up by its full name in BaseCar's
      // assembly, and Car for both the fire engine and the block car.
      var type = kind == PlayKind.Advanced ? typeof(AdvancedCar) : kind == PlayKind.Boat ? typeof(BaseCar).Assembly.GetType("Assets.Code.BoatCar") : typeof(Car);
      var car = (BaseCar) go.AddComponent(type);
      go.AddComponent<BoxCollider2D>().size = new Vector2(2, 1);
      set(car, "_body", go.AddComponent<Rigidbody2D>());
      // Only wheeled cars get the wheel pair, left at (-0.8, -0.6) and right at (0.8, -0.6), each
      // wired to its body and collider fields, plus a head at (0, 1).
      if (car is BaseCarWithWheels) {
        foreach (var (side, x) in new[] { ("left", -0.8f), ("right", 0.8f) }) {
          var w = wheel(go, side + "Wheel", x, -0.6f);
          set(car, $"_{side}Wheel", w.GetComponent<Rigidbody2D>());
          set(car, $"_{side}WheelCollider", w.GetComponent<CircleCollider2D>());
        }
        set(car, "bikerHead", wheel(go, "head", 0, 1).GetComponent<Rigidbody2D>());
        set(car, "isMotorcycle", kind == PlayKind.Advanced);
      }
      // The boat's motor trigger sits at (-1, -0.5); the fire engine's cannon at (1, 0.5) is not
      // wired into any field.
      if (kind == PlayKind.Boat) set(car, "motorTrigger", comp<Trigger2DStay>(go, "motor", -1, -0.5f));
      if (kind == PlayKind.Firefighter) comp<FirefighterCannon>(go, "cannon", 1, 0.5f);
      EngineHost.fill(car);
      return car;
    }

    /// <summary>Level content: blocks to mine (the first turns into a block that can't be mined), a fire, water.</summary>
    static GameObject content(GameObject prefabs, PlayKind kind, int level) {
      if (kind == PlayKind.Advanced) return null;
      var go = child(prefabs, $"level{level + 1}");
      if (kind == PlayKind.Minecraft) {
        // The stone is made under prefabs rather than the level, once for each level built.
        var stone = child(prefabs, "stone").AddComponent<Block>();
        stone.canBeMined = false;
        // Three blocks at x 4.5, 5.5 and 6.5, height 0.5; only the first one's next state is the
        // stone.
        for (var x = 4; x < 7; x++) set(child(go, "block", x + 0.5f, 0.5f).AddComponent<Block>(), "_nextBlockState", x == 4 ? stone : null);
      }
      // The fire sits 10 units along and is tagged Fire; the boat's water collider is a trigger.
      if (kind == PlayKind.Firefighter) { comp<BoxCollider2D>(go, "fire", 10).gameObject.tag = "Fire"; }
      if (kind == PlayKind.Boat) comp<BoxCollider2D>(go, "water").isTrigger = true;
      return go;
    }

    static PlayUI playUI(GameObject prefabs, PlayKind kind) {
      var go = child(prefabs, "playUI");
      switch (kind) {
        case PlayKind.Advanced: {
          var ui = go.AddComponent<AdvancedPlayUI>();
          var icons = Enumerable.Range(0, 4).Select(_ => new Sprite()).ToArray();
          for (var i = 1; i <= 2; i++) set(comp<AchievementInfoBinding>(go, "achievement" + i), "icons", icons);
          set(ui, "achievement1", go.transform.Find("achievement1").GetComponent<AchievementInfoBinding>());
          set(ui, "achievement2", go.transform.Find("achievement2").GetComponent<AchievementInfoBinding>());
          set(ui, "stars", Enumerable.Range(0, 4).Select(i => comp<SmallStarBinding>(go, "star" + i)).ToArray());
          set(ui, "headHitSoundDelay", 0.5f);
          set(ui, "tiltIndicatorMaxOffset", 50f);
          // The tilt control goes under prefabs, not the UI, and like the tricks binding is
          // wrapped in an option.
          var tilt = comp<DualButtonModule>(prefabs, "tilt");
          set(ui, "tiltPrefab", new DualButtonOption { value = tilt.some() });
          set(ui, "tricksBindingOpt", new TricksBindingOption { value = tricks(go).some() });
          break;
        }
        case PlayKind.Minecraft: {
          var ui = go.AddComponent<MinecraftPlayUI>();
          set(ui, "blockPrefab", child(prefabs, "blockPrefab").AddComponent<Block>());
          set(ui, "blockWidth", 1f);
          set(ui, "blockHeight", 1f);
          set(ui, "miningTime", Duration.fromSeconds(0.5f));
          set(ui, "placementTime", Duration.fromSeconds(0.5f));
          break;
        }
        case PlayKind.Firefighter:
          set(go.AddComponent<FirefighterPlayUI>(), "monkeys", new[] { child(prefabs, "monkey") });
          break;
        default:
          // Every other kind, here only Boat, gets the standard UI with a health bar made from a
          // BlockBar child.
          var bar = new HealthBarBinding();
          set(bar, "bar", comp<BlockBar>(go, "healthBar"));
          set(go.AddComponent<StandardPlayUI>(), "healthBar", new HealthBarBindingOption { value = bar.some() });
          break;
      }
      // Picks up whichever PlayUI subclass the switch added and names the object after it, e.g.
      // AdvancedPlayUI.
      var playUI = go.GetComponent<PlayUI>();
      go.name = playUI.GetType().Name;
      EngineHost.fill(playUI);
      return playUI;
    }

    static TricksBinding tricks(GameObject ui) {
      // Each flip effect gets a Text child and starts inactive.
      BackflipEffectBinding effect(string name) {
        var e = comp<BackflipEffectBinding>(ui, name);
        e.textGraphic = comp<Text>(e.gameObject, "text");
        e.gameObject.SetActive(false);
        return e;
      }
      return new TricksBinding {
        backFlipAnim = effect("backFlip"), frontFlipAnim = effect("frontFlip"), wheelieAnim = comp<DOTweenAnimation>(ui, "wheelie"),
        backFlipSound = new SoundInfo(), frontFlipSound = new SoundInfo(), wheelieSound = new SoundInfo(), container = child(ui, "tricks")
      };
    }
  }
}
