using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using UnityEngine.UI;

namespace com.beltelor.LORVARELLib.Components.DebugConsole {
  /// <summary>Offered while it returns Some; the command then acts on that object.</summary>
  public delegate Option<A> HasObjFn<A>();

  /// <summary>Adds commands to the console under a prefix.</summary>
  public partial class DConsoleRegistrar {
    DConsole _console;
    protected DConsole console => _console ?? (DConsole) this;
    public readonly string prefix;

    internal DConsoleRegistrar(DConsole console, string prefix) { _console = console; this.prefix = prefix; }

    public void register(string name, Action run) =>
      console.add(new DConsole.Command(prefix, name, () => true, () => { run(); return null; }));

    /// <summary>Running the command shows the result's ToString.</summary>
    public void register<A>(string name, Fn<A> run) =>
      console.add(new DConsole.Command(prefix, name, () => true, () => { var r = run(); return r == null ? "null" : r.ToString(); }));

    public void register<A>(string name, HasObjFn<A> obj, Act<A> run) =>
      console.add(new DConsole.Command(prefix, name, () => obj().isSome, () => {
        foreach (var a in obj()) { run(a); return null; }
        return "no object";
      }));
  }

  /// <summary>
  /// The debug console. Each time it opens, its commands are cleared and onShow fires so every
  /// handler registers its commands again, built from the state at that moment.
  /// </summary>
  public partial class DConsole : DConsoleRegistrar {
    public sealed class Command {
      public readonly string prefix, name;
      readonly Fn<bool> _canRun;
      readonly Fn<string> _run;
      internal Command(string prefix, string name, Fn<bool> canRun, Fn<string> run) {
        this.prefix = prefix; this.name = name; _canRun = canRun; _run = run;
      }
      /// <summary>False while a HasObjFn command has no object.</summary>
      public bool canRun => _canRun();
      /// <summary>Runs the command; gives the text it shows, or null.</summary>
      public string run() => canRun ? _run() : null;
      public override string ToString() => $"{prefix}/{name}";
    }

    public static readonly DConsole instance = new DConsole();
    public static IEnumerable<bool> bools => new[] { true, false };

    readonly List<Command> _commands = new List<Command>();
    public IReadOnlyList<Command> commands => _commands;
    public event Act<DConsole> onShow;

    DConsole() : base(null, "Default") { }

    public DConsoleRegistrar registrarFor(string prefix) => new DConsoleRegistrar(this, prefix);

    internal void add(Command c) => _commands.Add(c);

    /// <summary>Opens the console: clears the commands and lets onShow handlers register them.</summary>
    public void show() {
      _commands.Clear();
      onShow?.Invoke(this);
    }
  }

  /// <summary>An on-screen frames-per-second meter.</summary>
  public partial class HUDFPS : MonoBehaviour {
    const float interval = 0.5f;
    Text text;
    float accumulated;
    int frames;

    public static HUDFPS create() {
      var go = new GameObject(nameof(HUDFPS));
      DontDestroyOnLoad(go);
      var hud = go.AddComponent<HUDFPS>();
      hud.text = go.AddComponent<Text>();
      return hud;
    }

    public void Update() {
      accumulated += Time.unscaledDeltaTime;
      frames++;
      if (accumulated < interval) return;
      if (text) text.text = $"{frames / accumulated:F1} FPS";
      accumulated = 0;
      frames = 0;
    }
  }
}
