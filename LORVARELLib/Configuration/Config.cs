using System.Text.Json;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Configuration {
  /// <summary>Parsers that read typed values out of JSON configuration (System.Text.Json).</summary>
  public static partial class Config {
    /// <summary>Left holds an error message.</summary>
    public delegate Either<string, A> Parser<A>(JsonElement json);

    public static readonly Parser<string> stringParser = json =>
      json.ValueKind == JsonValueKind.String
        ? Either<string, string>.Right(json.GetString())
        : Either<string, string>.Left($"Expected string, got {json.ValueKind}: {json.GetRawText()}");

    public static Parser<A> constantParser<A>(A value) => _ => new Either<string, A>(value);

    /// <summary>Parses the value at key, a dot-separated path of object keys; errors name the key.</summary>
    public static Parser<A> configPathedParser<A>(string key, Parser<A> p) => json => {
      var current = json;
      foreach (var part in key.Split('.')) {
        if (current.ValueKind != JsonValueKind.Object || !current.TryGetProperty(part, out current))
          return Either<string, A>.Left($"Key '{key}' not found");
      }
      return p(current).fold(err => Either<string, A>.Left($"{key}: {err}"), a => new Either<string, A>(a));
    };

    public static Parser<B> map<A, B>(this Parser<A> p, Fn<A, B> f) => json => p(json).mapRight(f);

    /// <summary>None from f makes the parse fail.</summary>
    public static Parser<B> flatMap<A, B>(this Parser<A> p, Fn<A, Option<B>> f) => json =>
      p(json).flatMapRight(a => f(a).fold(() => Either<string, B>.Left($"Can't convert '{a}'"), b => new Either<string, B>(b)));
  }
}
