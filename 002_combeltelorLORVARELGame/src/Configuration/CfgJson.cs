/*
 * Adapts System.Text.Json to the Config.Parser type. parseJson parses the text and runs a parser
 * on the root element, and parser wraps a reading function so any exception becomes a Left. get
 * runs a keyed parser and throws on Left, so an error deep inside nested readers unwinds to the
 * nearest enclosing parser, which turns it back into a Left.
 */
using System.Linq;
using System.Text.Json;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Configuration {
  /// <summary>JSON readers for the config parsers; a missing or mistyped field fails the parse, naming its key.</summary>
  public static partial class CfgJson {
    partial class Error : Exception { public Error(string message) : base(message) { } }

    public static Either<string, A> parseJson<A>(string json, Config.Parser<A> parser) {
      try {
        // The document is disposed once the parser returns, so a parser must copy values out of
        // its JsonElement rather than keep the element.
        using (var doc = JsonDocument.Parse(json)) return parser(doc.RootElement);
      }
      catch (JsonException e) { return Either<string, A>.Left(e.Message); }
    }

    /// <summary>A parser that reads with read; its exceptions become the parse error.</summary>
    public static Config.Parser<A> parser<A>(Fn<JsonElement, A> read) => json => {
      try { return Either<string, A>.Right(read(json)); }
      catch (Exception e) { return Either<string, A>.Left(e.Message); }
    };

    public static readonly Config.Parser<int> intParser = parser(j => j.GetInt32());
    public static readonly Config.Parser<long> longParser = parser(j => j.GetInt64());
    public static readonly Config.Parser<float> floatParser = parser(j => j.GetSingle());
    public static readonly Config.Parser<bool> boolParser = parser(j => j.GetBoolean());

    public static Config.Parser<A[]> arrayParser<A>(Config.Parser<A> p) =>
      parser(j => j.EnumerateArray().Select(e => p(e).fold(err => throw new Error(err), a => a)).ToArray());

    /// <summary>
    /// Enum.TryParse also accepts numeric text such as "7"; IsDefined then rejects numbers that
    /// have no named member.
    /// </summary>
    public static Config.Parser<E> enumParser<E>() where E : struct =>
      Config.stringParser.flatMap(s => Enum.TryParse(s, out E e) && Enum.IsDefined(typeof(E), e) ? e.some() : F.none<E>());

    public static A get<A>(this JsonElement o, string key, Config.Parser<A> p) =>
      Config.configPathedParser(key, p)(o).fold(err => throw new Error(err), a => a);

    /// <summary>
    /// A missing key gives None, but a key that is present with a bad value still fails, since get
    /// throws.
    /// </summary>
    public static Option<A> opt<A>(this JsonElement o, string key, Config.Parser<A> p) =>
      o.TryGetProperty(key, out _) ? o.get(key, p).some() : F.none<A>();

    public static string str(this JsonElement o, string key) => o.get(key, Config.stringParser);
    public static bool boolean(this JsonElement o, string key) => o.get(key, boolParser);
  }
}
