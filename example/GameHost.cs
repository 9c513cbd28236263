using System.IO;
using System.Reflection;
using Assets.Code;
using Assets.Code.Init;
using Code.Init;
using com.beltelor.LORVARELGame.Android;
using com.beltelor.LORVARELGame.FallbackAds;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example {
  /// <summary>
  /// Unity's part: builds the loader and main scenes, steps frames and works the touch screen from text
  /// lines: "click PATH", "type PATH TEXT", "frames N" (PATH is a GameObject path such as Loader/ageGate/confirm).
  /// </summary>
  public class GameHost {
    /// <summary>Frames run after the start and after each click (one second).</summary>
    public const int SETTLE_FRAMES = 60;
    public const string MAIN_SCENE = "Main";
    const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static void Main() {
      Console.SetError(Console.Out);
      setDefault("UNITY_PLAYERPREFS", Path.Combine(Application.persistentDataPath, "lorvarel-playerprefs.json"));
      var host = new GameHost();
      host.start();
      for (string line; (line = Console.ReadLine()) != null;) host.run(line);
    }

    public static void setDefault(string name, string value) {
      if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name))) Environment.SetEnvironmentVariable(name, value);
    }

    /// <summary>Points the configs at the shipped folder (unless set), makes the device an Android one and registers the scenes.</summary>
    public GameHost() {
      setDefault("LORVAREL_CONFIG_BASE", Path.Combine(AppContext.BaseDirectory, "configs"));
      Application.platform = RuntimePlatform.Android;
      Resources.register(AndroidPermissionAskerExplanations.RESOURCE_PATH, ScriptableObject.CreateInstance<AndroidPermissionAskerExplanations>);
      FallbackAdsAssets.register();
      EngineHost.registerScene(SRScenes.Loader.name, buildLoader);
      EngineHost.registerScene(MAIN_SCENE, () => EngineHost.create<Main>(MAIN_SCENE));
    }

    static void buildLoader() {
      var loader = EngineHost.create<Loader>(SRScenes.Loader.name);
      ((RuntimeSceneRef) field(loader, "mainScene").GetValue(loader)).sceneName = MAIN_SCENE;
      // One status text per InitStageName, in its order.
      var texts = new[] { "Fetching configs", "Preparing", "Waiting for configs", "Reading configs", "Starting the game", "Tidying up" };
      var stageTexts = Array.CreateInstance(typeof(Loader).GetNestedType("InitStageText", FIELDS), texts.Length);
      for (var i = 0; i < texts.Length; i++) stageTexts.SetValue(make("InitStageText", ("stage", (InitStageName) i), ("text", texts[i])), i);
      var t = make("Texts", ("stageTexts", stageTexts), ("startInitialization", "Starting"), ("loadingMainScene", "Loading"), ("loaded", "Ready"));
      field(loader, "texts").SetValue(loader, t);
    }

    static FieldInfo field(object o, string name) => o.GetType().GetField(name, FIELDS);

    /// <summary>A value of one of Loader's serialized nested structs, with the given fields set.</summary>
    static object make(string type, params (string name, object value)[] values) {
      var o = Activator.CreateInstance(typeof(Loader).GetNestedType(type, FIELDS));
      foreach (var (name, value) in values) field(o, name).SetValue(o, value);
      return o;
    }

    /// <summary>Loads the loader scene, as the engine does at launch.</summary>
    public void start() {
      SceneManager.LoadScene(SRScenes.Loader.name);
      EngineHost.step(SETTLE_FRAMES);
    }

    /// <summary>Runs one touch-screen line.</summary>
    public void run(string line) {
      var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
      if (words.Length == 0) return;
      if (words[0] == "frames" && words.Length == 2 && int.TryParse(words[1], out var n)) { EngineHost.step(n); return; }
      var go = words.Length > 1 ? EngineHost.find(words[1]) : null;
      var input = go ? go.GetComponent<InputField>() : null;
      if (words.Length > 1 && !go) Console.WriteLine($"No GameObject at {words[1]}");
      else if (words[0] == "click" && words.Length == 2) { EngineHost.click(go); EngineHost.step(SETTLE_FRAMES); }
      else if (words[0] == "type" && input) input.text = words.Length > 2 ? words[2] : "";
      else Console.WriteLine($"Unknown line: {line} (use: click PATH, type PATH TEXT, frames N)");
    }
  }
}
