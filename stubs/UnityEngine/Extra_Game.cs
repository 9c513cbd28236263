// Stand-in additions for Unity members the game code uses (Rigidbody2D torque and motion, one-shot volume, tags).
using System.Linq;

namespace UnityEngine {
  public partial class Rigidbody2D {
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

  public partial class AudioSource {
    public void PlayOneShot(AudioClip clip, float volumeScale) => PlayOneShot(clip);
  }

  public sealed partial class GameObject {
    public string tag { get; set; } = "Untagged";
  }

  public partial class Component {
    public bool CompareTag(string tag) => gameObject.tag == tag;
  }
}
