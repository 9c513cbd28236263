using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Firefighters {
  /// <summary>
  /// The car's water cannon. Colliders tagged targetTag inside its trigger range are its targets;
  /// water flows only while enabled, and only for a cannon initialised with input.
  /// </summary>
  public partial class FirefighterCannon : MonoBehaviour {
    [SerializeField] string targetTag = "Fire";
    [SerializeField] ParticleSystem water;

    readonly HashSet<Collider2D> targets = new HashSet<Collider2D>();
    bool withInput;

    /// <summary>True while a target is in range.</summary>
    public bool activeTarget {
      get { targets.RemoveWhere(t => !t); return targets.Count > 0; }
    }

    public void init(Rigidbody2D body, bool withInput) {
      this.withInput = withInput;
      enableCannon(false);
    }

    public void enableCannon(bool on) {
      if (!water) return;
      var emission = water.emission;
      emission.enabled = on && withInput;
    }

    public void OnTriggerEnter2D(Collider2D other) { if (other.CompareTag(targetTag)) targets.Add(other); }
    public void OnTriggerExit2D(Collider2D other) => targets.Remove(other);
  }
}
