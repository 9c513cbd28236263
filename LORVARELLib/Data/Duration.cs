using UnityEngine;

namespace com.beltelor.LORVARELLib.Data {
  [Serializable]
  public partial struct Duration : IEquatable<Duration> {
    /// <summary>
    /// Stored as int milliseconds, so the range is about 24.8 days either way.
    /// </summary>
    [SerializeField] int _millis;
    public int millis => _millis;
    public float seconds => _millis / 1000f;

    public Duration(int millis) { _millis = millis; }
    /// <summary>
    /// Rounded to the nearest millisecond; anything under half a millisecond becomes zero.
    /// </summary>
    public static Duration fromSeconds(float s) => new Duration((int) Math.Round(s * 1000d));

    public static Duration operator -(Duration a, Duration b) => new Duration(a._millis - b._millis);
    public bool Equals(Duration o) => _millis == o._millis;
    public override bool Equals(object o) => o is Duration d && Equals(d);
    public override int GetHashCode() => _millis;
    public override string ToString() => $"{seconds}s";
  }

  public static partial class DurationExts {
    /// <summary>
    /// n above 2,147,483 overflows int.
    /// </summary>
    public static Duration second(this int n) => new Duration(n * 1000);
    public static Duration seconds(this int n) => new Duration(n * 1000);
    public static Duration millis(this int n) => new Duration(n);
    /// <summary>
    /// Fractions of a millisecond are truncated.
    /// </summary>
    public static Duration toDuration(this TimeSpan ts) => new Duration((int) ts.TotalMilliseconds);
  }

  public partial class TimeoutException : Exception {
    public readonly Duration timeout;
    public TimeoutException(Duration timeout, string message) : base($"{message} (timeout {timeout})") { this.timeout = timeout; }
  }
}
