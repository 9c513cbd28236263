/*
 * Drives a car on each physics update. It limits speed, pushes the body from a motor trigger's
 * position only while that trigger is active, adds a horizontal push unless the body is spinning
 * fast, and turns the motor particles on or off to match. If the car stays flipped over and still
 * for too long, it is rotated back upright. The timestamps lastOK and lastMoveTime decide when
 * that happens, and init sets lastOK first.
 */
using System;
using System.Linq;
using AdvancedInspector;
using Assets.Code.Cars;
using Assets.Code.Models;
using Assets.Code.Utils;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;
using DG.Tweening;

namespace Assets.Code {
  [AdvancedInspector(true)]
  class BoatCar : BaseCar {
    [SerializeField] Trigger2DStay motorTrigger = null;
    [SerializeField] float forceRight = 100f;
    [SerializeField] float motorForce = 100f;

    [SerializeField] bool smoothMaxSpeed = false;
    [SerializeField] float smoothMaxSpeedWindow = 5f;

    [SerializeField] float rotationThreshold = 80f;
    [SerializeField] float cantMoveDelaySeconds = 4f;
    [SerializeField] float movingVelocityThreshold = 5f;

    [SerializeField] ParticleSystem motorParticles = null;
    [SerializeField] Transform particlesParent = null;

    float lastMoveTime = 0;
    float lastOK = 0;

    protected override void updatePhysicsInner(DriveMode driveMode, float tilt) {
      var carVelocity = body.velocity.magnitude;

      // Moving right faster than calculatedMaxSpeed cancels the drive input for this update, so
      // both forces below are skipped.
      if (body.velocity.x > 0f && carVelocity > calculatedMaxSpeed)
        driveMode = DriveMode.Nothing;

      float realMotorForce = 1f;
      var accelerating = driveMode != DriveMode.Nothing;
      if (accelerating && smoothMaxSpeed) {
        // With max speed 20 and window 5, smoothing starts at 15; at speed 17.5 the factor is
        // Lerp(1, 0, 0.5) = 0.5.
        var window = calculatedMaxSpeed - smoothMaxSpeedWindow;
        if (carVelocity > window) {
          realMotorForce = Mathf.Lerp(1f, 0f, (carVelocity - window) / smoothMaxSpeedWindow);
        }
      }
      realMotorForce *= driveMode == DriveMode.AccelerateBackward ? -1 : 1;

      var zRotation = body.transform.eulerAngles.z;
      flippedOver = !(zRotation < 90f) && !(zRotation > 270f);

      var emission = motorParticles.emission;
      if (accelerating && motorTrigger.triggerActive && !flippedOver) {
        var force = motorTrigger.transform.TransformDirection(Vector3.right);
        force.Normalize();
        body.AddForceAtPosition(force * motorForce * realMotorForce, motorTrigger.transform.position);
        emission.enabled = true;
      } else {
        emission.enabled = false;
      }

      // Keeps the particle parent's world z rotation at zero, so emission stays level however the
      // hull is turned.
      var particlesEulerAngles = particlesParent.eulerAngles;
      particlesEulerAngles.z = 0f;
      particlesParent.eulerAngles = particlesEulerAngles;

      var spinningFast = Mathf.Abs(body.angularVelocity) > rotationThreshold;
      if (accelerating && !flippedOver && !spinningFast) {
        body.AddForce(new Vector2(forceRight * realMotorForce, 0f));
      }

      if (body.velocity.magnitude >= movingVelocityThreshold) {
        lastMoveTime = Time.time;
      }

      if (!flippedOver) {
        lastOK = Time.time;
      } else {
        // Righting starts only after cantMoveDelaySeconds have passed since the car was last
        // upright or last moving, whichever is later. Resetting lastOK stops a new tween from
        // starting on every following update.
        if (Time.time - Mathf.Max(lastOK, lastMoveTime) > cantMoveDelaySeconds) {
          lastOK = Time.time;

          // Tweens from the current rotation taken modulo 360 to zero over one second, setting
          // each step through MoveRotation.
          DOTween.To(() => body.rotation % 360f, f => body.MoveRotation(f), 0f, 1f);
        }
      }

      handleTilt(tilt, tiltStrength, maxTiltSpeed, body, true, true);
    }

    public override void init(
      bool realPlayer, Option<WorldBinding.PlayerHp> startingHealth,
      Option<Tpl<CarBinding, CarSprites, UnityEngine.Audio.AudioMixerGroup>> carSpritesOpt,
      LevelNumber levelNumber
    ) {
      // Set before base.init, so a boat that starts flipped waits the full delay before being
      // righted.
      lastOK = Time.time;
      base.init(realPlayer, startingHealth, carSpritesOpt, levelNumber);
    }
  }
}
