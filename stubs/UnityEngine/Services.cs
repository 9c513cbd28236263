// Stand-in for Unity's static engine services: Time, Input, Application, Screen, SystemInfo, Resources, PlayerPrefs, Debug.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
  // Advanced by EngineHost.step; realtimeSinceStartup is the simulated (unscaled) clock.
  public static partial class Time {
    static float _deltaTime;
    internal static bool inFixed;
    public static float time { get; private set; }
    public static float deltaTime => inFixed ? fixedDeltaTime : _deltaTime;
    public static float unscaledDeltaTime { get; private set; }
    public static float realtimeSinceStartup { get; private set; }
    public static float timeScale { get; set; } = 1;
    public static float fixedDeltaTime { get; set; } = 0.02f;
    internal static float fixedTime;
    internal static int frameCount;

    internal static void advance(float dt) {
      frameCount++;
      unscaledDeltaTime = dt;
      _deltaTime = dt * timeScale;
      time += _deltaTime;
      realtimeSinceStartup += dt;
    }
    internal static void reset() {
      time = realtimeSinceStartup = fixedTime = _deltaTime = unscaledDeltaTime = 0;
      frameCount = 0; timeScale = 1; fixedDeltaTime = 0.02f;
    }
  }

  public enum KeyCode { Escape = 27, R = 114 }

  // Input values are set by the host or tests (setKey, acceleration, mousePosition).
  public static partial class Input {
    static readonly Dictionary<KeyCode, (bool held, int frame)> keys = new Dictionary<KeyCode, (bool, int)>();
    public static Vector3 acceleration { get; set; }
    public static Vector3 mousePosition { get; set; }
    // Stub-only: the change counts for the current frame inside step, else for the next one.
    public static void setKey(KeyCode key, bool pressed) => keys[key] = (pressed, EngineHost.inFrame ? Time.frameCount : Time.frameCount + 1);
    public static bool GetKeyDown(KeyCode key) => keys.TryGetValue(key, out var k) && k.held && k.frame == Time.frameCount;
    internal static void reset() { keys.Clear(); acceleration = mousePosition = Vector3.zero; }
  }

  public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

  public enum LogType { Error, Warning, Log, Exception }
  public delegate void LogCallback(string condition, string stackTrace, LogType type);

  public static partial class Application {
    static string _persistentDataPath;
    // Settable by the host and tests.
    public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
    public static bool isEditor => false;
    public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
    public static int targetFrameRate { get; set; } = -1;
    public static string identifier { get; set; } = "com.example.game";
    // Env var UNITY_PERSISTENT_DATA, else a folder in the temp dir.
    public static string persistentDataPath {
      get {
        if (_persistentDataPath == null) {
          _persistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA") ?? Path.Combine(Path.GetTempPath(), "unity-persistent");
          Directory.CreateDirectory(_persistentDataPath);
        }
        return _persistentDataPath;
      }
    }
    // Stub-only: the URLs OpenURL was asked to open.
    public static readonly List<string> openedURLs = new List<string>();
    public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("OpenURL: " + url); }
    public static event LogCallback logMessageReceived;
    internal static void log(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);
  }

  public static partial class Screen {
    public static int width { get; private set; } = 1280;
    public static int height { get; private set; } = 720;
    public static float dpi { get; set; } = 160;
    public static Resolution currentResolution => new Resolution { width = width, height = height };
    /// <summary>
    /// The new size takes effect at once and fullscreen is ignored; Unity applies the switch when
    /// the current frame ends.
    /// </summary>
    public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
  }

  public static partial class SystemInfo {
    public static string deviceModel { get; set; } = "Stand-in Device";
  }

  // Assets come from Resources.register (stub-only); an unregistered path loads null.
  public static partial class Resources {
    static readonly Dictionary<string, Func<Object>> makers = new Dictionary<string, Func<Object>>();
    static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
    public static void register(string path, Func<Object> make) { makers[path] = make; loaded.Remove(path); }
    public static T Load<T>(string path) where T : Object {
      if (!loaded.TryGetValue(path, out var o) || !o) o = makers.TryGetValue(path, out var m) ? loaded[path] = m() : null;
      return o as T;
    }
    public static ResourceRequest LoadAsync<T>(string path) where T : Object {
      // The request is finished before it is returned, so the asset is ready at once; Unity loads
      // it over later frames.
      var r = new ResourceRequest { asset = Load<T>(path) };
      r.finish();
      return r;
    }
    /// <summary>
    /// Does nothing, and the cached asset stays in the loaded table; Unity frees the asset's
    /// memory.
    /// </summary>
    public static void UnloadAsset(Object assetToUnload) { }
    // A new world loads its assets afresh (the old ones may point at destroyed objects).
    internal static void unloadAll() => loaded.Clear();
  }

  // Kept in the JSON file named by env var UNITY_PLAYERPREFS (memory only when unset); written on every change.
  public static partial class PlayerPrefs {
    static Dictionary<string, string> data;
    static string file;
    static Dictionary<string, string> d { get { if (data == null) load(); return data; } }

    internal static void load() {
      file = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
      data = new Dictionary<string, string>();
      if (string.IsNullOrEmpty(file) || !File.Exists(file)) return;
      try { data = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? data; }
      catch (Exception e) { Debug.LogException(e); }
    }

    static void set(string key, string v) { d[key] = v; Save(); }
    static bool get(string key, char type, out string v) { v = null; return d.TryGetValue(key, out var s) && s.Length > 0 && s[0] == type && (v = s.Substring(1)) != null; }

    public static void SetString(string key, string value) => set(key, "s" + value);
    public static void SetInt(string key, int value) => set(key, "i" + value.ToString(CultureInfo.InvariantCulture));
    public static string GetString(string key, string defaultValue = "") => get(key, 's', out var v) ? v : defaultValue;
    public static int GetInt(string key, int defaultValue = 0) => get(key, 'i', out var v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
    public static bool HasKey(string key) => d.ContainsKey(key);
    public static void DeleteAll() { d.Clear(); Save(); }
    public static void Save() {
      if (string.IsNullOrEmpty(file)) return;
      var dir = Path.GetDirectoryName(Path.GetFullPath(file));
      Directory.CreateDirectory(dir);
      File.WriteAllText(file, JsonSerializer.Serialize(d));
    }
  }

  // Writes to the console and raises Application.logMessageReceived.
  public static partial class Debug {
    static void write(LogType type, object message, string stack = "") {
      var s = message?.ToString() ?? "Null";
      (type == LogType.Log ? Console.Out : Console.Error).WriteLine($"[{type}] {s}{(stack == "" ? "" : "\n" + stack)}");
      Application.log(s, stack, type);
    }
    public static void Log(object message) => write(LogType.Log, message);
    public static void LogWarning(object message) => write(LogType.Warning, message);
    public static void LogError(object message) => write(LogType.Error, message);
    public static void LogException(Exception exception) => write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
  }
}
