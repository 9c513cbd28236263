/*
 * Abstract end-of-level screen that turns clicks on its win and lose button pairs into screen
 * events and reveals those buttons with a short scale-in animation. The MonoBehaviour holds the
 * serialized references, and createScreen builds an Init that subscribes to every button once, in
 * its constructor. Callers run prepareForShowing first: it picks the won or lost panel, hides all
 * buttons and records the outcome. Subclasses later call showButtons or
 * showInterstitialAndButtonsAndRateUs, which reuse that record to choose and animate a button set
 * and return a future that completes when the last button has scaled in.
 */
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using JetBrains.Annotations;
using Assets.Code.Configuration;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.LevelFinish;
using Assets.Code.Sounds;
using Assets.Code.Utils;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.animations;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

using DG.Tweening;

using UnityEngine;

using UnityEngine.Serialization;
using C = UnityEngine.Camera;
using Random = UnityEngine.Random;
using static com.beltelor.LORVARELLib.Functional.F;


namespace Assets.Code.Screens.Forwarded {
    public abstract class LevelFinishedScreenBase : ScreenBehaviour {
        /// <summary>
        /// FormerlySerializedAs keeps values saved in scenes and prefabs under the old field names,
        /// so renaming these fields does not drop their assigned references.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("restart"), NotNull] protected UIClickForwarder restartOnWin;
        [SerializeField] [FormerlySerializedAs("restart2"), NotNull] protected UIClickForwarder restartOnLose;
        [SerializeField] [FormerlySerializedAs("home"), NotNull] protected UIClickForwarder homeOnWin;
        [SerializeField] [FormerlySerializedAs("home2"), NotNull] protected UIClickForwarder homeOnLose;
        [SerializeField] [NotNull] protected UIClickForwarder next;
        [SerializeField] [NotNull] protected UIClickForwarder continueOnWin;
        [SerializeField] [NotNull] protected UIClickForwarder continueOnLose;
        /// <summary>
        /// Root objects for the won and lost panels; prepareForShowing activates exactly one of
        /// them from data.won.
        /// </summary>
        [SerializeField] [NotNull] GameObject wonGO;
        [SerializeField] [NotNull] GameObject lostGO;

        /// <summary>
        /// Each concrete screen returns its own Init; implementations may ignore parameters they do
        /// not need.
        /// </summary>
        public abstract Init createScreen(
            IObserver<ScreenEvent> eventStream, WorldModel world, IGameSpecificConfig config,
            GameConfigCommon commonConfig, LORVARELAnalytics analytics, Option<GameCoinsModel> coinsModelOpt, Option<SoundInfo> watchAdToGetMoreCoinsSound,
            Future<LORVARELAds> adsF);
        
        /// <summary>
        /// Logic object paired with one LevelFinishedScreenBase. It reaches the scene only through
        /// backing, so several code paths assume backing's serialized references are all assigned.
        /// </summary>
        public abstract class Init : DefaultScreen, IUsableScreen {
            readonly LevelFinishedScreenBase backing;
            public override GameObject gameObject => backing.optInvoke(_ => _.gameObject);

            /// <summary>
            /// Signal streams: the protected helpers push a unit value, and whoever subscribes
            /// decides what showing an interstitial or the rate-us dialog means.
            /// </summary>
            public IObservable<Unit> showInterstitial => _showInterstitial;
            protected Subject<Unit> _showInterstitial = new Subject<Unit>();

            public IObservable<Unit> showRateUs => _showRateUs;
            readonly Subject<Unit> _showRateUs = new Subject<Unit>();

            public IObservable<CarsSkinModel> selectNewCar => _selectNewCar;
            protected readonly Subject<CarsSkinModel> _selectNewCar = new Subject<CarsSkinModel>();

            protected Future<LORVARELAds> adsF;

            protected Init(
                LevelFinishedScreenBase backing, IObserver<ScreenEvent> eventStream, 
                Future<LORVARELAds> adsF
            ) : base(ScreensEnum.LevelFinished) {
                this.backing = backing;
                this.adsF = adsF;

                // With testing shortcuts enabled, this polls the R key every frame so a restart
                // can be triggered without tapping a button; otherwise it is an empty stream and
                // adds nothing.
                var restartOnShortcut =
                    TestingShortcuts.enabled
                    ? Observable.everyFrame.filter(_ => Input.GetKeyDown(KeyCode.R))
                    : Observable<Unit>.empty;

                // Restart
                backing.restartOnWin.onClick.joinDiscard(backing.restartOnLose.onClick).joinDiscard(restartOnShortcut)
                       .subscribe(_ => eventStream.push(ScreenEventRestartClicked.instance));

                // Next level
                backing.next.onClick.subscribe(_ => eventStream.push(ScreenEventNextLevelClicked.instance));

                // Home
                backing.homeOnWin.onClick.join(backing.homeOnLose.onClick).subscribe(_ => eventStream.push(onHomeClicked));
                
                // Continue buttons are only made visible on a first play, where they replace the
                // regular home, restart and next buttons.
                backing.continueOnWin.onClick.join(backing.continueOnLose.onClick).subscribe(
                    _ => eventStream.push(ScreenEventContinueClicked.instance)
                );
            }

            /// <summary>
            /// Must run before showButtons and before the button helpers, because they read state;
            /// without it state holds its default (false, false) and the lost layout of regular
            /// buttons would be shown.
            /// </summary>
            public virtual void prepareForShowing(LevelId levelId, LevelCompletedData data,
                Option<AdvancedLevelResult> advancedResult, bool firstPlayExperience
            ) {
                backing.wonGO.SetActive(data.won);
                backing.lostGO.SetActive(!data.won);
                setButtonsActive(firstPlayExperience, false);
                state = new State(firstPlayExperience, data.won);
            }

            struct State {
                public readonly bool firstPlayExperience, won;

                public State(bool firstPlayExperience, bool won) {
                    this.firstPlayExperience = firstPlayExperience;
                    this.won = won;
                }
            }

            /// <summary>
            /// Outcome captured by prepareForShowing and replayed when the buttons are shown later.
            /// </summary>
            State state;

            protected Future<Unit> showButtons() => activateButtons(state.firstPlayExperience, state.won);

            /// <summary>
            /// The two signals are pushed synchronously before the button animation starts, so
            /// subscribers react to them while the buttons are still scaling in.
            /// </summary>
            protected Future<Unit> showInterstitialAndButtonsAndRateUs() {
                showInterstitialAd();
                showRateUsDialog();
                return showButtons();
            }
            
            /// <summary>
            /// Read inside the click handler, so the event is taken from the subclass each time
            /// Home is clicked.
            /// </summary>
            protected abstract ScreenEvent onHomeClicked { get; }
            
            protected void showInterstitialAd() => _showInterstitial.push(F.unit);

            protected void showRateUsDialog() => _showRateUs.push(F.unit);

            /// <summary>
            /// Splits buttons into two groups that are never active together. For example, active =
            /// true with firstPlayExperience = true gives regularButtonsActive = false and
            /// continueButtonsActive = true; active = false hides both groups.
            /// </summary>
            void setButtonsActive(bool firstPlayExperience, bool active) {
                var regularButtonsActive = active && !firstPlayExperience;
                backing.homeOnWin.gameObject.SetActive(regularButtonsActive);
                backing.homeOnLose.gameObject.SetActive(regularButtonsActive);
                backing.restartOnWin.gameObject.SetActive(regularButtonsActive);
                backing.restartOnLose.gameObject.SetActive(regularButtonsActive);
                backing.next.gameObject.SetActive(regularButtonsActive);

                var continueButtonsActive = active && firstPlayExperience;
                backing.continueOnWin.gameObject.SetActive(continueButtonsActive);
                backing.continueOnLose.gameObject.SetActive(continueButtonsActive);
            }

            Future<Unit> activateButtons(bool firstPlayExperience, bool won) {
                setButtonsActive(firstPlayExperience, true);
                return onButtonsActivated(firstPlayExperience, won);
            }

            /// <summary>
            /// Both continue buttons are shrunk to zero, but only the one matching the outcome is
            /// scaled back in, so the other stays invisible even though it is active. The promise
            /// completes once that button has grown and started pulsing.
            /// </summary>
            Future<Unit> onFirstPlayExperienceButtonsActivated(bool won) {
                backing.continueOnWin.transform.localScale = Vector3.zero;
                backing.continueOnLose.transform.localScale = Vector3.zero;

                var forwarder = won ? backing.continueOnWin : backing.continueOnLose;
                return Future<Unit>.async((Promise<Unit> promise) => 
                    animateIn(forwarder, () => {
                        setSinScaleActive(forwarder, true);
                        promise.complete(F.unit);
                    })
                );
            }

            /// <summary>
            /// Buttons are scaled in one after another, each starting in the previous tween's
            /// callback. A win chains home, restart and next (3 × 0.15 s = 0.45 s) and ends with
            /// next pulsing; a loss chains home and restart (0.3 s) and ends with restart pulsing.
            /// </summary>
            Future<Unit> onRegularButtonsActivated(bool won) {
                backing.homeOnWin.transform.localScale = Vector3.zero;
                backing.homeOnLose.transform.localScale = Vector3.zero;
                backing.restartOnWin.transform.localScale = Vector3.zero;
                backing.restartOnLose.transform.localScale = Vector3.zero;
                backing.next.transform.localScale = Vector3.zero;

                return Future<Unit>.async((Promise<Unit> promise) => {
                    if (won) {
                        animateIn(
                            backing.homeOnWin,
                            () => animateIn(
                                backing.restartOnWin,
                                () => animateIn(
                                    backing.next,
                                    () => {
                                        setSinScaleActive(backing.next, true);
                                        promise.complete(F.unit);
                                    }
                                )
                            )
                        );
                    }
                    else {
                        animateIn(
                            backing.homeOnLose,
                            () => animateIn(
                                backing.restartOnLose,
                                () => {
                                    setSinScaleActive(backing.restartOnLose, true);
                                    promise.complete(F.unit);
                                })
                        );
                    }
                });
            }

            /// <summary>
            /// Pulsing is switched off on every button that may have been left pulsing by an
            /// earlier showing, so only the button chosen this time pulses.
            /// </summary>
            Future<Unit> onButtonsActivated(bool firstPlayExperience, bool won) {
                setSinScaleActive(backing.next, false);
                setSinScaleActive(backing.restartOnLose, false);
                setSinScaleActive(backing.continueOnWin, false);
                setSinScaleActive(backing.continueOnLose, false);

                return firstPlayExperience ?
                    onFirstPlayExperienceButtonsActivated(won) :
                    onRegularButtonsActivated(won);
            }

            /// <summary>
            /// Grows the button from its current scale to one over 0.15 s; the completion callback
            /// is attached only when one is given, which lets animateIn calls be nested into a
            /// sequence.
            /// </summary>
            static void animateIn(UIClickForwarder button, TweenCallback onComplete = null) {
                var tweener = button.transform.DOScale(Vector3.one, 0.15f);
                if (onComplete != null) tweener.OnComplete(onComplete);
                tweener.Play();
            }

            /// <summary>
            /// Changes the SinusoidScale component only when GetComponentSafe yields one; buttons
            /// for which it yields nothing are left untouched.
            /// </summary>
            static void setSinScaleActive(UIClickForwarder button, bool enabled) {
                foreach (var sinScale in button.gameObject.GetComponentSafe<SinusoidScale>()) {
                    sinScale.enabled = enabled;
                }
            }
        }
    }
}
