/*
 * Follows how a car's two wheels, body and optional rider's head touch the world, and uses that on
 * each physics update to decide whether the wheels are airborne, whether the car is flipped over,
 * how many back and front flips it has done, whether it is in a wheelie, and which sprite a wheel
 * last touched. Collision handlers wired in Start set frame counters to zero, and
 * updatePhysicsInner reads those counters and then increments them at its end. So each counter is
 * the number of updates since that part's last collision. Counting, flips and wheelies run only
 * when realPlayer is set.
 */
using System;
using AdvancedInspector;
using Assets.Code.Cars;
using Assets.Code.Models;
using Assets.Code.Utils;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code {
    [AdvancedInspector(true)]
    public abstract class BaseCarWithWheels : BaseCar {
      const string MOTORCYCLE = "Motorcycle";

      [NotNull, SerializeField, FormerlySerializedAs("leftWheel")] Rigidbody2D _leftWheel;
      [NotNull, SerializeField, FormerlySerializedAs("rightWheel")] Rigidbody2D _rightWheel;

      [NotNull, SerializeField] CircleCollider2D _leftWheelCollider;
      [NotNull, SerializeField] CircleCollider2D _rightWheelCollider;

      public Rigidbody2D leftWheel => _leftWheel;
      public Rigidbody2D rightWheel => _rightWheel;

      public CircleCollider2D leftWheelCollider => _leftWheelCollider;
      public CircleCollider2D rightWheelCollider => _rightWheelCollider;

      [Group(MOTORCYCLE), SerializeField]
      bool isMotorcycle;

      [Group(MOTORCYCLE), SerializeField]
      [Inspect("isMotorcycleOn")]
      Rigidbody2D bikerHead;

      [SerializeField] float wheelieStart;

      bool backflipStarted = false;
      bool frontflipStarted = false;

      readonly Subject<Unit> _headHit = new Subject<Unit>();
      [Group(MOTORCYCLE)]
      protected bool isMotorcycleOn => isMotorcycle;

      readonly RxRef<int> _backflips = new RxRef<int>(0), _frontflips = new RxRef<int>(0);
      readonly Subject<Tpl<bool, int>> _flipPerformed = new Subject<Tpl<bool, int>>();
      readonly RxRef<WheelieState> _wheelieState = new RxRef<WheelieState>(WheelieState.NONE);
      WheelieState previousWheelie = WheelieState.NONE;
      bool previousInAir = false;

      public IObservable<Unit> headHit => _headHit;
      public IRxVal<int> backflips => _backflips;
      public IRxVal<int> frontflips => _frontflips;
      public IObservable<Tpl<bool, int>> flipPerformed => _flipPerformed;
      public IRxVal<WheelieState> wheelieState => _wheelieState;
      public bool wheelsInAir { get; private set; } = false;

      int previousQuadrant = -1;

      Option<Sprite> wheelTouchSprite = F.none<Sprite>();
      readonly IRxRef<Option<Sprite>> _wheelTouch = RxRef.a(F.none<Sprite>());
      public IRxVal<Option<Sprite>> wheelTouch => _wheelTouch;

      int framesOnGround = 0;
      int framesSinceWheelLeftCollision = 0;
      int framesSinceWheelRightCollision = 0;
      int framesSinceHeadCollision = 0;

      /// <summary>
      /// Copies the CircleCollider2D found on the wheel's own object into the serialized field; if
      /// the wheel has none, the field keeps its current value.
      /// </summary>
      static void migrateWheel(Rigidbody2D wheel, ref CircleCollider2D wheelCollider) {
        foreach (var col in wheel.GetComponent<CircleCollider2D>().opt()) {
          wheelCollider = col;
        }
      }

      public void migrateWheelsToColliders() {
        EditorUtils.recordEditorChanges(this, "Wheel migration");
        migrateWheel(_leftWheel, ref _leftWheelCollider);
        migrateWheel(_rightWheel, ref _rightWheelCollider);
      }

      protected sealed override void updatePhysicsInner(DriveMode driveMode, float tilt) {
        // Body collisions also reset lastWheelCollision, so the wheels count as airborne only
        // after three or more updates with no wheel or body contact.
        wheelsInAir = lastWheelCollision >= 3;
        // The subclass hook runs before the flip and wheelie logic, so it sees this update's
        // wheelsInAir while the contact counters still hold last update's values.
        updatePhysicsInner(driveMode, tilt, wheelsInAir);
        var zRotation = body.transform.eulerAngles.z;
        // Cars count as flipped between 90 and 270 degrees, motorcycles only between 100 and 240;
        // for example, z = 95 is flipped for a car but not for a motorcycle.
        if (!isMotorcycle) {
          flippedOver = zRotation >= 90 && zRotation <= 270;
        }
        else {
          flippedOver = zRotation >= 100 && zRotation <= 240;
        }
        if (realPlayer) {
          // Publishes the sprite gathered since the last update, then clears it, so an update
          // without a new wheel contact publishes none next time.
          _wheelTouch.value = wheelTouchSprite;
          wheelTouchSprite = F.none<Sprite>();

          bool headOffTheGround = framesSinceHeadCollision >= 2;
          bool inAir = wheelsInAir && headOffTheGround;

          // Values of 315 degrees or more match no branch and stay in quadrant 0, so quadrant 0
          // covers 315–45, 1 covers 45–135, 2 covers 135–225 and 3 covers 225–315.
          int currentQuadrant = 0;
          if (zRotation < 45) {
            currentQuadrant = 0;
          }
          else if (zRotation < 135) {
            currentQuadrant = 1;
          }
          else if (zRotation < 225) {
            currentQuadrant = 2;
          }
          else if (zRotation < 315) {
            currentQuadrant = 3;
          }

          bool inAirForFlips = inAir && (currentQuadrant != 2 || wheelsInAir);

          if (inAirForFlips) {
            framesOnGround = 0;
          }
          else {
            // A head contact in the last two updates adds 3 more, so grounded updates then count 4
            // each and pass the limit of 20 after six updates instead of twenty-one.
            ++framesOnGround;
            if (framesSinceHeadCollision <= 2) {
              framesOnGround += 3;
            }
          }

          // A backflip is counted when quadrant 1 was visited in the air and the car then comes
          // from quadrant 3 into quadrant 0, that is 0→1→2→3→0; a frontflip runs the other way,
          // 0→3→2→1→0. Each counted flip also pushes (true, 1) for back or (false, 1) for front on
          // flipPerformed.
          if (inAirForFlips) {
            if (currentQuadrant == 1) {
              backflipStarted = true;
            }

            if (currentQuadrant == 3) {
              frontflipStarted = true;
            }

            if (currentQuadrant == 0) {
              if (previousQuadrant == 3 && backflipStarted) {
                _backflips.value++;
                _flipPerformed.push(F.t(true, 1));
              }

              if (previousQuadrant == 1 && frontflipStarted) {
                _frontflips.value++;
                _flipPerformed.push(F.t(false, 1));
              }

              backflipStarted = false;
              frontflipStarted = false;
            }
          }
          else {
            // After enough grounded updates the started flags are cleared, so a partial rotation
            // from one jump cannot finish a flip on the next.
            if (framesOnGround > 20) {
              previousQuadrant = -1;
              backflipStarted = false;
              frontflipStarted = false;
            }
          }

          // A wheel counts as touching for up to three updates after its last collision message.
          bool leftWheelTouching = framesSinceWheelLeftCollision <= 3;
          bool rightWheelTouching = framesSinceWheelRightCollision <= 3;
          WheelieState inWheelie = WheelieState.NONE;

          // A wheelie needs exactly one wheel touching and no head contact in the last update:
          // left wheel alone gives BACK and right wheel alone gives FRONT. Its start time is
          // stored only when the previous update had no wheelie.
          if (leftWheelTouching ^ rightWheelTouching && framesSinceHeadCollision > 1) {
            if (leftWheelTouching)
              inWheelie = WheelieState.BACK;
            else if (rightWheelTouching)
              inWheelie = WheelieState.FRONT;
            if (previousWheelie == WheelieState.NONE)
              wheelieStart = Time.time;
          }

          previousInAir = inAir;
          previousQuadrant = currentQuadrant;
          previousWheelie = inWheelie;

          // The wheelie is published only after it lasts more than 1.5 seconds; with wheelieStart
          // at 10.0 it stays NONE at 11.2 and becomes the wheelie state at 11.6.
          if (inWheelie != WheelieState.NONE && Time.time - wheelieStart > 1.5f) {
            _wheelieState.value = inWheelie;
          }
          else {
            _wheelieState.value = WheelieState.NONE;
          }

          // The counters are incremented after they are read, so a collision between two updates
          // is seen as 0 and then grows to 1.
          ++framesSinceWheelLeftCollision;
          ++framesSinceWheelRightCollision;
          ++framesSinceHeadCollision;
          ++lastWheelCollision;
        }
      }

      /// <summary>
      /// Besides the base reset, both wheels are moved back to their parent's local origin.
      /// </summary>
      public override void resetState() {
        base.resetState();
        resetWheelPosition(leftWheel);
        resetWheelPosition(rightWheel);
      }

      static void resetWheelPosition(Rigidbody2D wheel) {
        wheel.transform.localPosition = Vector3.zero;
      }

      /// <summary>
      /// Empty by default; subclasses override it to drive the car with the airborne flag already
      /// worked out.
      /// </summary>
      public virtual void updatePhysicsInner(DriveMode driveMode, float tilt, bool wheelsInAir) { }

      /// <summary>
      /// Objects without a SpriteRenderer or without a sprite leave the sprite already stored for
      /// this update unchanged.
      /// </summary>
      void onWheelTouch(Collision2D col) {
        if (!col.gameObject) return;
        var spriteRenderer = col.gameObject.GetComponent<SpriteRenderer>();
        if (!spriteRenderer) return;
        if (!spriteRenderer.sprite) return;
        wheelTouchSprite = spriteRenderer.sprite.some();
      }

      public void lockWheelPositions(bool locked) {
        _wheelPositionsLocked = locked;
      }

      // Joins the handlers below to the wheel, head and body colliders' collision messages.
      void Start() {
        // Each wheel collider sends its contacts to both the shared handler, which resets
        // lastWheelCollision, and its own side's handler. The body uses only the shared handler,
        // and the head is wired only when one is assigned.
        _leftWheelCollider.gameObject.EnsureComponent<CollisionForwarder>().onEnter += c => { onCollisionEnter(c); onWheelLeftCollision(c); };
        _rightWheelCollider.gameObject.EnsureComponent<CollisionForwarder>().onEnter += c => { onCollisionEnter(c); onWheelRightCollision(c); };
        body.gameObject.EnsureComponent<CollisionForwarder>().onEnter += onCollisionEnter;
        if (bikerHead) bikerHead.gameObject.EnsureComponent<CollisionForwarder>().onEnter += onHeadCollision;
      }

      void onCollisionEnter(Collision2D collision) => lastWheelCollision = 0;

      void onHeadCollision(Collision2D c) {
        if (!c.gameObject) return;
        var layer = c.gameObject.layer;
        // Contacts with objects on the Body, Wheel or Biker_Cage layers are ignored, so only other
        // objects count as head hits and fire headHit.
        if (layer == (int) SRLayers.Body
            || layer == (int) SRLayers.Wheel
            || layer == (int) SRLayers.Biker_Cage
        ) return;
        framesSinceHeadCollision = 0;
        _headHit.push(F.unit);
      }

      void onWheelLeftCollision(Collision2D c) {
        onWheelTouch(c);
        framesSinceWheelLeftCollision = 0;
      }

      void onWheelRightCollision(Collision2D c) {
        onWheelTouch(c);
        framesSinceWheelRightCollision = 0;
      }
    }
}
