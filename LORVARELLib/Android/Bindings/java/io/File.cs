/*
 * Wraps a Java java.io.File so C# can read its path.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.java.io {
  public partial class File : Binding {
    public File(AndroidJavaObject java) : base(java) { }
    public string getPath() => java.Call<string>("getPath");
  }
}
