using UnityEngine;

namespace Assets.Code {
  /// <summary>A plain car with wheels: gas pushes it forward up to max speed, brake backward; tilt turns it.</summary>
  public class Car : BaseCarWithWheels {
    [SerializeField] float motorForce = 30f, brakeForce = 15f;

    public override void updatePhysicsInner(DriveMode driveMode, float tilt, bool wheelsInAir) {
      if (driveMode == DriveMode.AccelerateForward && forwardSpeed < calculatedMaxSpeed) push(motorForce);
      else if (driveMode == DriveMode.AccelerateBackward) push(-brakeForce);
      handleTilt(tilt, tiltStrength, maxTiltSpeed, body, true, false);
    }
  }

  /// <summary>Hands its GameObject's collision messages to whoever joined it.</summary>
  public class CollisionForwarder : MonoBehaviour {
    public event Action<Collision2D> onEnter;
    void OnCollisionEnter2D(Collision2D c) => onEnter?.Invoke(c);
  }
}
