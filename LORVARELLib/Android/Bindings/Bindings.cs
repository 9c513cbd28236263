using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings {
  /// <summary>A C# wrapper around a Java object.</summary>
  public partial class Binding {
    public readonly AndroidJavaObject java;
    public Binding(AndroidJavaObject java) { this.java = java; }
    public override string ToString() => $"{GetType().Name}({java})";
  }
}
