/*
 * Race-result variant of the coins screen that, on a win, first pops up a winning box with the
 * finishing place and, when one is configured for that place, a trophy, and only then runs the
 * inherited workflow. The trophy for the place also sets the multiplier on currency winnings. The
 * Init constructor records the box's original sibling index and background alpha so that each
 * prepareForShowing can restore them before the box is reused.
 */
using System.Collections;
using Assets.Code.Configuration;
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.LevelFinish;
using Assets.Code.Sounds;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets.Code.Screens.Forwarded {
    public class LevelFinishedScreenRC : LevelFinishedScreenWithCoins {
        [SerializeField][NotNull] WinningBoxRc winningBoxRc;

        public override LevelFinishedScreenBase.Init createScreen(
            IObserver<ScreenEvent> eventStream, WorldModel world, IGameSpecificConfig config, 
            GameConfigCommon commonConfig, LORVARELAnalytics analytics,
            Option<GameCoinsModel> coinsModelOpt, Option<SoundInfo> watchAdToGetMoreCoinsSound,
            Future<LORVARELAds> adsF
        ) => new Init(
            this, eventStream, world, (FKRsGameConfig) config, commonConfig, analytics, coinsModelOpt,
            watchAdToGetMoreCoinsSound, adsF
        );

        public class Init : LevelFinishedScreenWithCoins.Init {
            readonly LevelFinishedScreenRC backing;

            /// <summary>
            /// Captured once from the scene layout at construction and restored on every win.
            /// </summary>
            readonly int siblingIndex;
            readonly float backgroundAlpha;

            public Init(
                LevelFinishedScreenRC backing, IObserver<ScreenEvent> eventStream, WorldModel world,
                FKRsGameConfig config, GameConfigCommon commonConfig, LORVARELAnalytics analytics,
                Option<GameCoinsModel> coinsModelOpt, Option<SoundInfo> watchAdToGetMoreCoinsSound,
                Future<LORVARELAds> adsF
            ) : base(
                backing, eventStream, world, config, commonConfig, analytics, coinsModelOpt,
                watchAdToGetMoreCoinsSound, adsF
            ) {
                // Must be assigned before the next two lines, since winningBoxRc reads it through
                // backing.
                this.backing = backing;
                backgroundAlpha = winningBoxRc.background.color.a;
                siblingIndex = winningBoxRc.transform.GetSiblingIndex();
            }

            WinningBoxRc winningBoxRc => backing.winningBoxRc;

            public override void prepareForShowing(LevelId levelId, LevelCompletedData data, Option<AdvancedLevelResult> advancedResult, bool firstPlayExperience) {
                base.prepareForShowing(levelId, data, advancedResult, firstPlayExperience);
                // The box is reset field by field because one instance is reused across finishes:
                // without it, the text, trophy or scale from an earlier race would remain.
                hideAll();

                if (data.won) {
                    winningBoxRc.transform.SetSiblingIndex(siblingIndex);
                    winningBoxRc.background.applyAlpha(backgroundAlpha);
                    winningBoxRc.placeTrophy.enabled = false;
                    winningBoxRc.transform.localScale = Vector3.one;
                    winningBoxRc.placeText.text = "";

                    // With no finish place, the text stays empty and the trophy stays disabled,
                    // and showTrophy then plays the text animation together with the box.
                    foreach (var place in data.finishPlaceOpt) {
                        winningBoxRc.placeTextAnimation.gameObject.SetActive(true);
                        winningBoxRc.placeText.text = place.place.ToString();
                        foreach (var trophy in winningBoxRc.trophies.trophyByPlace(place)) {
                            winningBoxRc.placeTrophy.sprite = trophy.trophySprite;
                            winningBoxRc.placeTrophy.enabled = true;
                        }
                    }

                    // The inherited workflow is copied into a local first; a lambda that called
                    // workflow directly would call itself after the reassignment and never reach
                    // the base sequence.
                    var baseWorkflow = this.workflow;
                    workflow = () => showTrophy(600.millis())
                        .flatMap(_ => hideTrophy())
                        .flatMap(_ => baseWorkflow());
                }
            }

            /// <summary>
            /// Only currency winnings with a known place are rebuilt; car winnings, or a finish
            /// without a place, come back unchanged. The multiplier is the trophy's for that place,
            /// or 1 when no trophy matches.
            /// </summary>
            protected override Either<CarWinnings, CurrencyWinnings> getRandomWinnings(uint finishedTimes, LevelFinishRewards rewards, 
                    System.Collections.Generic.List<CarsSkinModel> eligibleCars, int currencyWinnings, Option<FinishPlace> placeFinishedOpt
            ) {
                var winnings = base.getRandomWinnings(finishedTimes, rewards, eligibleCars, currencyWinnings, placeFinishedOpt);

                foreach (var currency in winnings.rightValue) {
                    foreach (var place in placeFinishedOpt) {
                        var multiplier = winningBoxRc.trophies.trophyByPlace(place).fold(1, tr => tr.multiplier);
                        // The return inside the nested loops exits on the first, and only,
                        // currency and place values.
                        return new Either<CarWinnings, CurrencyWinnings> (new CurrencyWinnings(currency.fullAmount, multiplier, winningBoxRc.denominator));
                    }
                }

                return winnings;
            }

            /// <summary>
            /// When a trophy is shown, the place text waits until the box has animated in. Without
            /// a trophy, the text starts immediately along with the box.
            /// </summary>
            Future<Unit> showTrophy(Duration showTrophyTime) {
                var showTextWithMainAnimation = !winningBoxRc.placeTrophy.enabled;
                winningBoxRc.gameObject.SetActive(true);
                winningBoxRc.trophyAnimation.DORestart();
                winningBoxRc.placeTextAnimation.gameObject.SetActive(false);
                if (showTextWithMainAnimation) textAnimation();
                return Future.fromCoroutine(showTrophyAnimations(showTrophyTime, showTextWithMainAnimation));
            }

            /// <summary>
            /// Total time is trophy duration + text duration + showTrophyTime + trophy duration.
            /// For example, with 0.5 s and 0.3 s animations and the 600 ms passed in, that is 0.5 +
            /// 0.3 + 0.6 + 0.5 = 1.9 s before the box is deactivated.
            /// </summary>
            IEnumerator showTrophyAnimations(Duration showTrophyTime, bool showTextWithMainAnimation) {
                yield return new WaitForSeconds(winningBoxRc.trophyAnimation.duration);
                if (!showTextWithMainAnimation) textAnimation();
                yield return new WaitForSeconds(winningBoxRc.placeTextAnimation.duration + showTrophyTime.seconds);
                winningBoxRc.trophyAnimation.DOPlayBackwards();
                yield return new WaitForSeconds(winningBoxRc.trophyAnimation.duration);
                winningBoxRc.gameObject.SetActive(false);
            }

            void textAnimation() {
                winningBoxRc.placeTextAnimation.gameObject.SetActive(true);
                winningBoxRc.placeTextAnimation.DORestart();
            }

            /// <summary>
            /// Plays the trophy animation backwards once more and completes after one trophy
            /// duration, with the future carrying unit.
            /// </summary>
            Future<Unit> hideTrophy() {
                winningBoxRc.trophyAnimation.DOPlayBackwards();
                return Future.delay(Duration.fromSeconds(winningBoxRc.trophyAnimation.duration), F.unit);
            }
        }
    }
}
