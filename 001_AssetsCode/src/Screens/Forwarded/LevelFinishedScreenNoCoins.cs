/*
 * Coinless end-of-level screen. prepareForShowing stores a workflow, and onEnter runs it: on a win
 * it shows the completion screen and then refreshes timers and shows stars in parallel; on a loss
 * it shows the failed screen and then refreshes timers. Either way it ends by signalling the
 * interstitial and rate-us and animating the buttons.
 */
using Assets.Code.Configuration;
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Reactive;

using com.beltelor.LORVARELLib.Functional;

using Random = UnityEngine.Random;


namespace Assets.Code.Screens.Forwarded {
    public class LevelFinishedScreenNoCoins : LevelFinishedScreen {
        public override LevelFinishedScreenBase.Init createScreen(
            IObserver<ScreenEvent> eventStream, WorldModel world,
            IGameSpecificConfig config, GameConfigCommon commonConfig, 
            LORVARELAnalytics analytics, Option<GameCoinsModel> coinsModelOpt,
            Option<Assets.Code.Sounds.SoundInfo> watchAdToGetMoreCoinsSound, Future<LORVARELAds> adsF) =>
            new Init(this, eventStream, world.binding, adsF);
        
        public class Init : LevelFinishedScreen.Init {
            
            protected override ScreenEvent onHomeClicked {
                get { return ScreenEventHomeClicked.instance; }
            }

            public Init(
                LevelFinishedScreenNoCoins backing, IObserver<ScreenEvent> eventStream, WorldBinding world,
                Future<LORVARELAds> adsF
            ) : base (backing, eventStream, world, adsF) {}

            public override void prepareForShowing(LevelId levelId, LevelCompletedData data, Option<AdvancedLevelResult> advancedResult, bool firstPlayExperience) {
                base.prepareForShowing(levelId, data, advancedResult, firstPlayExperience);

                // zip waits for both the timer refresh and the star animation before the buttons
                // step. Because the workflow is built here from this level's data,
                // prepareForShowing must be called before onEnter.
                workflow = () => (data.won ? 
                    showCompleteScreen()
                    .flatMap(_ => refreshTimers(data).zip(showStars(), (__, ___) => F.unit)) : 
                    showFailedScreen()
                    .flatMap(_ => refreshTimers(data))
                ).flatMap(_ => showInterstitialAndButtonsAndRateUs());
            }

            public override void onEnter() {
                base.onEnter();
                // Starts the stored sequence; its resulting future is not kept.
                workflow();
            }
        }
    }
}
