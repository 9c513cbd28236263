using UnityEngine;

namespace Assets.Code.Utils {
  /// <summary>
  /// True in development/testing builds: R restarts, fake rewarded ads are allowed, the config FPS
  /// is ignored and only the development analytics stack is used.
  /// </summary>
  public static class TestingShortcuts {
    public static bool enabled => FKRsGeneratedBuildInfo.testingShortcuts;
  }

  /// <summary>True while a collider stays in this 2D trigger.</summary>
  public class Trigger2DStay : MonoBehaviour {
    int inside;
    public bool triggerActive => inside > 0;
    public void OnTriggerEnter2D(Collider2D other) => inside++;
    public void OnTriggerExit2D(Collider2D other) { if (inside > 0) inside--; }
    public void OnDisable() => inside = 0;
  }
}
