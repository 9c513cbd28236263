// Stand-in for the Unity player loop and scene loading, driven by a host or by tests (not the real engine).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine {
  public static partial class EngineHost {
    public static float frameDelta = 1 / 60f;
    /// <summary>
    /// Filling and copying stop nesting at 6 levels, whereas Unity's serializer goes down 10
    /// levels.
    /// </summary>
    const int fillDepth = 6;

    internal const string DontDestroyScene = "DontDestroyOnLoad";
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Transform> roots = new List<Transform>();
    internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    internal static bool inFrame;
    internal static string sceneForNew => SceneManager.building ?? SceneManager.active;
    static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

    public static void step(int frames = 1) { for (int i = 0; i < frames; i++) frame(); }

    static void frame() {
      inFrame = true;
      try {
        Time.advance(frameDelta);
        for (int n = queue.Count; n > 0 && queue.TryDequeue(out var a); n--)
          try { a(); } catch (Exception e) { Debug.LogException(e); }
        SceneManager.stepOps();
        foreach (var b in behaviours.ToArray())
          if (!b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; if (send(b, "Start") is IEnumerator e) b.StartCoroutine(e); }
        // Every fixed step that fits into the elapsed time runs, with no cap on catch-up like
        // Unity's maximum delta time, so a large frameDelta runs many FixedUpdate calls in one
        // frame.
        while (Time.fixedTime + Time.fixedDeltaTime <= Time.time) {
          Time.fixedTime += Time.fixedDeltaTime;
          Time.inFixed = true;
          try { each("FixedUpdate"); Rigidbody2D.simulate(); } finally { Time.inFixed = false; }
        }
        each("Update");
        foreach (var c in coroutines.ToArray()) if (!c.done && !c.waiting) c.run();
        coroutines.RemoveAll(c => c.done);
        DOTween.update(Time.deltaTime, Time.unscaledDeltaTime);
        each("LateUpdate");
      } finally { inFrame = false; }
    }

    static void each(string message) { foreach (var b in behaviours.ToArray()) if (b.started && b.isActiveAndEnabled) send(b, message); }

    public static void runNextFrame(Action a) => queue.Enqueue(a ?? throw new ArgumentNullException(nameof(a)));

    public static void registerScene(string name, Action build) => SceneManager.builders[name] = build;

    public static T create<T>(string name = null) where T : Component {
      var go = new GameObject(name ?? typeof(T).Name) { _active = false };
      var c = go.AddComponent<T>();
      fill(c);
      go.SetActive(true);
      return c;
    }

    public static GameObject find(string path) {
      var parts = path.Split(new[] { '/' }, 2);
      // Inactive objects are found too, unlike Unity's GameObject.Find, and root objects are
      // searched before children.
      foreach (var g in objects.OrderBy(g => g.transform.parent is null ? 0 : 1).ToArray())
        if (g.name == parts[0]) {
          var t = parts.Length == 1 ? g.transform : g.transform.Find(parts[1]);
          if (!(t is null)) return t.gameObject;
        }
      return null;
    }

    /// <summary>
    /// There is no raycast: the event goes straight to the given object, so UI lying over it does
    /// not block it as it would in Unity.
    /// </summary>
    public static void pointerDown(GameObject go) => pointer<IPointerDownHandler>(go, (h, e) => h.OnPointerDown(e));
    public static void pointerUp(GameObject go) => pointer<IPointerUpHandler>(go, (h, e) => h.OnPointerUp(e));
    // A whole tap: down, up, then click.
    public static void click(GameObject go) {
      pointerDown(go);
      pointerUp(go);
      pointer<IPointerClickHandler>(go, (h, e) => h.OnPointerClick(e));
    }
    // As Unity's EventSystem: the nearest object (self, then parents) with an active handler gets the event.
    static void pointer<H>(GameObject go, Action<H, PointerEventData> f) where H : class {
      if (!go || !go.activeInHierarchy) return;
      for (var t = go.transform; !(t is null); t = t.parent) {
        var hs = t.gameObject.comps.Where(c => c is H && (!(c is Behaviour b) || b.isActiveAndEnabled)).ToArray();
        if (hs.Length == 0) continue;
        // The event carries no position, button or pressed object, unlike Unity's, and every
        // handler on the object gets the same instance.
        var e = new PointerEventData();
        foreach (var h in hs) try { f(h as H, e); } catch (Exception ex) { Debug.LogException(ex); }
        return;
      }
    }

    /// <summary>
    /// The simulation never detects contacts, so unlike Unity's physics these messages happen only
    /// when the host or a test calls these methods.
    /// </summary>
    public static void collisionEnter2D(GameObject go, Collision2D c) => broadcast(go, "OnCollisionEnter2D", c);
    public static void triggerEnter2D(GameObject go, Collider2D other) => broadcast(go, "OnTriggerEnter2D", other);
    public static void triggerExit2D(GameObject go, Collider2D other) => broadcast(go, "OnTriggerExit2D", other);

    public static void reset() {
      foreach (var g in objects) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
      foreach (var c in coroutines) c.done = true;
      objects.Clear(); roots.Clear(); behaviours.Clear(); coroutines.Clear();
      while (queue.TryDequeue(out _)) { }
      SceneManager.reset();
      Time.reset();
      Input.reset();
      Application.openedURLs.Clear();
      DOTween.reset();
      Resources.unloadAll();
      PlayerPrefs.load();
      frameDelta = 1 / 60f;
    }

    // ---- messages and activation
    static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

    internal static object send(MonoBehaviour m, string name, object arg = null) {
      var key = (m.GetType(), name);
      if (!messages.TryGetValue(key, out var mi)) messages[key] = mi = findMessage(key.Item1, name);
      if (mi == null) return null;
      try { return mi.Invoke(m, mi.GetParameters().Length == 0 ? null : new[] { arg }); }
      catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); return null; }
    }

    static MethodInfo findMessage(Type t, string name) {
      for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          if (mi.Name == name && !mi.IsAbstract && !mi.IsGenericMethodDefinition && mi.GetParameters().Length <= 1) return mi;
      return null;
    }

    // Collision and trigger messages also reach disabled behaviours, as in Unity.
    internal static void broadcast(GameObject go, string name, object arg = null) {
      if (!go || !go.activeInHierarchy) return;
      foreach (var c in go.comps.ToArray()) if (c is MonoBehaviour m && m.awoken && !m.destroyed) send(m, name, arg);
    }

    internal static void awake(MonoBehaviour m) {
      m.awoken = true;
      send(m, "Awake");
      if (m._enabled && !m.destroyed && m.gameObject.activeInHierarchy) send(m, "OnEnable");
    }

    internal static void activeChanged(GameObject go, bool was) { if (go.activeInHierarchy != was) propagate(go, !was); }

    static void propagate(GameObject g, bool now) {
      foreach (var c in g.comps.ToArray())
        if (c is MonoBehaviour m && !m.destroyed) {
          if (now) { if (!m.awoken) awake(m); else if (m._enabled) send(m, "OnEnable"); }
          else { if (m.awoken && m._enabled) send(m, "OnDisable"); m.StopAllCoroutines(); }
        }
      foreach (var ch in g.transform.children.ToArray()) if (ch.gameObject._active) propagate(ch.gameObject, now);
    }

    // ---- serialized fields: fill (as a scene would) and Instantiate
    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
    static readonly Assembly stubs = typeof(EngineHost).Assembly;
    static readonly HashSet<Type> core = new HashSet<Type> {
      typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(GameObject),
      typeof(Transform), typeof(RectTransform), typeof(ScriptableObject)
    };
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    static bool serialized(FieldInfo f) =>
      !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && (f.Attributes & FieldAttributes.NotSerialized) == 0 &&
      (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

    static FieldInfo[] serializedFields(Type type) {
      if (fieldCache.TryGetValue(type, out var r)) return r;
      var l = new List<FieldInfo>();
      for (var t = type; t != null && t != typeof(object); t = t.BaseType) l.AddRange(t.GetFields(Fields).Where(serialized));
      return fieldCache[type] = l.ToArray();
    }

    static bool plain(Type t) =>
      t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && (t.Attributes & TypeAttributes.Serializable) != 0 &&
      !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");

    // Null serialized fields get: "" for strings, empty arrays/lists, a new child object for GameObject and
    // Component types (filled in turn), a new instance for ScriptableObject and [Serializable] classes.
    public static void fill(Component c) => fillObject(c, c.gameObject, 0);

    /// <summary>
    /// Unlike a Unity scene, where an unassigned GameObject, Component or ScriptableObject
    /// reference stays null, such a field gets a new object here.
    /// </summary>
    static void fillObject(object o, GameObject owner, int depth) {
      foreach (var f in serializedFields(o.GetType())) {
        if (!(f.GetValue(o) is null)) continue;
        var t = f.FieldType;
        object v = null;
        try {
          if (t == typeof(string)) v = "";
          else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
          else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
          else if (depth >= fillDepth || t.IsAbstract || t.IsInterface) continue;
          else if (t == typeof(GameObject)) v = child(owner, f.Name, null, depth);
          else if (typeof(Component).IsAssignableFrom(t)) { if (t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour)) v = child(owner, f.Name, t, depth); }
          else if (typeof(ScriptableObject).IsAssignableFrom(t) || plain(t)) { v = Activator.CreateInstance(t, true); fillObject(v, owner, depth + 1); }
        } catch (Exception e) { Debug.LogWarning($"fill {o.GetType().Name}.{f.Name}: {e.Message}"); }
        if (v != null) f.SetValue(o, v);
      }
    }

    static object child(GameObject owner, string name, Type t, int depth) {
      var go = new GameObject(name) { _active = false };
      go.transform.SetParent(owner.transform, false);
      object r = go;
      if (t != null) { var c = go.AddComponent(t); fillObject(c, go, depth + 1); r = c; }
      go.SetActive(true);
      return r;
    }

    // Instantiate: new objects of the same runtime types; serialized fields are copied (references into the cloned
    // hierarchy point to the clones, arrays/lists/[Serializable] classes are copied), the stand-ins' own state too.
    internal static Object clone(Object o, Transform parent, Vector3? position) {
      if (!o) throw new ArgumentException("The Object you want to instantiate is null.");
      var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
      var root = o as GameObject ?? (o as Component)?.gameObject;
      if (root is null) {
        var n = (Object)Activator.CreateInstance(o.GetType(), true);
        copyFields(o, n, map, 0);
        n.name = o.name + "(Clone)";
        return n;
      }
      var nr = cloneObject(root, map, parent);
      foreach (var kv in map.ToArray()) if (kv.Key is Component c && !(c is Transform)) copyFields(c, kv.Value, map, 0);
      nr.name = root.name + "(Clone)";
      if (position.HasValue) nr.transform.position = position.Value;
      nr.SetActive(root._active);
      return (Object)map[o];
    }

    static GameObject cloneObject(GameObject g, Dictionary<object, object> map, Transform parent) {
      var n = new GameObject(g.name) { layer = g.layer, tag = g.tag, _active = false };
      n.transform.SetParent(parent, false);
      n.transform.copyFrom(g.transform);
      map[g] = n;
      map[g.transform] = n.transform;
      foreach (var c in g.comps.ToArray())
        if (!(c is Transform)) { var nc = (Component)Activator.CreateInstance(c.GetType(), true); map[c] = nc; n.attach(nc); }
      foreach (var ch in g.transform.children.ToArray()) cloneObject(ch.gameObject, map, n.transform)._active = ch.gameObject._active;
      return n;
    }

    static void copyFields(object src, object dst, Dictionary<object, object> map, int depth) {
      for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType) {
        if (core.Contains(t)) continue;
        foreach (var f in t.GetFields(Fields))
          if (serialized(f)) f.SetValue(dst, copyValue(f.GetValue(src), map, depth));
          else if (t.Assembly == stubs && !f.IsInitOnly && !f.IsStatic) f.SetValue(dst, f.GetValue(src));
      }
      if (src is Behaviour b) ((Behaviour)dst)._enabled = b._enabled;
    }

    static object copyValue(object v, Dictionary<object, object> map, int depth) {
      if (v is null || v is string || v.GetType().IsValueType) return v;
      if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
      var t = v.GetType();
      if (v is Array a && a.Rank == 1) {
        var r = (Array)a.Clone();
        for (int i = 0; i < r.Length; i++) r.SetValue(copyValue(a.GetValue(i), map, depth), i);
        return r;
      }
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
        var l = (IList)Activator.CreateInstance(t);
        foreach (var x in (IList)v) l.Add(copyValue(x, map, depth));
        return l;
      }
      if (!plain(t) || depth >= fillDepth) return v;
      try { var n = Activator.CreateInstance(t, true); copyFields(v, n, map, depth + 1); return n; }
      catch (MissingMethodException) { return v; }
    }
  }
}
