namespace com.beltelor.LORVARELLib.Data.typeclasses {
  /// <summary>Turns an A into text.</summary>
  public partial interface Str<A> {
    string s(A a);
  }

  public static partial class Str {
    public static string s<A>(A a, Str<A> str) => str.s(a);

    public sealed class LambdaStr<A> : Str<A> {
      readonly Fn<A, string> f;
      public LambdaStr(Fn<A, string> f) { this.f = f; }
      public string s(A a) => f(a);
    }
  }
}
