using System.Collections.Generic;
using AdvancedInspector;
using Assets.Code.Cars;
using Assets.Code.Models;
using Assets.Code.Screens;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code {
  [AdvancedInspector(true)]
  public abstract partial class BaseCar : MonoBehaviour {
    public enum DriveMode { Nothing, AccelerateForward, AccelerateBackward }
    /// <summary>BACK: only the left (rear) wheel touches; FRONT: only the right one.</summary>
    public enum WheelieState { NONE, BACK, FRONT }

    [SerializeField] Rigidbody2D _body;
    [SerializeField] float maxSpeed = 20f;
    [SerializeField] protected float tiltStrength = 10f, maxTiltSpeed = 200f;

    public Rigidbody2D body => _body;
    public bool flippedOver { get; protected set; }
    /// <summary>Only the player's car tracks flips, wheelies and wheel touches.</summary>
    protected bool realPlayer;
    /// <summary>Physics steps since the last wheel contact; 3 or more means airborne.</summary>
    protected int lastWheelCollision;
    /// <summary>While true, the wheels are kept at their local positions.</summary>
    protected bool _wheelPositionsLocked;
    protected float calculatedMaxSpeed => maxSpeed;
    public LevelNumber levelNumber { get; private set; }
    /// <summary>The car's hit points when the level gives starting health.</summary>
    public Option<IRxRef<uint>> health { get; private set; }

    Vector3 startPos, bodyStartPos, startRot, bodyStartRot;
    Dictionary<Transform, Vector3> lockedWheels;

    /// <summary>Gas alone drives forward, brake alone backward; both or none do nothing.</summary>
    public static DriveMode driveMode(bool accelerate, bool brake) =>
      accelerate == brake ? DriveMode.Nothing
      : accelerate ? DriveMode.AccelerateForward : DriveMode.AccelerateBackward;

    public virtual void init(
      bool realPlayer, Option<WorldBinding.PlayerHp> startingHealth,
      Option<Tpl<CarBinding, CarSprites, UnityEngine.Audio.AudioMixerGroup>> carSpritesOpt,
      LevelNumber levelNumber
    ) {
      this.realPlayer = realPlayer;
      this.levelNumber = levelNumber;
      health = startingHealth.map(hp => RxRef.a(hp.value));
      startPos = transform.position; startRot = transform.eulerAngles;
      bodyStartPos = body.transform.position; bodyStartRot = body.transform.eulerAngles;
    }

    /// <summary>Puts the car back where init found it, at rest.</summary>
    public virtual void resetState() {
      transform.position = startPos; transform.eulerAngles = startRot;
      body.transform.position = bodyStartPos; body.transform.eulerAngles = bodyStartRot;
      body.velocity = Vector2.zero;
      body.angularVelocity = 0;
      flippedOver = false;
      lastWheelCollision = 0;
    }

    /// <summary>One physics step with the play UI's current input.</summary>
    public void updatePhysics(PlayScreen.CarInput input) {
      if (_wheelPositionsLocked) {
        if (lockedWheels == null) {
          lockedWheels = new Dictionary<Transform, Vector3>();
          foreach (var rb in GetComponentsInChildren<Rigidbody2D>())
            if (rb != body) lockedWheels[rb.transform] = rb.transform.localPosition;
        }
        foreach (var kv in lockedWheels) kv.Key.localPosition = kv.Value;
      }
      else lockedWheels = null;
      updatePhysicsInner(input.driveMode, input.tilt);
    }

    protected abstract void updatePhysicsInner(DriveMode driveMode, float tilt);

    /// <summary>Pushes the body along its heading (with no physics engine, the wheels don't roll it).</summary>
    protected void push(float force) => body.AddForce(body.transform.TransformDirection(Vector3.right) * force);
    /// <summary>The body's speed along its heading (negative while it rolls backward).</summary>
    protected float forwardSpeed => Vector2.Dot(body.velocity, body.transform.TransformDirection(Vector3.right));

    /// <summary>Tilt input (-1..1) as torque; limitSpeed stops at maxTiltSpeed (degrees/s), scaleByMass scales by mass.</summary>
    protected void handleTilt(
      float tilt, float tiltStrength, float maxTiltSpeed, Rigidbody2D body, bool limitSpeed, bool scaleByMass
    ) {
      if (tilt == 0) return;
      if (limitSpeed && body.angularVelocity * Math.Sign(tilt) >= maxTiltSpeed) return;
      body.AddTorque(tilt * tiltStrength * (scaleByMass ? body.mass : 1));
    }
  }
}
