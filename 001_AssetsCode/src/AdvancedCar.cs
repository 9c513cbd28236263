using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code {
  /// <summary>The advanced motorbike: rear-wheel drive, tilt in the air and on the ground.</summary>
  public partial class AdvancedCar : BaseCarWithWheels {
    [SerializeField] float motorTorque = 50f, brakeTorque = 30f, motorForce = 30f, brakeForce = 15f;

    readonly IRxRef<bool> _perfectRun = RxRef.a(true);
    readonly IRxRef<float> _tilt = RxRef.a(0f);
    /// <summary>True until the first head hit of the run.</summary>
    public IRxVal<bool> perfectRun => _perfectRun;
    /// <summary>The tilt input the car currently gets.</summary>
    public IRxVal<float> tilt => _tilt;

    public void Awake() => headHit.subscribe(_ => _perfectRun.value = false);

    public override void resetState() {
      base.resetState();
      _perfectRun.value = true;
      _tilt.value = 0;
    }

    public override void updatePhysicsInner(DriveMode driveMode, float tilt, bool wheelsInAir) {
      _tilt.value = tilt;
      // Negative torque spins a wheel clockwise, which rolls it to the right (forward).
      if (driveMode == DriveMode.AccelerateForward && forwardSpeed < calculatedMaxSpeed) {
        leftWheel.AddTorque(-motorTorque);
        push(motorForce);
      } else if (driveMode == DriveMode.AccelerateBackward) {
        leftWheel.AddTorque(brakeTorque);
        rightWheel.AddTorque(brakeTorque);
        push(-brakeForce);
      }
      handleTilt(tilt, tiltStrength, maxTiltSpeed, body, true, false);
    }
  }
}
