// Stand-in additions for Unity members the game code uses (Rigidbody2D torque, one-shot volume, tags).
namespace UnityEngine {
  public partial class Rigidbody2D {
    /// <summary>Changes the angular velocity (degrees/s) over one fixed step; inertia is taken as the mass.</summary>
    public void AddTorque(float torque) => angularVelocity += torque * Mathf.Rad2Deg * Time.fixedDeltaTime / mass;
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
