using UnityEngine;

namespace com.beltelor.LORVARELLib.Components.animations {
  /// <summary>While enabled, pulses the scale around the scale it had when enabled.</summary>
  public partial class SinusoidScale : MonoBehaviour {
    [SerializeField] float amplitude = 0.05f, frequency = 1;
    Vector3 baseScale;
    float startTime;

    public void OnEnable() { baseScale = transform.localScale; startTime = Time.time; }
    public void OnDisable() => transform.localScale = baseScale;
    public void Update() =>
      transform.localScale = baseScale * (1 + amplitude * (float) Math.Sin((Time.time - startTime) * frequency * 2 * Math.PI));
  }
}
