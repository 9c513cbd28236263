/*
 * Sets up the firefighter play screen's two action buttons on top of the standard play UI setup.
 * If the car has a FirefighterCannon in its hierarchy, the water button is shown, and holding it
 * turns the cannon on while releasing it turns the cannon off. Otherwise the water button is
 * hidden, and a cannon is attached to the car body with a false second init argument so that the
 * monkey button can still read its activeTarget. The monkey button spawns a random monkey prefab
 * near the car, and a per-frame check fires monkeyOn or monkeyOff whenever activeTarget changes.
 */
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELGame.Components.Controller;
using UnityEngine;
using UnityEngine.Events;
using Assets.Code.Firefighters;

namespace Assets.Code.Screens.PlayUI {
    public class FirefighterPlayUI : StandardPlayUI {
        [SerializeField] Vector3 mokeySpawnOffset;
        [SerializeField] [NotNull] GameObject[] monkeys;
        [SerializeField] [NotNull] UIClickForwarder monkey;
        [SerializeField] [NotNull] UIClickForwarder water;
        [SerializeField] [NotNull] UnityEvent monkeyOn;
        [SerializeField] [NotNull] UnityEvent monkeyOff;
        [SerializeField] float monkeySpawnDelay = 1f;

        public class Init : StandardPlayUI.Init {
            readonly FirefighterPlayUI backing;

            /// <summary>
            /// Starts at -1 so the first click passes the delay check: with a delay of 1, a click
            /// at time 0 tests 0 &lt; 0 and is allowed.
            /// </summary>
            float lastSpawnTime = -1;

            public Init(FirefighterPlayUI backing, StandardPlayUIConstructorParams parameters) : base(backing, parameters) {
                this.backing = backing;

                var car = parameters.car;

                var cannonOpt = F.opt(car.GetComponentInChildren<FirefighterCannon>());
                backing.water.gameObject.SetActive(cannonOpt.isSome);
                foreach (var cannon in cannonOpt) {
                    cannon.init(car.body, true);
                    var waterButton = new PlayUIButton(
                        backing,
                        new []{ backing.water.gameObject },
                        new [] { InputController.playerActions.x },
                        isActive: () => actionsActive.value
                    );
                    waterButton.onUp.subscribeWhileAlive(backing.gameObject, (_) => cannon.enableCannon(false));
                    waterButton.onDown.subscribeWhileAlive(backing.gameObject, (_) => cannon.enableCannon(true));
                }

                var cannonForMonkey = cannonOpt.getOrElse(() => {
                    var c = car.body.gameObject.EnsureComponent<FirefighterCannon>();
                    c.init(car.body, false);
                    return c;
                });

                var monkeyButton = new PlayUIButton(
                    backing,
                    new []{ backing.monkey.gameObject },
                    new [] { InputController.playerActions.y },
                    isActive: () => actionsActive.value
                );
                monkeyButton.onClick.subscribeWhileAlive(backing.gameObject, _ => {
                    if ( ! cannonForMonkey.activeTarget) return;
                    // Throttles spawns: after a spawn at 5.0 with a delay of 1, a click at 5.4 is
                    // ignored and one at 6.0 goes through.
                    if (Time.time < lastSpawnTime + backing.monkeySpawnDelay) return;
                    lastSpawnTime = Time.time;
                    var pos = car.body.transform.position + backing.mokeySpawnOffset;
                    Instantiate(backing.monkeys.random().get, pos, Quaternion.identity);
                });

                ASync.EveryFrame(backing, () => {
                    setMonkeyActive(cannonForMonkey.activeTarget);
                    return true;
                });
            }

            /// <summary>
            /// Starts true, so a cannon with no target on the first frame invokes monkeyOff once,
            /// while a target present from the start fires no monkeyOn.
            /// </summary>
            bool previousActive = true;
            void setMonkeyActive(bool active) {
                if (active == previousActive) return;
                previousActive = active;
                if (active) {
                    backing.monkeyOn.Invoke();
                }
                else {
                    backing.monkeyOff.Invoke();
                }
            }
        }
    }
}
