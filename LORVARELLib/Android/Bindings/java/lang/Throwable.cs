/*
 * Wraps a Java Throwable; message calls getMessage, which Java allows to return null.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.java.lang {
  public partial class Throwable : Binding {
    public Throwable(AndroidJavaObject java) : base(java) { }
    public string message => java.Call<string>("getMessage");
  }
}
