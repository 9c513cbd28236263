// Stand-in for Unity's built-in components and assets (camera, canvas, audio, 2D physics, rendering, particles).
using System;
using System.Linq;

namespace UnityEngine {
  public partial class Camera : Behaviour {
    // Orthographic, size 5: the screen centre maps to the camera position.
    public Vector3 ScreenToWorldPoint(Vector3 position) {
      // position.z comes back unchanged, whereas Unity treats it as a distance in front of the
      // camera and places the world point that far out.
      float k = 10f / Screen.height;
      var p = transform.position;
      return new Vector3(p.x + (position.x - Screen.width / 2f) * k, p.y + (position.y - Screen.height / 2f) * k, position.z);
    }
  }

  public partial class Canvas : Behaviour { }
  public partial class AudioListener : Behaviour { }

  public partial class AudioClip : Object { }
  public partial class AudioSource : Behaviour {
    /// <summary>
    /// Plays nothing: unlike Unity's AudioSource, no sound is heard.
    /// </summary>
    public void PlayOneShot(AudioClip clip) { }
    public void PlayOneShot(AudioClip clip, float volumeScale) => PlayOneShot(clip);
  }

  // No physics simulation: values are stored; forces change the velocity over one fixed step.
  public partial class Rigidbody2D : Component {
    public float mass { get; set; } = 1;
    public Vector2 velocity { get; set; }
    public float angularVelocity { get; set; }
    public float rotation {
      get => transform.eulerAngles.z;
      set { var e = transform.eulerAngles; e.z = value; transform.eulerAngles = e; }
    }
    public void MoveRotation(float angle) => rotation = angle;
    public void AddForce(Vector2 force) => velocity += force * (Time.fixedDeltaTime / mass);
    /// <summary>
    /// The position is ignored, so no torque results, as it would in Unity for a force applied off
    /// the centre of mass.
    /// </summary>
    public void AddForceAtPosition(Vector2 force, Vector2 position) => AddForce(force);
    // Degrees/s over one fixed step; inertia is taken as the mass.
    public void AddTorque(float torque) => angularVelocity += torque * Mathf.Rad2Deg * Time.fixedDeltaTime / mass;

    // After the scripts' FixedUpdate: each active body moves and turns (rotation kept in [0, 360)).
    internal static void simulate() {
      foreach (var b in EngineHost.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.comps).OfType<Rigidbody2D>().ToArray()) {
        b.transform.position += (Vector3) (b.velocity * Time.fixedDeltaTime);
        b.rotation = ((b.rotation + b.angularVelocity * Time.fixedDeltaTime) % 360 + 360) % 360;
      }
    }
  }

  public partial class Collider2D : Behaviour {
    public bool isTrigger { get; set; }
    internal virtual Vector3 unscaledSize => Vector3.one;
    public Bounds bounds {
      get { var s = transform.localScale; var z = unscaledSize; return new Bounds(transform.position, new Vector3(z.x * s.x, z.y * s.y, 0)); }
    }
  }
  public partial class CircleCollider2D : Collider2D {
    public float radius { get; set; } = 0.5f;
    /// <summary>
    /// Each axis is scaled by its own factor, so a non-uniform scale gives an oval box, whereas
    /// Unity scales a circle collider by the larger of x and y.
    /// </summary>
    internal override Vector3 unscaledSize => new Vector3(2 * radius, 2 * radius, 0);
  }
  public partial class BoxCollider2D : Collider2D {
    public Vector2 size { get; set; } = Vector2.one;
    internal override Vector3 unscaledSize => size;
  }

  // Made by the host or tests and handed to EngineHost.collisionEnter2D.
  public partial class Collision2D {
    public GameObject gameObject { get; set; }
  }

  public partial class SpriteRenderer : Component {
    public Sprite sprite { get; set; }
  }

  public partial class Sprite : Object { }
  public partial class Texture : Object { }
  public partial class Texture2D : Texture {
    public Texture2D(int width, int height) { }
  }
  public partial class Shader : Object { }
  public partial class Material : Object {
    public Material(Shader shader) { this.shader = shader; }
    public Shader shader { get; set; }
  }

  public partial class ParticleSystem : Component {
    bool emissionEnabled = true;
    public EmissionModule emission => new EmissionModule(this);
    public partial struct EmissionModule {
      readonly ParticleSystem ps;
      internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
      public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
    }
  }

  [AttributeUsage(AttributeTargets.Field)] public sealed partial class SerializeField : Attribute { }
  [AttributeUsage(AttributeTargets.Field)] public sealed partial class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
  [AttributeUsage(AttributeTargets.Class)]
  public sealed partial class CreateAssetMenuAttribute : Attribute {
    public string menuName { get; set; }
  }
}
