/*
 * Drives the level-finished screen. prepareForShowing records the level, caps the stars won and
 * hides every result element. In the coins variant it also builds a chain of futures that onEnter
 * starts: the result tween, then the times and the star pop-ins side by side, then the random
 * prize for a win, and last showInterstitialAndButtonsAndRateUs. Best times are kept per world and
 * level in the player prefs as milliseconds, and so is the win count that drives guaranteed car
 * prizes. timeFormat turns seconds into the text both times use.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Configuration;
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.LevelFinish;
using Assets.Code.Sounds;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets.Code.Screens.Forwarded {
    public abstract partial class LevelFinishedScreen : LevelFinishedScreenBase {
        [SerializeField] DOTweenAnimation completeAnimation, failedAnimation;
        [SerializeField] Text levelTime, bestTime;
        /// <summary>Star i shows when the level gave more than i stars.</summary>
        [SerializeField] GameObject[] stars;

        public new abstract partial class Init : LevelFinishedScreenBase.Init {
            readonly LevelFinishedScreen backing;
            /// <summary>Built in prepareForShowing; run on onEnter.</summary>
            protected Fn<Future<Unit>> workflow;
            /// <summary>The world of the level shown (set per level by ScreenController); best times are kept per world and level.</summary>
            internal WorldBinding world;
            LevelId levelId;
            int starsWon;

            protected Init(
                LevelFinishedScreen backing, IObserver<ScreenEvent> eventStream, WorldBinding world,
                Future<LORVARELAds> adsF
            ) : base(backing, eventStream, adsF) {
                this.backing = backing;
                this.world = world;
            }

            public override void prepareForShowing(LevelId levelId, LevelCompletedData data, Option<AdvancedLevelResult> advancedResult, bool firstPlayExperience) {
                base.prepareForShowing(levelId, data, advancedResult, firstPlayExperience);
                this.levelId = levelId;
                // A lost level shows no stars, and more stars than star objects are capped: 5
                // stars with 3 objects gives 3, so popStar never indexes past the array.
                starsWon = data.won ? Math.Min(data.stars, backing.stars.Length) : 0;
                // Clears what an earlier level left before the workflow shows anything.
                hideAll();
            }

            protected Future<Unit> showCompleteScreen() => play(backing.completeAnimation);
            protected Future<Unit> showFailedScreen() => play(backing.failedAnimation);

            /// <summary>
            /// Activates the tween's object, restarts it, and returns a future timed to its delay
            /// plus duration: delay 0.5 and duration 1 complete after 1.5 seconds. The future runs
            /// on that timer and does not follow the tween itself.
            /// </summary>
            static Future<Unit> play(DOTweenAnimation animation) {
                animation.gameObject.SetActive(true);
                animation.DORestart();
                return Future.delay(Duration.fromSeconds(animation.delay + animation.duration), F.unit);
            }

            /// <summary>The level time, and the best won time of the level (a faster win replaces it; none yet shows "-").</summary>
            protected Future<Unit> refreshTimers(LevelCompletedData data) {
                // Stored in milliseconds; 0 means there is no best time yet.
                var best = PrefVal.player.integer($"best_time_{world.name}_{levelId.index}", 0);
                var millis = (int) (data.time * 1000);
                // Only a win updates the best. Math.Max turns a 0 ms win into 1 so it is not read
                // as empty. For example, a win in 65.437 s stores 65437 when the best was 0 or
                // larger.
                if (data.won && (best.value == 0 || millis < best.value)) best.value = Math.Max(millis, 1);
                // For example, 65.437 s shows as 1:05.43.
                backing.levelTime.text = LevelFinishedScreenAdvanced.Init.timeFormat(data.time, true);
                backing.bestTime.text = best.value == 0 ? "-" : LevelFinishedScreenAdvanced.Init.timeFormat(best.value / 1000f, true);
                // Both texts are set synchronously, so the returned future is already complete.
                return Future.successful(F.unit);
            }

            /// <summary>The won stars pop in one after another.</summary>
            protected Future<Unit> showStars() => Future<Unit>.async(p => popStar(0, p));

            /// <summary>
            /// A recursive chain: each star scales from 0 to 1 over 0.3 s, and its OnComplete pops
            /// the next star. The promise completes when i reaches starsWon, which is at once for 0
            /// stars and after about 0.9 s for 3.
            /// </summary>
            void popStar(int i, Promise<Unit> p) {
                if (i >= starsWon) { p.complete(F.unit); return; }
                var star = backing.stars[i];
                star.SetActive(true);
                star.transform.localScale = Vector3.zero;
                star.transform.DOScale(Vector3.one, 0.3f).OnComplete(() => popStar(i + 1, p));
            }

            /// <summary>Hides the result panels, stars and times before showing.</summary>
            protected virtual void hideAll() {
                backing.completeAnimation.gameObject.SetActive(false);
                backing.failedAnimation.gameObject.SetActive(false);
                foreach (var star in backing.stars) star.SetActive(false);
                backing.levelTime.text = backing.bestTime.text = "";
            }
        }
    }

    public abstract partial class LevelFinishedScreenWithCoins : LevelFinishedScreen {
        [SerializeField] LevelFinishRewards rewards;
        /// <summary>The car skins a finish can win.</summary>
        [SerializeField] string[] cars;
        [SerializeField] GameObject coinsWon, carWon;
        [SerializeField] Text coinsText, carText;
        [SerializeField] UIClickForwarder watchAdForMoreCoins;

        public new partial class Init : LevelFinishedScreen.Init {
            protected override ScreenEvent onHomeClicked => ScreenEventHomeClicked.instance;

            readonly LevelFinishedScreenWithCoins backing;
            readonly FKRsGameConfig config;
            readonly Option<GameCoinsModel> coinsModelOpt;
            readonly Option<SoundInfo> watchAdToGetMoreCoinsSound;
            /// <summary>
            /// Counts won finishes across sessions; the first win draws its prize with count 1.
            /// </summary>
            readonly PrefVal<int> finishedTimes = PrefVal.player.integer("level_finished_times", 0);
            /// <summary>
            /// One model per skin name in the binding, built once; ownership is kept in the player
            /// prefs under each name.
            /// </summary>
            readonly List<CarsSkinModel> carModels;
            /// <summary>
            /// The coins of the last currency prize, kept so the rewarded ad can add them again.
            /// </summary>
            int moreCoins;

            public Init(
                LevelFinishedScreenWithCoins backing, IObserver<ScreenEvent> eventStream, WorldModel world,
                FKRsGameConfig config, GameConfigCommon commonConfig, LORVARELAnalytics analytics,
                Option<GameCoinsModel> coinsModelOpt, Option<SoundInfo> watchAdToGetMoreCoinsSound,
                Future<LORVARELAds> adsF
            ) : base(backing, eventStream, world.binding, adsF) {
                this.backing = backing;
                this.config = config;
                this.coinsModelOpt = coinsModelOpt;
                this.watchAdToGetMoreCoinsSound = watchAdToGetMoreCoinsSound;
                carModels = backing.cars.Select(name => new CarsSkinModel(name)).ToList();
                // Subscribed once per Init, not once per showing.
                backing.watchAdForMoreCoins.onClick.subscribe(_ => watchAdForMoreCoins());
            }

            public override void prepareForShowing(LevelId levelId, LevelCompletedData data, Option<AdvancedLevelResult> advancedResult, bool firstPlayExperience) {
                base.prepareForShowing(levelId, data, advancedResult, firstPlayExperience);
                // A win runs the complete tween, then the timers and stars together (zip waits for
                // both), then the prize. A loss runs the failed tween, then the timers. The
                // closure captures this level's data and runs only when onEnter calls it.
                workflow = () => (data.won
                    ? showCompleteScreen().flatMap(_ => refreshTimers(data).zip(showStars(), (__, ___) => F.unit))
                        .flatMap(_ => showWinnings(data.finishPlaceOpt))
                    : showFailedScreen().flatMap(_ => refreshTimers(data))
                ).flatMap(_ => showInterstitialAndButtonsAndRateUs());
            }

            public override void onEnter() {
                base.onEnter();
                // prepareForShowing has to run first, because workflow is null until it is set
                // there.
                workflow();
            }

            /// <summary>
            /// Also hides the prize panels and the double-up button, which are defined only in this
            /// subclass.
            /// </summary>
            protected override void hideAll() {
                base.hideAll();
                backing.coinsWon.SetActive(false);
                backing.carWon.SetActive(false);
                backing.watchAdForMoreCoins.gameObject.SetActive(false);
            }

            /// <summary>A won car is owned and selected; won coins go to the coins model, and a rewarded ad may double them.</summary>
            Future<Unit> showWinnings(Option<FinishPlace> placeFinishedOpt) {
                // Raised before the draw, so the count passed in is the one compared with the
                // config's guaranteed counts.
                finishedTimes.value++;
                // Only cars not yet owned are offered; once all of them are owned, the prize is
                // always currency.
                var winnings = getRandomWinnings(
                    (uint) finishedTimes.value, backing.rewards, carModels.Where(c => !c.owned.value).ToList(),
                    backing.rewards.currency, placeFinishedOpt
                );
                // A car prize becomes owned, shows its name and is pushed to _selectNewCar.
                foreach (var won in winnings.leftValue) {
                    won.car.owned.value = true;
                    backing.carText.text = won.car.name;
                    backing.carWon.SetActive(true);
                    _selectNewCar.push(won.car);
                }
                // Coins are added straight away. The double-up button and its sound appear only
                // when ads have loaded and a rewarded ad is available.
                foreach (var currency in winnings.rightValue) {
                    moreCoins = currency.amount;
                    foreach (var coins in coinsModelOpt) coins.add(moreCoins);
                    backing.coinsText.text = $"+{moreCoins}";
                    backing.coinsWon.SetActive(true);
                    if (adsF.value.exists(ads => ads.rewardedAdAvailable.value)) {
                        backing.watchAdForMoreCoins.gameObject.SetActive(true);
                        foreach (var sound in watchAdToGetMoreCoinsSound) sound.playIfSet();
                    }
                }
                return Future.successful(F.unit);
            }

            void watchAdForMoreCoins() {
                // Hidden before the ad is requested, so one prize offers one rewarded video.
                backing.watchAdForMoreCoins.gameObject.SetActive(false);
                foreach (var ads in adsF.value) foreach (var result in ads.showRewarded(analyticsScreenName()))
                    result.videoWatched.onComplete(watched => {
                        // Only a watched video pays: moreCoins is added a second time and the text
                        // shows the doubled total, so 50 becomes +100.
                        if (!watched) return;
                        foreach (var coins in coinsModelOpt) coins.add(moreCoins);
                        backing.coinsText.text = $"+{moreCoins * 2}";
                    });
            }

            /// <summary>
            /// A car (one of the eligible ones) when the finish count is one of the config's guaranteed counts, or with the
            /// config's base chance; else the currency.
            /// </summary>
            protected virtual Either<CarWinnings, CurrencyWinnings> getRandomWinnings(
                uint finishedTimes, LevelFinishRewards rewards, List<CarsSkinModel> eligibleCars,
                int currencyWinnings, Option<FinishPlace> placeFinishedOpt
            ) => eligibleCars.Count > 0
                && (config.guaranteedCarWinningAfter.Contains(finishedTimes) || Random.value < config.baseCarWinningChance)
                ? new Either<CarWinnings, CurrencyWinnings>(new CarWinnings(eligibleCars[Random.Range(0, eligibleCars.Count)]))
                : new Either<CarWinnings, CurrencyWinnings>(new CurrencyWinnings(currencyWinnings, 1, 1));
        }
    }

    public static class LevelFinishedScreenAdvanced {
        public static class Init {
            /// <summary>"m:ss", or "m:ss.ff" when precise.</summary>
            public static string timeFormat(float seconds, bool precise) {
                // Minutes come from TotalMinutes, so times over an hour keep counting: 3725.5 s
                // gives 62:05.50.
                var t = TimeSpan.FromSeconds(seconds);
                var s = $"{(int) t.TotalMinutes}:{t.Seconds:D2}";
                // Hundredths are truncated, not rounded: 437 ms shows as 43.
                return precise ? $"{s}.{t.Milliseconds / 10:D2}" : s;
            }
        }
    }
}
