using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Data.serialized {
  /// <summary>Serialized bytes being built up.</summary>
  public sealed partial class Bytes {
    readonly List<byte> bytes = new List<byte>();
    public static Bytes of(byte[] b) => new Bytes().add(b);
    public Bytes add(byte[] b) { bytes.AddRange(b); return this; }
    public byte[] toArray() => bytes.ToArray();
  }

  public readonly partial struct DeserializeInfo<A> {
    public readonly A value;
    public readonly int bytesRead;
    public DeserializeInfo(A value, int bytesRead) { this.value = value; this.bytesRead = bytesRead; }
  }
}
