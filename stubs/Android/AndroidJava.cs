// Stands in for Unity's Android bridge (AndroidJavaObject/Class/Proxy/Exception, AndroidJNI) over C# stand-in Java classes.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public partial class AndroidJavaException : Exception {
    public AndroidJavaException(string message) : base(message) { }
  }

  public partial class AndroidJavaObject : IDisposable {
    internal readonly Type type;
    internal readonly object obj; // the stand-in Java object; null for a class

    internal AndroidJavaObject(Type type, object obj) { this.type = type; this.obj = obj; }

    public AndroidJavaObject(string className, params object[] args) {
      type = AndroidDevice.javaClass(className);
      args ??= new object[0];
      // Only the argument count picks the constructor, so the first one with that many parameters
      // wins. Unity matches a Java constructor by a signature built from the argument types.
      var c = type.GetConstructors().FirstOrDefault(m => m.GetParameters().Length == args.Length)
        ?? throw new AndroidJavaException($"java.lang.NoSuchMethodError: <init> of {className}");
      obj = JavaBridge.run(() => c.Invoke(JavaBridge.args(c, args)));
    }

    public void Call(string methodName, params object[] args) => JavaBridge.call(type, obj, methodName, args);
    public T Call<T>(string methodName, params object[] args) => (T) JavaBridge.conv(JavaBridge.call(type, obj, methodName, args), typeof(T));
    public void CallStatic(string methodName, params object[] args) => JavaBridge.call(type, null, methodName, args);
    public T CallStatic<T>(string methodName, params object[] args) => (T) JavaBridge.conv(JavaBridge.call(type, null, methodName, args), typeof(T));
    public T Get<T>(string fieldName) => (T) JavaBridge.conv(JavaBridge.field(type, fieldName, false).GetValue(obj), typeof(T));
    public T GetStatic<T>(string fieldName) => (T) JavaBridge.conv(JavaBridge.field(type, fieldName, true).GetValue(null), typeof(T));
    /// <summary>
    /// This does nothing here. Unity's Dispose releases the Java reference the object holds.
    /// </summary>
    public void Dispose() { }
    public override string ToString() => obj?.ToString() ?? type.FullName;
  }

  public partial class AndroidJavaClass : AndroidJavaObject {
    public AndroidJavaClass(string className) : base(AndroidDevice.javaClass(className), null) { }
  }

  public partial class AndroidJavaProxy {
    /// <summary>
    /// The interface name is ignored here. Unity resolves it to a Java interface class.
    /// </summary>
    public AndroidJavaProxy(string javaInterface) { }

    // As Unity: finds the C# method by name and argument count, any visibility.
    public virtual AndroidJavaObject Invoke(string methodName, object[] args) {
      args ??= new object[0];
      for (var t = GetType(); t != null; t = t.BaseType) {
        var m = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
          .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);
        if (m != null) return (AndroidJavaObject) JavaBridge.conv(m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, JavaBridge.args(m, args), null), typeof(AndroidJavaObject));
      }
      throw new Exception($"No such proxy method: {GetType()}.{methodName}({args.Length} args)");
    }
  }

  public static partial class AndroidJNI {
    /// <summary>
    /// This only reports success (0) and attaches nothing, unlike Unity, which attaches the thread
    /// to the Java VM.
    /// </summary>
    public static int AttachCurrentThread() => 0;
    public static int DetachCurrentThread() => 0;
  }

  static class JavaBridge {
    internal static object run(Func<object> f) {
      try { return f(); }
      catch (TargetInvocationException e) {
        var x = e.InnerException;
        throw x as AndroidJavaException ?? new AndroidJavaException($"{x.GetType().FullName}: {x.Message}");
      }
    }

    internal static object call(Type t, object target, string name, object[] args) {
      args ??= new object[0];
      // Overloads are told apart only by name and argument count, not by parameter types as in
      // Unity's signature lookup. With two same-count overloads, the first one found is called.
      var m = t.GetMethods(BindingFlags.Public | BindingFlags.FlattenHierarchy | (target == null ? BindingFlags.Static : BindingFlags.Instance))
        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length)
        ?? throw new AndroidJavaException($"java.lang.NoSuchMethodError: {t.Name}.{name}");
      return run(() => m.Invoke(target, JavaBridge.args(m, args)));
    }

    internal static FieldInfo field(Type t, string name, bool isStatic) =>
      t.GetField(name, BindingFlags.Public | BindingFlags.FlattenHierarchy | (isStatic ? BindingFlags.Static : BindingFlags.Instance))
      ?? throw new AndroidJavaException($"java.lang.NoSuchFieldError: {t.Name}.{name}");

    internal static object[] args(MethodBase m, object[] args) =>
      m.GetParameters().Select((p, i) => conv(args[i], p.ParameterType)).ToArray();

    // Java <-> C#: stand-in objects travel wrapped in AndroidJavaObject on the C# side, bare on the Java side.
    internal static object conv(object v, Type to) {
      if (to == typeof(AndroidJavaObject)) return v == null || v is AndroidJavaObject ? v : new AndroidJavaObject(v.GetType(), v);
      if (v is AndroidJavaObject j) v = j.obj;
      if (v == null) return to.IsValueType ? Activator.CreateInstance(to) : null;
      if (to.IsInstanceOfType(v)) return v;
      if (to.IsArray && v is Array a) {
        var r = Array.CreateInstance(to.GetElementType(), a.Length);
        for (var i = 0; i < a.Length; i++) r.SetValue(conv(a.GetValue(i), to.GetElementType()), i);
        return r;
      }
      return Convert.ChangeType(v, to);
    }
  }
}
