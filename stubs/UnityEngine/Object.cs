// Stand-in for Unity's UnityEngine core object model (not the real engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public partial class Object {
    string _name;
    internal bool destroyed;

    public string name {
      get => this is Component c && !(c.gameObject is null) ? c.gameObject.name : _name;
      set { if (this is Component c && !(c.gameObject is null)) c.gameObject.name = value; else _name = value; }
    }

    public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
    public static bool operator ==(Object a, Object b) { bool an = !a, bn = !b; return an || bn ? an && bn : ReferenceEquals(a, b); }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override string ToString() => $"{name} ({GetType().FullName})";

    public static void Destroy(Object obj) {
      if (!obj) return;
      // Destruction happens at once here, children and components included; Unity delays Destroy
      // until after the current Update loop, so the object keeps working until then.
      if (obj is GameObject go) go.destroy();
      else if (obj is Transform) Debug.LogError("Can't destroy Transform component of " + obj.name);
      else if (obj is Component c) c.destroyComponent(c.gameObject.activeInHierarchy);
      else obj.destroyed = true;
    }

    public static T Instantiate<T>(T original) where T : Object => (T)EngineHost.clone(original, null, null);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)EngineHost.clone(original, parent, null);
    /// <summary>
    /// Rotation is ignored in this and the next overload, unlike Unity, which applies it to the
    /// clone.
    /// </summary>
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
      (T)EngineHost.clone(original, null, position);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
      (T)EngineHost.clone(original, parent, position);

    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object =>
      EngineHost.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.comps).OfType<T>().ToArray();

    public static void DontDestroyOnLoad(Object target) {
      var go = target as GameObject ?? (target as Component)?.gameObject;
      if (go) { var t = go.transform; while (!(t.parent is null)) t = t.parent; t.gameObject.scene = EngineHost.DontDestroyScene; }
    }
  }

  public partial class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject?.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public bool CompareTag(string tag) => gameObject.tag == tag;

    internal virtual void destroyComponent(bool wasActive) { gameObject.comps.Remove(this); destroyed = true; }
  }

  public partial class Behaviour : Component {
    internal bool _enabled = true;
    public bool enabled {
      get => _enabled;
      set {
        if (_enabled == value) return;
        _enabled = value;
        if (this is MonoBehaviour m && m.awoken && !destroyed && gameObject.activeInHierarchy)
          EngineHost.send(m, value ? "OnEnable" : "OnDisable");
      }
    }
    public bool isActiveAndEnabled => _enabled && !destroyed && !(gameObject is null) && gameObject.activeInHierarchy;
  }

  // Messages (Awake, OnEnable, Start, Update, ...) are found by name through reflection, as Unity does.
  public partial class MonoBehaviour : Behaviour {
    internal bool awoken, started;

    public Coroutine StartCoroutine(IEnumerator routine) {
      if (routine == null) throw new NullReferenceException("routine is null");
      if (!gameObject || !gameObject.activeInHierarchy) {
        Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
        return null;
      }
      var c = new Coroutine(this, routine);
      EngineHost.coroutines.Add(c);
      c.run();
      return c;
    }
    public void StopAllCoroutines() { foreach (var c in EngineHost.coroutines) if (c.owner == (object)this) c.done = true; }

    internal override void destroyComponent(bool wasActive) {
      if (awoken) {
        if (wasActive && _enabled) EngineHost.send(this, "OnDisable");
        EngineHost.send(this, "OnDestroy");
      }
      StopAllCoroutines();
      EngineHost.behaviours.Remove(this);
      base.destroyComponent(wasActive);
    }
  }

  public partial class ScriptableObject : Object {
    /// <summary>
    /// No Awake or OnEnable message is sent to the new instance, unlike Unity, which calls both.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
  }

  public sealed partial class GameObject : Object {
    internal readonly List<Component> comps = new List<Component>();
    internal string scene;
    internal bool _active = true;

    public GameObject() : this(null) { }
    public GameObject(string name) {
      this.name = name ?? "New Game Object";
      transform = new RectTransform { gameObject = this };
      comps.Add(transform);
      scene = EngineHost.sceneForNew;
      EngineHost.objects.Add(this);
      EngineHost.roots.Add(transform);
    }

    // Every object gets a RectTransform, so UI casts of transform always hold.
    public Transform transform { get; }
    public int layer { get; set; }
    public string tag { get; set; } = "Untagged";
    public bool activeSelf => _active;
    public bool activeInHierarchy => _active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value) {
      if (_active == value) return;
      bool was = activeInHierarchy;
      _active = value;
      EngineHost.activeChanged(this, was);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type) {
      if (typeof(Transform).IsAssignableFrom(type)) return transform;
      var c = (Component)Activator.CreateInstance(type, true);
      attach(c);
      return c;
    }
    internal void attach(Component c) {
      c.gameObject = this;
      comps.Add(c);
      if (c is MonoBehaviour m) { EngineHost.behaviours.Add(m); if (activeInHierarchy) EngineHost.awake(m); }
    }

    public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
    public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var r = new List<T>(); collect(this, includeInactive, r); return r.ToArray(); }
    static void collect<T>(GameObject g, bool inactive, List<T> r) {
      if (!inactive && !g.activeInHierarchy) return;
      r.AddRange(g.comps.OfType<T>());
      foreach (var ch in g.transform.children) collect(ch.gameObject, inactive, r);
    }

    internal void destroy() {
      if (destroyed) return;
      bool act = activeInHierarchy;
      foreach (var ch in transform.children.ToArray()) ch.gameObject.destroy();
      foreach (var c in comps.ToArray()) if (!(c is Transform)) c.destroyComponent(act);
      destroyed = transform.destroyed = true;
      transform.siblings.Remove(transform);
      EngineHost.objects.Remove(this);
    }
  }

  public partial class Transform : Component {
    internal Transform _parent;
    internal readonly List<Transform> children = new List<Transform>();

    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;
    public Vector3 eulerAngles { get; set; }
    // World position ignores parent rotation and scale.
    public Vector3 position {
      get => _parent is null ? localPosition : _parent.position + localPosition;
      set => localPosition = _parent is null ? value : value - _parent.position;
    }
    public Transform parent { get => _parent; set => SetParent(value); }
    public int childCount => children.Count;
    internal List<Transform> siblings => _parent is null ? EngineHost.roots : _parent.children;

    public void SetParent(Transform parent, bool worldPositionStays = true) {
      if (ReferenceEquals(parent, _parent)) return;
      bool was = gameObject.activeInHierarchy;
      var wp = position;
      siblings.Remove(this);
      _parent = parent;
      siblings.Add(this);
      if (!(parent is null)) gameObject.scene = parent.gameObject.scene;
      if (worldPositionStays) position = wp;
      EngineHost.activeChanged(gameObject, was);
    }

    public int GetSiblingIndex() => siblings.IndexOf(this);
    public void SetSiblingIndex(int index) { var s = siblings; s.Remove(this); s.Insert(Math.Clamp(index, 0, s.Count), this); }
    public void SetAsFirstSibling() => SetSiblingIndex(0);

    public Transform Find(string n) {
      var t = this;
      foreach (var part in n.Split('/')) { t = t.children.FirstOrDefault(c => c.name == part); if (t is null) return null; }
      return t;
    }

    /// <summary>
    /// Only the z Euler angle is applied, a rotation in the x-y plane; Unity rotates by the
    /// transform's full rotation.
    /// </summary>
    public Vector3 TransformDirection(Vector3 direction) {
      float r = eulerAngles.z * Mathf.Deg2Rad, c = (float)Math.Cos(r), s = (float)Math.Sin(r);
      return new Vector3(direction.x * c - direction.y * s, direction.x * s + direction.y * c, direction.z);
    }

    internal virtual void copyFrom(Transform o) { localPosition = o.localPosition; localScale = o.localScale; eulerAngles = o.eulerAngles; }
  }

  public partial class RectTransform : Transform {
    Vector2 _sizeDelta = new Vector2(100, 100);
    // Anchors and pivot are centred: anchoredPosition is the local position.
    public Vector2 anchoredPosition {
      get => new Vector2(localPosition.x, localPosition.y);
      set => localPosition = new Vector3(value.x, value.y, localPosition.z);
    }
    public Vector2 sizeDelta {
      get => _sizeDelta;
      set { if (_sizeDelta == value) return; _sizeDelta = value; EngineHost.broadcast(gameObject, "OnRectTransformDimensionsChange"); }
    }
    public Rect rect => new Rect { width = _sizeDelta.x, height = _sizeDelta.y };
    internal override void copyFrom(Transform o) { base.copyFrom(o); if (o is RectTransform r) _sizeDelta = r._sizeDelta; }
  }
}
