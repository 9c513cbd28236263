using System.IO;
using System.Reflection;
using Assets.Code;
using Assets.Code.GameType;
using Assets.Code.Init;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Screens.LevelFinish;
using Code.Init;
using com.beltelor.LORVARELGame.Android;
using com.beltelor.LORVARELGame.FallbackAds;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example {
  /// <summary>
  /// Unity's part: builds the loader and main scenes, steps frames and works the touch screen from text
  /// lines: "click PATH [X Y]", "type PATH TEXT", "press PATH [X Y]", "release PATH", "frames N", "back" (the device's back key), "console [N]" (PATH is a GameObject path such as Loader/ageGate/confirm).
  /// </summary>
  public partial class GameHost {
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
      // The end of input quits the app, as on the device: the process ends, whatever threads (an ad network's) still run.
      Environment.Exit(0);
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
      EngineHost.registerScene(MAIN_SCENE, () => {
        var main = EngineHost.create<Main>(MAIN_SCENE);
        setUpWorlds(main);
        setUpMiniGames(main);
        setUpLevelFinished(main);
      });
      registerMiniGameScenes();
    }

    /// <summary>Level-finished variant: RC (three trophies, cars to win) for OnlineFotos, whose game data is the FKR one; else NoCoins.</summary>
    static void setUpLevelFinished(Main main) {
      var rc = FKRsGeneratedBuildInfo.flavor == GameFlavor.OnlineFotos;
      main.levelFinished = rc ? EngineHost.create<LevelFinishedScreenRC>("levelFinished") : EngineHost.create<LevelFinishedScreenNoCoins>("levelFinished");
      main.levelFinished.transform.SetParent(main.transform);
      // The win and loss buttons live in the win and loss panels.
      object get(string name) => typeof(LevelFinishedScreenBase).GetField(name, FIELDS).GetValue(main.levelFinished);
      foreach (var b in new[] { "restartOnWin", "homeOnWin", "next", "continueOnWin", "restartOnLose", "homeOnLose", "continueOnLose" })
        ((Component) get(b)).transform.SetParent(((GameObject) get(b.EndsWith("Lose") ? "lostGO" : "wonGO")).transform);
      var stars = new[] { new GameObject("star1"), new GameObject("star2"), new GameObject("star3") };
      foreach (var s in stars) s.transform.SetParent(((GameObject) get("wonGO")).transform);
      typeof(LevelFinishedScreen).GetField("stars", FIELDS).SetValue(main.levelFinished, stars);
      if (!rc) return;
      main.gameData = ScriptableObject.CreateInstance<DataForGameTypeFKR>();
      typeof(LevelFinishedScreenWithCoins).GetField("cars", FIELDS).SetValue(main.levelFinished, new[] { "Buggy", "Truck", "Racer" });
      var box = (WinningBoxRc) field(main.levelFinished, "winningBoxRc").GetValue(main.levelFinished);
      box.denominator = 2;
      box.trophies.byPlace = new[] { new Trophy { multiplier = 4 }, new Trophy { multiplier = 3 }, new Trophy { multiplier = 2 } };
    }

    static void buildLoader() {
      var loader = EngineHost.create<Loader>(SRScenes.Loader.name);
      ((RuntimeSceneRef) field(loader, "mainScene").GetValue(loader)).sceneName = MAIN_SCENE;
      // One status text per InitStageName, in its order.
      var texts = new[] { "Fetching configs", "Preparing", "Waiting for configs", "Reading configs", "Starting the game", "Tidying up" };
      var stageTexts = Array.CreateInstance(typeof(Loader).GetNestedType("InitStageText", FIELDS), texts.Length);
      for (var i = 0; i < texts.Length; i++) stageTexts.SetValue(make("InitStageText", ("stage", (InitStageName) i), ("text", texts[i])), i);
      field(loader, "texts").SetValue(
        loader, make("Texts", ("stageTexts", stageTexts), ("startInitialization", "Starting"), ("loadingMainScene", "Loading"), ("loaded", "Ready"))
      );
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
      if (words[0] == "console") { console(words.Length > 1 ? words[1] : null); return; }
      if (line.Trim() == "back") { Input.setKey(KeyCode.Escape, true); EngineHost.step(SETTLE_FRAMES); Input.setKey(KeyCode.Escape, false); return; }
      var go = words.Length > 1 ? EngineHost.find(words[1]) : null;
      var input = go ? go.GetComponent<InputField>() : null;
      // click and press put the pointer on the GameObject's screen position, or on the screen point X Y after the path.
      var xy = words.Length > 2 ? words[2].Split(' ') : null;
      var pointer = words.Length == 2 || xy?.Length == 2 && float.TryParse(xy[0], out _) && float.TryParse(xy[1], out _);
      if ((words[0] == "click" || words[0] == "press") && pointer && go)
        Input.mousePosition = words.Length == 2 ? go.transform.position : new Vector3(float.Parse(xy[0]), float.Parse(xy[1]), 0);
      if (words.Length > 1 && !go) Console.WriteLine($"No GameObject at {words[1]}");
      else if (words[0] == "click" && pointer) { EngineHost.click(go); EngineHost.step(SETTLE_FRAMES); }
      else if (words[0] == "type" && input) input.text = words.Length > 2 ? words[2] : "";
      else if (words[0] == "press" && pointer) EngineHost.pointerDown(go);
      else if (words[0] == "release" && words.Length == 2) EngineHost.pointerUp(go);
      else Console.WriteLine($"Unknown line: {line} (use: click PATH [X Y], type PATH TEXT, press PATH [X Y], release PATH, frames N, back, console [N])");
    }

    /// <summary>
    /// "console" opens the debug console and lists its commands, numbered as its window lists them; "console N" runs
    /// command N, as a tap on it there, and prints what it shows, then runs 60 frames.
    /// </summary>
    static void console(string number) {
      var commands = DConsole.instance.commands;
      if (number == null) {
        DConsole.instance.show();
        for (var i = 0; i < commands.Count; i++) Console.WriteLine($"{i + 1}. {commands[i]}");
      }
      else if (!int.TryParse(number, out var n) || n < 1 || n > commands.Count) Console.WriteLine($"No console command {number}");
      else {
        var c = commands[n - 1];
        Console.WriteLine(c.canRun ? $"{c}: {c.run() ?? "done"}" : $"{c}: can't run now");
        EngineHost.step(SETTLE_FRAMES);
      }
    }
  }
}
