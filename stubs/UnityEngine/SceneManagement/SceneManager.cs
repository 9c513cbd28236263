// Stand-in for Unity's UnityEngine.SceneManagement; a scene is a function registered with EngineHost.registerScene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement {
  public enum LoadSceneMode { Single, Additive }

  public partial struct Scene {
    internal Scene(string name) { this.name = name; }
    public string name { get; }
    public bool isLoaded => name != null && SceneManager.loaded.Contains(name);
    public GameObject[] GetRootGameObjects() { var n = name; return EngineHost.roots.Select(t => t.gameObject).Where(g => g.scene == n).ToArray(); }
  }

  // Objects made outside any scene build belong to the unnamed start scene "". Loads and unloads run one at a
  // time: progress rises 0.3 per frame; at 0.9 the scene is built (or destroyed) and the operation is done.
  public static partial class SceneManager {
    internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
    internal static readonly List<string> loaded = new List<string> { "" };
    internal static string active = "", building;
    static readonly List<(AsyncOperation op, Action work)> ops = new List<(AsyncOperation, Action)>();

    public static Scene GetSceneByName(string name) => loaded.Contains(name) ? new Scene(name) : default;
    /// <summary>
    /// LoadScene builds the scene inside this call, unlike Unity, which completes a non-async load
    /// in the next frame.
    /// </summary>
    public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { if (known(sceneName)) load(sceneName, mode); }
    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
      known(sceneName) ? queue(() => load(sceneName, mode)) : null;
    public static AsyncOperation UnloadSceneAsync(Scene scene) => scene.isLoaded ? queue(() => unload(scene.name)) : null;
    public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

    static bool known(string n) {
      if (n != null && builders.ContainsKey(n)) return true;
      Debug.LogError($"Scene '{n}' couldn't be loaded because it has not been added to the build settings");
      return false;
    }
    static AsyncOperation queue(Action work) { var op = new AsyncOperation(); ops.Add((op, work)); return op; }

    static void load(string n, LoadSceneMode mode) {
      if (mode == LoadSceneMode.Single) { foreach (var s in loaded.ToArray()) unload(s); active = n; }
      if (!loaded.Contains(n)) loaded.Add(n);
      building = n;
      try { builders[n](); } catch (Exception e) { Debug.LogException(e); } finally { building = null; }
    }

    static void unload(string n) {
      foreach (var t in EngineHost.roots.ToArray()) if (t.gameObject.scene == n) t.gameObject.destroy();
      loaded.Remove(n);
      if (active == n) active = loaded.FirstOrDefault() ?? "";
    }

    internal static void stepOps() {
      if (ops.Count == 0) return;
      var (op, work) = ops[0];
      op.progress = Math.Min(0.9f, op.progress + 0.3f);
      if (op.progress < 0.9f) return;
      ops.RemoveAt(0);
      work();
      op.finish();
    }

    internal static void reset() { ops.Clear(); loaded.Clear(); loaded.Add(""); active = ""; building = null; }
  }
}
