using System.Text;
using com.beltelor.LORVARELLib.Data.serialized;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Data {
  /// <summary>Writes values to bytes and reads them back; reading bad bytes gives None.</summary>
  public partial interface ISerializedRW<A> {
    Bytes serialize(A a);
    Option<DeserializeInfo<A>> deserialize(byte[] data, int startIndex = 0);
  }

  public static partial class SerializedRW {
    /// <summary>
    /// Layout is a 4-byte length in the machine's byte order, then the UTF-8 bytes; "ab" takes 6
    /// bytes. Null is written as empty and reads back as "".
    /// </summary>
    public static readonly ISerializedRW<string> str = new Lambda<string>(
      s => { var b = Encoding.UTF8.GetBytes(s ?? ""); return Bytes.of(BitConverter.GetBytes(b.Length)).add(b); },
      (d, i) => {
        if (!fits(d, i, 4)) return none<string>();
        var len = BitConverter.ToInt32(d, i);
        // A negative length, or one that runs past the end, fails instead of reading out of range.
        if (len < 0 || !fits(d, i + 4, len)) return none<string>();
        // The decoder throws on invalid UTF-8, so such a read fails instead of yielding
        // replacement characters.
        try { return info(new UTF8Encoding(false, true).GetString(d, i + 4, len), 4 + len); }
        catch (ArgumentException) { return none<string>(); }
      });

    public static readonly ISerializedRW<byte> byte_ = new Lambda<byte>(
      b => Bytes.of(new[] { b }),
      (d, i) => fits(d, i, 1) ? info(d[i], 1) : none<byte>());

    /// <summary>
    /// Eight bytes from ToBinary, which keeps the DateTimeKind.
    /// </summary>
    public static readonly ISerializedRW<DateTime> dateTime = new Lambda<DateTime>(
      dt => Bytes.of(BitConverter.GetBytes(dt.ToBinary())),
      (d, i) => {
        if (!fits(d, i, 8)) return none<DateTime>();
        // FromBinary throws ArgumentException on out-of-range values; that becomes None.
        try { return info(DateTime.FromBinary(BitConverter.ToInt64(d, i)), 8); }
        catch (ArgumentException) { return none<DateTime>(); }
      });

    /// <summary>Writes nothing, reads default(A).</summary>
    public static ISerializedRW<A> unitType<A>() where A : struct =>
      new Lambda<A>(_ => Bytes.of(new byte[0]), (d, i) => info(default(A), 0));

    /// <summary>
    /// The second value starts where the first ended. bytesRead is the sum, and either failing
    /// fails the pair.
    /// </summary>
    public static ISerializedRW<Tpl<A, B>> and<A, B>(ISerializedRW<A> ra, ISerializedRW<B> rb) =>
      new Lambda<Tpl<A, B>>(
        t => ra.serialize(t._1).add(rb.serialize(t._2).toArray()),
        (d, i) => ra.deserialize(d, i).flatMap(a => rb.deserialize(d, i + a.bytesRead).map(b =>
          new DeserializeInfo<Tpl<A, B>>(F.t(a.value, b.value), a.bytesRead + b.bytesRead))));

    /// <summary>A case index byte (0, 1, 2 in argument order) followed by that case's value.</summary>
    public static ISerializedRW<OneOf<A, B, C>> oneOf<A, B, C>(ISerializedRW<A> ra, ISerializedRW<B> rb, ISerializedRW<C> rc) =>
      new Lambda<OneOf<A, B, C>>(
        o => o.fold(
          a => Bytes.of(new byte[] { 0 }).add(ra.serialize(a).toArray()),
          b => Bytes.of(new byte[] { 1 }).add(rb.serialize(b).toArray()),
          c => Bytes.of(new byte[] { 2 }).add(rc.serialize(c).toArray())),
        (d, i) => {
          if (!fits(d, i, 1)) return none<OneOf<A, B, C>>();
          switch (d[i]) {
            // The +1 counts the case byte.
            case 0: return ra.deserialize(d, i + 1).map(x => new DeserializeInfo<OneOf<A, B, C>>(new OneOf<A, B, C>(x.value), x.bytesRead + 1));
            case 1: return rb.deserialize(d, i + 1).map(x => new DeserializeInfo<OneOf<A, B, C>>(new OneOf<A, B, C>(x.value), x.bytesRead + 1));
            case 2: return rc.deserialize(d, i + 1).map(x => new DeserializeInfo<OneOf<A, B, C>>(new OneOf<A, B, C>(x.value), x.bytesRead + 1));
            default: return none<OneOf<A, B, C>>();
          }
        });

    /// <summary>A flag byte (0 = None, 1 = Some) followed by the value when Some.</summary>
    public static ISerializedRW<Option<A>> opt<A>(ISerializedRW<A> rw) =>
      new Lambda<Option<A>>(
        o => o.fold(() => Bytes.of(new byte[] { 0 }), a => Bytes.of(new byte[] { 1 }).add(rw.serialize(a).toArray())),
        (d, i) => {
          if (!fits(d, i, 1)) return none<Option<A>>();
          // Only 0 and 1 are valid flags; any other byte fails rather than reading as Some.
          if (d[i] == 0) return info(Option<A>.None, 1);
          if (d[i] != 1) return none<Option<A>>();
          return rw.deserialize(d, i + 1).map(x => new DeserializeInfo<Option<A>>(x.value.some(), x.bytesRead + 1));
        });

    /// <summary>Stores B as A; a None from deserializeConversion makes reading fail.</summary>
    public static ISerializedRW<B> map<A, B>(this ISerializedRW<A> rw, Fn<A, Option<B>> deserializeConversion, Fn<B, A> serializeConversion) =>
      new Lambda<B>(
        b => rw.serialize(serializeConversion(b)),
        (d, i) => rw.deserialize(d, i).flatMap(x => deserializeConversion(x.value).map(b => new DeserializeInfo<B>(b, x.bytesRead))));

    /// <summary>
    /// Bounds check shared by all readers; a null array never fits.
    /// </summary>
    static bool fits(byte[] d, int i, int count) => d != null && i >= 0 && count >= 0 && i + count <= d.Length;
    static Option<DeserializeInfo<A>> info<A>(A a, int bytesRead) => new DeserializeInfo<A>(a, bytesRead).some();
    static Option<DeserializeInfo<A>> none<A>() => Option<DeserializeInfo<A>>.None;

    sealed class Lambda<A> : ISerializedRW<A> {
      readonly Fn<A, Bytes> s;
      readonly Fn<byte[], int, Option<DeserializeInfo<A>>> d;
      public Lambda(Fn<A, Bytes> s, Fn<byte[], int, Option<DeserializeInfo<A>>> d) { this.s = s; this.d = d; }
      public Bytes serialize(A a) => s(a);
      public Option<DeserializeInfo<A>> deserialize(byte[] data, int startIndex = 0) {
        // Any exception a reader throws becomes None. serialize is not wrapped, so its exceptions
        // reach the caller.
        try { return d(data, startIndex); }
        catch (Exception) { return none<A>(); }
      }
    }
  }
}
