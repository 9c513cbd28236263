using System.Collections.Generic;
using Assets.Code.Configuration;
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.LevelFinish;
using Assets.Code.Sounds;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code.Screens.Forwarded {
    public abstract partial class LevelFinishedScreen : LevelFinishedScreenBase {
        public new abstract partial class Init : LevelFinishedScreenBase.Init {
            /// <summary>Built in prepareForShowing; run on onEnter.</summary>
            protected Fn<Future<Unit>> workflow;

            protected Init(
                LevelFinishedScreen backing, IObserver<ScreenEvent> eventStream, WorldBinding world,
                Future<LORVARELAds> adsF
            ) : base(backing, eventStream, adsF) {}

            protected Future<Unit> showCompleteScreen() => Future.successful(F.unit);
            protected Future<Unit> showFailedScreen() => Future.successful(F.unit);
            protected Future<Unit> refreshTimers(LevelCompletedData data) => Future.successful(F.unit);
            protected Future<Unit> showStars() => Future.successful(F.unit);
        }
    }

    public abstract partial class LevelFinishedScreenWithCoins : LevelFinishedScreen {
        public new partial class Init : LevelFinishedScreen.Init {
            protected override ScreenEvent onHomeClicked => ScreenEventHomeClicked.instance;

            public Init(
                LevelFinishedScreenWithCoins backing, IObserver<ScreenEvent> eventStream, WorldModel world,
                FKRsGameConfig config, GameConfigCommon commonConfig, LORVARELAnalytics analytics,
                Option<GameCoinsModel> coinsModelOpt, Option<SoundInfo> watchAdToGetMoreCoinsSound,
                Future<LORVARELAds> adsF
            ) : base(backing, eventStream, world.binding, adsF) {}

            public override void prepareForShowing(LevelId levelId, LevelCompletedData data, Option<AdvancedLevelResult> advancedResult, bool firstPlayExperience) {
                base.prepareForShowing(levelId, data, advancedResult, firstPlayExperience);
                hideAll();
                workflow = () => (data.won
                    ? showCompleteScreen().flatMap(_ => refreshTimers(data).zip(showStars(), (__, ___) => F.unit))
                    : showFailedScreen().flatMap(_ => refreshTimers(data))
                ).flatMap(_ => showInterstitialAndButtonsAndRateUs());
            }

            public override void onEnter() {
                base.onEnter();
                workflow();
            }

            /// <summary>Hides the win and coin elements before showing.</summary>
            protected void hideAll() {}

            protected virtual Either<CarWinnings, CurrencyWinnings> getRandomWinnings(
                uint finishedTimes, LevelFinishRewards rewards, List<CarsSkinModel> eligibleCars,
                int currencyWinnings, Option<FinishPlace> placeFinishedOpt
            ) => new Either<CarWinnings, CurrencyWinnings>(new CurrencyWinnings(currencyWinnings, 1, 1));
        }
    }

    public abstract partial class LevelFinishedScreenAdvanced : LevelFinishedScreen {
        public new abstract partial class Init : LevelFinishedScreen.Init {
            protected Init(
                LevelFinishedScreenAdvanced backing, IObserver<ScreenEvent> eventStream, WorldBinding world,
                Future<LORVARELAds> adsF
            ) : base(backing, eventStream, world, adsF) {}

            /// <summary>"m:ss", or "m:ss.ff" when precise.</summary>
            public static string timeFormat(float seconds, bool precise) {
                var t = TimeSpan.FromSeconds(seconds);
                var s = $"{(int) t.TotalMinutes}:{t.Seconds:D2}";
                return precise ? $"{s}.{t.Milliseconds / 10:D2}" : s;
            }
        }
    }
}
