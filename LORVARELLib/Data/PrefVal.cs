using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Data {
  public static partial class PrefVal {
    /// <summary>Values kept per player in PlayerPrefs.</summary>
    public static readonly PrefValStorage player = new PrefValStorage();
  }

  public sealed partial class PrefValStorage {
    public PrefVal<int> integer(string key, int defaultValue, bool saveOnEveryWrite = false) =>
      new PrefVal<int>(key, defaultValue, saveOnEveryWrite, k => PlayerPrefs.GetInt(k), (k, v) => PlayerPrefs.SetInt(k, v));

    public PrefVal<bool> boolean(string key, bool defaultValue, bool saveOnEveryWrite = false) =>
      new PrefVal<bool>(key, defaultValue, saveOnEveryWrite, k => PlayerPrefs.GetInt(k) != 0, (k, v) => PlayerPrefs.SetInt(k, v ? 1 : 0));

    public PrefVal<DateTime> dateTime(string key, DateTime defaultValue, bool saveOnEveryWrite = false) =>
      custom(key, defaultValue, SerializedRW.dateTime, saveOnEveryWrite);

    /// <summary>Stored as base64 of rw's bytes; unreadable data gives the default.</summary>
    public PrefVal<A> custom<A>(string key, A defaultValue, ISerializedRW<A> rw, bool saveOnEveryWrite = false) =>
      new PrefVal<A>(key, defaultValue, saveOnEveryWrite,
        k => {
          var read = F.doTry(() => Convert.FromBase64String(PlayerPrefs.GetString(k))).toEitherStr.rightValue
            .flatMap(bytes => rw.deserialize(bytes)).map(i => i.value);
          if (read.isNone) Log.@default.error($"Can't deserialize PrefVal '{k}', using default {defaultValue}");
          return read.getOrElse(defaultValue);
        },
        (k, v) => PlayerPrefs.SetString(k, Convert.ToBase64String(rw.serialize(v).toArray())));
  }

  /// <summary>
  /// A value in PlayerPrefs under key. A missing key is written with the default at creation, so a
  /// computed default (e.g. a random pick) stays fixed.
  /// </summary>
  public sealed partial class PrefVal<A> {
    public readonly string key;
    readonly bool saveOnEveryWrite;
    readonly Act<string, A> write;
    A _value;

    public PrefVal(string key, A defaultValue, bool saveOnEveryWrite, Fn<string, A> read, Act<string, A> write) {
      this.key = key;
      this.saveOnEveryWrite = saveOnEveryWrite;
      this.write = write;
      if (PlayerPrefs.HasKey(key)) _value = read(key);
      else value = defaultValue;
    }

    public A value {
      get => _value;
      set {
        _value = value;
        write(key, value);
        if (saveOnEveryWrite) PlayerPrefs.Save();
      }
    }

    /// <summary>An RxRef that starts with this value and writes its changes back here.</summary>
    public RxRef<A> toRxRef() {
      var rx = new RxRef<A>(value);
      rx.subscribe(a => value = a);
      return rx;
    }

    public override string ToString() => $"PrefVal({key}: {_value})";
  }
}
