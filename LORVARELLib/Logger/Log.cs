/*
 * Logging: ILog is a level check plus a log call, with default-method shortcuts per level and
 * withScope for prefixes. The default logger writes to Unity's console and drops anything below
 * INFO. A scoped logger prefixes each message with "[scope] " and forwards it to the logger it
 * wraps, so nested scopes stack their prefixes. LogEntry carries a message with key/value tags and
 * extras, which ToString appends.
 */
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Logger {
  public partial interface ILog {
    bool willLog(Log.Level level);
    void log(Log.Level level, LogEntry entry);
    ILog withScope(string scope);

    /// <summary>
    /// Default interface methods, so implementers supply only willLog, log and withScope; callers
    /// reach these through an ILog-typed reference.
    /// </summary>
    bool isDebug() => willLog(Log.Level.DEBUG);
    bool isInfo() => willLog(Log.Level.INFO);
    void debug(string msg) => log(Log.Level.DEBUG, new LogEntry(msg));
    void info(string msg) => log(Log.Level.INFO, new LogEntry(msg));
    void error(string msg) => log(Log.Level.ERROR, new LogEntry(msg));
    /// <summary>
    /// The exception text goes on a new line after the message.
    /// </summary>
    void error(string msg, Exception e) => log(Log.Level.ERROR, new LogEntry($"{msg}\n{e}"));
  }

  public static partial class Log {
    public enum Level : byte { VERBOSE, DEBUG, INFO, WARN, ERROR }

    /// <summary>Writes to Unity's console at INFO and above.</summary>
    sealed class UnityLog : ILog {
      /// <summary>
      /// VERBOSE and DEBUG are dropped, so isDebug is false for this logger.
      /// </summary>
      public bool willLog(Level l) => l >= Level.INFO;
      public void log(Level l, LogEntry entry) {
        if (!willLog(l)) return;
        var msg = entry.ToString();
        // ERROR goes to LogError, WARN to LogWarning, and INFO to Log.
        if (l >= Level.ERROR) UnityEngine.Debug.LogError(msg);
        else if (l == Level.WARN) UnityEngine.Debug.LogWarning(msg);
        else UnityEngine.Debug.Log(msg);
      }
      public ILog withScope(string s) => new ScopedLog(this, s);
    }

    sealed class ScopedLog : ILog {
      readonly ILog backing;
      readonly string scope;
      public ScopedLog(ILog backing, string scope) { this.backing = backing; this.scope = scope; }
      public bool willLog(Level l) => backing.willLog(l);
      /// <summary>
      /// Prepends this scope and forwards with tags and extras unchanged; with scopes a then b, a
      /// message m reaches the console as "[a] [b] m".
      /// </summary>
      public void log(Level l, LogEntry e) => backing.log(l, new LogEntry($"[{scope}] {e.message}", e.tags, e.extras));
      public ILog withScope(string s) => new ScopedLog(this, s);
    }

    public static readonly ILog @default = new UnityLog();
    public static ILog d => @default;
  }

  public readonly partial struct LogEntry {
    public readonly string message;
    public readonly ImmutableArray<Tpl<string, string>> tags, extras;

    public LogEntry(string message) : this(message, ImmutableArray<Tpl<string, string>>.Empty, ImmutableArray<Tpl<string, string>>.Empty) { }
    public LogEntry(string message, ImmutableArray<Tpl<string, string>> tags, ImmutableArray<Tpl<string, string>> extras) {
      this.message = message;
      // A default ImmutableArray throws on IsEmpty and Select, so it is replaced with Empty.
      this.tags = tags.IsDefault ? ImmutableArray<Tpl<string, string>>.Empty : tags;
      this.extras = extras.IsDefault ? ImmutableArray<Tpl<string, string>>.Empty : extras;
    }

    /// <summary>
    /// A message "m" with tag (k, v) and no extras gives "m tags: k=v".
    /// </summary>
    public override string ToString() =>
      message
      + (tags.IsEmpty ? "" : " tags: " + string.Join(", ", tags.Select(t => $"{t._1}={t._2}")))
      + (extras.IsEmpty ? "" : " extras: " + string.Join(", ", extras.Select(t => $"{t._1}={t._2}")));
  }
}
