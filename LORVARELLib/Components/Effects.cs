/*
 * Provides three press effects for UI elements: a downward shift, a tilt, and a shrink with a
 * sound. The shift and the shrink keep a down flag, so each change is undone exactly once. Both
 * also undo the change when disabled, so an element disabled mid-press is not left displaced.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.beltelor.LORVARELLib.Components {
  /// <summary>Pressed look for a button: moves it down by offset while the pointer is down.</summary>
  public partial class UIDownUp : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    [SerializeField] float offset = 5;
    bool down;

    public void OnPointerDown(PointerEventData eventData) {
      // The flag stops a repeated press from moving the element twice, and a disabled component
      // ignores presses.
      if (down || !enabled) return;
      down = true;
      transform.localPosition += new Vector3(0, -offset, 0);
    }
    public void OnPointerUp(PointerEventData eventData) {
      if (!down) return;
      down = false;
      transform.localPosition += new Vector3(0, offset, 0);
    }
    public void OnDisable() => OnPointerUp(null);
  }

  /// <summary>Turns towards angle while rotate is set (pointer down), back to 0 otherwise.</summary>
  public partial class UIRotation : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    [SerializeField] float angle = -20, speed = 10;
    float current;
    public bool rotate;

    public void OnPointerDown(PointerEventData eventData) => rotate = true;
    public void OnPointerUp(PointerEventData eventData) => rotate = false;

    public void Update() {
      // The factor is capped at 1 so a long frame lands on the target instead of overshooting. For
      // example, speed 10 and a 0.05s frame give 0.5, which moves from 0 to -10 on the way to -20.
      var next = Mathf.Lerp(current, rotate ? angle : 0, Mathf.Min(1, Time.unscaledDeltaTime * speed));
      var e = transform.eulerAngles;
      // Only the change since the last frame is added, so a rotation set elsewhere is kept.
      e.z += next - current;
      transform.eulerAngles = e;
      current = next;
    }
  }

  /// <summary>Shrinks to downScale and plays a sound while pressed.</summary>
  public partial class UIDownScaleWithSound : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    [SerializeField] float downScale = 0.9f;
    [SerializeField] AudioClip sound;
    Vector3 upScale;
    bool down;

    public void OnPointerDown(PointerEventData eventData) => pointerDown();
    public void OnPointerUp(PointerEventData eventData) => pointerUp();

    public void pointerDown() {
      if (down) return;
      down = true;
      // The scale is saved at press time, so release restores whatever scale the element had
      // before the press.
      upScale = transform.localScale;
      transform.localScale = upScale * downScale;
      if (sound) {
        var source = GetComponent<AudioSource>();
        (source ? source : gameObject.AddComponent<AudioSource>()).PlayOneShot(sound);
      }
    }

    public void pointerUp() {
      if (!down) return;
      down = false;
      transform.localScale = upScale;
    }

    public void OnDisable() => pointerUp();
  }
}
