/*
 * Drives startup from the loader scene, beginning when onGeocoded passes the geocoding result to
 * afterGeocoding. afterGeocoding builds the analytics stack and InitData, then waits for
 * LORVARELGame.gameStart. On completion it sets up the canvas and controller mouse cursor and
 * either starts the initialize coroutine at once or first runs the consent gate and age gate.
 * initialize starts config fetching, loads the main scene additively while mapping its progress
 * onto the slider, and parses configs for the build's game flavor. It then hands off to
 * InitializationController, unloads the loader scene and runs the finishing action. Stage timings
 * flow through registerTime against the shared static stopwatch, and slider position through
 * currentStep.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using AdvancedInspector;
using Assets.Code.Configuration;
using Assets.Code.GameType;
using Assets.Code.Screens;
using Assets.Code.Utils;
using Code.Init;
using Code.Utils;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Android;
using com.beltelor.LORVARELGame.Components.MouseCursor;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.FallbackAds;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELGame.sweet_pricing;
using com.beltelor.LORVARELGame.utilities.packetzoom;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static com.beltelor.LORVARELLib.Functional.F;

namespace Assets.Code.Init 
{
    public partial class Loader : MonoBehaviour, IMB_Awake, IMB_Start, IMB_OnValidate {
        /// <summary>
        /// Scene that loadMain loads additively on top of the loader scene.
        /// </summary>
        [SerializeField, NotNull] RuntimeSceneRef mainScene;
        /// <summary>
        /// Hidden in Awake and destroyed once passed or skipped by startAgeGate.
        /// </summary>
        [SerializeField, NotNull] AgeGate ageGate;
        /// <summary>
        /// Hidden in Awake and destroyed once accepted or when consent was already stored.
        /// </summary>
        [SerializeField, NotNull] ConsentGate consentGate;
        [SerializeField, NotNull] GameObject logo;
        [SerializeField, NotNull] Slider slider;
        [SerializeField, NotNull] Canvas canvas;
        [SerializeField, NotNull] Image sliderFill;
        [SerializeField, NotNull] Text status;
        [SerializeField, NotNull] LoaderStyle loaderStyle;
        [SerializeField, NotNull] AudioListener loaderAudioListener;
        /// <summary>
        /// Status strings shown during loading, plus optional per-stage labels looked up by
        /// stageNameToText.
        /// </summary>
        [SerializeField] Texts texts = default(Texts);
        /// <summary>
        /// Fractions of the scene load operation's progress at which loadMain reports an analytics
        /// progress event, in ascending order; each threshold fires at most once per load.
        /// </summary>
        static readonly ImmutableArray<float> eventsOnProgress = ImmutableArray.Create(0.25f, 0.5f, 0.75f, 1);
        /// <summary>
        /// Static, so it is shared by every Loader; started in initialize and read by registerTime
        /// for the running total.
        /// </summary>
        static readonly Stopwatch total = new Stopwatch();

        /// Scene load progress is interpolated between these values.
        [SerializeField, RangeValue(0, 1)] float sceneLoadStart = 0.2f;
        /// <summary>
        /// The slider is split in two: sceneLoadStart..sceneLoadEnd is driven by scene loading,
        /// sceneLoadEnd..1 by init stages; OnValidate keeps sceneLoadStart no greater than
        /// sceneLoadEnd.
        /// </summary>
        [SerializeField, RangeValue(0, 1)] float sceneLoadEnd = 0.7f;
        /// <summary>
        /// Number of InitStageName values, used by loadProgress as the number of equal slices of
        /// the range after scene loading.
        /// </summary>
        static readonly int REST_TOTAL_STEPS = Enum.GetValues(typeof(InitStageName)).Length;
        [SerializeField, NotNull] ControllerMouseCursor _controllerMouseCursor;
        /// <summary>
        /// Seconds handed to startFetchConfigs as the wait for the background fetch used for
        /// caching.
        /// </summary>
        [SerializeField] float waitForBackgroundFetchForCaching = LORVARELGameLoader.DEFAULT_WAIT_FOR_BACKGROUND_FETCH_FOR_CACHING.seconds;
        /// <summary>How long we wait for local geocoding to finish.</summary>
        [SerializeField] float waitForLocalGeocodingTimeout = 0.5f;
        /// <summary>
        /// configFetchMaxTime picks this value when no cached configs exist and the next one when
        /// they do.
        /// </summary>
        [SerializeField] float waitForConfigsNotCachedS = LORVARELGameLoader.DEFAULT_WAIT_FOR_CONFIGS_NOT_CACHED.seconds;
        [SerializeField] float waitForConfigsCachedS = LORVARELGameLoader.DEFAULT_WAIT_FOR_CONFIGS_CACHED.seconds;
        /// <summary>
        /// Assigned only in the gameStart completion in afterGeocoding, so it is null before that
        /// and must be set before initialize uses it.
        /// </summary>
        ControllerMouseCursor.Init controllerMouseCursor;
        /// <summary>
        /// The cursor is enabled only while this and controllerMouseCursorInScreens are both true;
        /// startInit sets this false and initialize sets it back after the loader scene is
        /// unloaded.
        /// </summary>
        readonly IRxRef<bool> controllerMouseCursorInLoader = RxRef.a(true);
        readonly IRxRef<bool> controllerMouseCursorInScreens = RxRef.a(true);
        /// <summary>
        /// Created in the gameStart completion around the loader canvas, then switched by
        /// initialize to the main scene canvas so the cursor follows.
        /// </summary>
        IRxRef<Canvas> canvasRx;
        /// <summary>
        /// Incremented by every loadProgress call; step 0 maps the slider to 0.
        /// </summary>
        uint currentStep = 0;

        /// <summary>
        /// Reports a stage named like "Progress 25%" through registerTime.
        /// </summary>
        static void progressEvent(
            int percentage, Duration stageDuration, LORVARELAnalytics analytics
        ) => registerTime($"Progress {percentage}%", stageDuration, analytics);

        /// <summary>
        /// Logs at info level and always reports an AE_Loader_StageTiming event. The total is the
        /// static stopwatch's elapsed milliseconds cast to int. When stageStr is null the log shows
        /// the stage duration, for example "stage=120ms".
        /// </summary>
        static void registerTime(
            string name, Duration stageDuration, LORVARELAnalytics analytics, string stageStr = null
        ) {
            var totalDuration = new Duration((int) total.ElapsedMilliseconds);
            if (Log.d.isInfo()) {
                stageStr = stageStr ?? $"stage={stageDuration.millis}ms";
                Log.d.info($"[{nameof(Loader)} stopwatch] {name}: total={totalDuration.millis}ms {stageStr}");
            }
            analytics.report(new AE_Loader_StageTiming(name, stageDuration, totalDuration));
        }

        /// <summary>
        /// Gates and the slider start hidden; the gate flows and initialize activate what they need
        /// later.
        /// </summary>
        public void Awake() {
            consentGate.gameObject.SetActive(false);
            ageGate.gameObject.SetActive(false);
            slider.gameObject.SetActive(false);
        }

        #region Constants

        /// <summary>
        /// None when the generated app part has no PacketZoom data. Otherwise it is true when the
        /// analytics segment value is below the fixed threshold, and false at or above it.
        /// initialize turns this into part of the experiment name.
        /// </summary>
        public static Option<bool> packetZoomUsed {
            get {
                return AppPartCodeGenerated.PacketZoom.map(_ => LORVARELGameAnalytics.segment.value < 1073741823);
            }
        }

        static LORVARELAnalyticsSettings analyticsSettings => LORVARELAnalyticsSettings.instance;

        /// <summary>
        /// Initializes PZAndroid only when the app part supplies an app id and key; its debug logs
        /// are enabled only when debug logging is on.
        /// </summary>
        void initPacketZoom() {
            var opt = AppPartCodeGenerated.PacketZoom;
            if (opt.isSome) {
                var pzPars = opt.get;
                if (Log.d.isDebug()) {
                    Log.d.debug($"{nameof(PZAndroid)}: enabling debug logs");
                    PZAndroid.EnableDebugLogs();
                    Log.d.debug($"Initializing {nameof(PZAndroid)}");
                }
                PZAndroid.Init(pzPars.appId, pzPars.apiKey);
            }
            else {
                if (Log.d.isDebug()) Log.d.debug($"Not initializing {nameof(PZAndroid)} - app id/key not specified.");
            }
        }

        #endregion

        #region InitializationStuff

        /// <summary>
        /// First link of consent, then age gate, then startInit. Acceptance is stored in a player
        /// pref, so after the first accept the dialog is skipped and the gate destroyed straight
        /// away.
        /// </summary>
        void startConsentGate(LORVARELAnalytics analytics, Act<Option<Age>> initialize) {
            var consentPrefVal = PrefVal.player.boolean("agreeded_on_consent", false);
            if (!consentPrefVal.value) {
                analytics.report(new AE_Generic(AE_Generic.Kind.ConsentShown));

                if (Log.d.isDebug()) Log.d.debug($"[{nameof(Loader)}] Starting consent dialog");
                // subscribeForOneEvent means only the first continue click stores consent and
                // moves on to the age gate.
                new ConsentGate.Init(consentGate).continueClicked.subscribeForOneEvent(_ => {
                    consentPrefVal.value = true;
                    Destroy(consentGate.gameObject);
                    analytics.report(new AE_Generic(AE_Generic.Kind.ConsentAccepted));
                    startAgeGate(analytics, initialize);
                });
            }
            else {
                Destroy(consentGate.gameObject);
                startAgeGate(analytics, initialize);
            }
        }

        /// <summary>
        /// A stored date of birth skips the dialog. The foreach over the Option body runs at most
        /// once and returns, so the dialog code below is reached only when no date is stored.
        /// </summary>
        void startAgeGate(LORVARELAnalytics analytics, Act<Option<Age>> initialize) {
            var dateOfBirth = PrefVal.player.custom(
                "date_of_birth", Option<DateTime>.None, SerializedRW.opt(SerializedRW.dateTime)
            );
            foreach (var date in dateOfBirth.value) {
                Destroy(ageGate.gameObject);
                startInit(analytics, date, initialize);
                return;
            }

            if (Log.d.isDebug()) Log.d.debug($"[{nameof(Loader)}] Starting age gate dialog.");
            // The picked date is persisted before startInit, so later launches take the
            // stored-date path above.
            new AgeGate.Init(ageGate, dateOfBirth.value).dateSelected.onComplete(date => {
                Destroy(ageGate.gameObject);
                dateOfBirth.value = date.some();
                analytics.report(new AE_Generic(AE_Generic.Kind.AgeSelected));
                startInit(analytics, date, initialize);
            });
        }

        /// <summary>
        /// Runs once a date of birth is known. It mutes the loader's audio listener and hides the
        /// cursor while in the loader. It initializes monetization data with the consent settings,
        /// then calls the initialize callback with the computed age.
        /// </summary>
        void startInit(
            LORVARELAnalytics analytics, DateTime dateOfBirth, Act<Option<Age>> initialize
        ) {
            loaderAudioListener.gameObject.SetActive(false);
            if (Log.d.isDebug()) Log.d.debug($"[{nameof(Loader)}] Starting init");
            controllerMouseCursorInLoader.value = false;
            // Age.calculate returns an Either; when it yields no right value the age falls back to
            // 0.
            var age = Age.calculate(dateOfBirth, DateTime.Now).rightValue.getOrElse(() => new Age(0));
            LORVARELGameDataMonetization.init(
                Settings.userAllowsDataCollection.value,
                Settings.dataCollectionAllowed(age.some()).value,
                dateOfBirth,
                none<Gender>(),
                analytics, LORVARELGameAnalytics.androidAdvertisingIdClientInfo
            );
            if (Log.d.isDebug()) Log.d.debug($"Player age: {age}");

            initialize(age.some());
        }

        #endregion

        #region Progress handling

        /// <summary>
        /// Width of the slider range given to scene loading; with the defaults 0.2 and 0.7 this is
        /// 0.5.
        /// </summary>
        float sceneLoadRange => sceneLoadEnd - sceneLoadStart;
        /// <summary>
        /// Width left for init stages after scene loading; with the default end of 0.7 this is 0.3.
        /// </summary>
        float restLoadRange => 1 - sceneLoadEnd;

        /// <summary>
        /// Maps scene progress into its slider range: with start 0.2, end 0.7 and p 0.5 the slider
        /// shows 0.2 + 0.5 * 0.5 = 0.45.
        /// </summary>
        void sceneLoadProgress(float p) {
            slider.value = sceneLoadStart + p * sceneLoadRange;
        }

        /// <summary>
        /// Advances the stage part of the bar and optionally replaces the status text; a None text
        /// leaves the previous text showing. Step 0 puts the slider at 0. Step n puts it at
        /// sceneLoadEnd + (n - 1) / REST_TOTAL_STEPS * restLoadRange, so with end 0.7 and ten
        /// stages, step 3 gives 0.7 + 2/10 * 0.3 = 0.76.
        /// </summary>
        void loadProgress(Option<string> statusText) {
            var currentStepToLog = currentStep;

            foreach (var text in statusText)
                status.text = text;

            slider.value = currentStepToLog == 0
                ? 0
                : sceneLoadEnd + (float) (currentStepToLog - 1) / REST_TOTAL_STEPS * restLoadRange;
            if (Log.d.isDebug()) Log.d.debug(
                $"[{nameof(Loader)} {nameof(loadProgress)}] step={currentStepToLog} slider={slider.value} {statusText}"
            );
            // Incremented after the slider is set, so the value above uses the step as it was on
            // entry.
            currentStep++;
        }

        #endregion

        #region Configuration


        /// <summary>
        /// Passed as a function to waitForImmediateCfgEnumerator, which chooses the limit depending
        /// on whether cached configs exist.
        /// </summary>
        Duration configFetchMaxTime(bool hasCached) => Duration.fromSeconds(
            hasCached ? waitForConfigsCachedS : waitForConfigsNotCachedS
        );

        #endregion Configuration

        /// <summary>
        /// Pairs the config version and subversion used to request the flavor-specific game config.
        /// </summary>
        struct CfgVersionData {
            public readonly CfgVer version;
            public readonly CfgSubVer subversion;

            public CfgVersionData(CfgVer version, CfgSubVer subversion) {
                this.version = version;
                this.subversion = subversion;
            }
        }

        /// <summary>
        /// Ponies has no fetched game config, so it gets None and only the common config is
        /// requested. Moto uses its own version, and every other flavor falls to the default
        /// version.
        /// </summary>
        static Option<CfgVersionData> gameCfgVer {
            get {
                switch (FKRsGeneratedBuildInfo.flavor) {
                    case GameFlavor.Moto: return new CfgVersionData(
                        new CfgVer("advanced-2"), AdvancedMotoGameConfig.subversion
                    ).some();
                    case GameFlavor.Ponies: return none<CfgVersionData>();
                    default: return new CfgVersionData(
                        new CfgVer("fkrs-4"), FKRsGameConfig.subversion
                    ).some();
                }
            }
        }

        /// <summary>
        /// Generic so it can stand in any branch of the flavor ternaries in initialize; evaluating
        /// it throws an ArgumentException naming the flavor.
        /// </summary>
        static A unknownFlavor<A>() =>
            throws<A>(new ArgumentException($"Unknown game flavor: {FKRsGeneratedBuildInfo.flavor}"));

        /// <summary>
        /// Changes the shader on the shared default UI material, which affects every Graphic that
        /// uses the default material.
        /// </summary>
        static void setOptimizedDefaultUIShader(Shader shader) =>
            Graphic.defaultGraphicMaterial.shader = shader;

        /// <summary>
        /// Yields once so the loading text is drawn before the load starts. It measures elapsed
        /// time from that point. Each frame the inner loop reports every threshold crossed since
        /// the last frame, so a jump from 0.1 to 0.6 reports 25% and 50% in the same frame.
        /// Progress 100 is reported after the operation is done.
        /// </summary>
        IEnumerator loadMain(LORVARELAnalytics analytics) {
            status.text = texts.loadingMainScene;
            yield return null;
            var startTime = Time.realtimeSinceStartup;
            Fn<Duration> elapsed = () => Duration.fromSeconds(Time.realtimeSinceStartup - startTime);
            progressEvent(0, elapsed(), analytics);
            var sceneLoading = SceneManager.LoadSceneAsync(
                mainScene.sceneName, LoadSceneMode.Additive
            );
            var progressEventIdx = 0;
            while (!sceneLoading.isDone) {
                while (progressEventIdx < eventsOnProgress.Length &&
                       sceneLoading.progress >= eventsOnProgress[progressEventIdx]) {
                    progressEvent(
                        Mathf.RoundToInt(eventsOnProgress[progressEventIdx] * 100), elapsed(), analytics
                    );
                    progressEventIdx++;
                }

                sceneLoadProgress(sceneLoading.progress);
                yield return null;
            }
            progressEvent(100, elapsed(), analytics);
        }

        /// <summary>
        /// Wraps the main scene's miscellaneous setup in the MiscInit stage, so its timing scope
        /// opens and closes around it.
        /// </summary>
        static IEnumerator mainLoaded(
            Main main, StageReporting<InitStageName> stageReporting
        ) {
            stageReporting.start(InitStageName.MiscInit);
            yield return null;
            WaterSplash.init(main.splashGo, main.smokeGo);
            AudioPlayer.init(new AudioPlayer(main.audioBinding));
            main.rateUs.init();
            initGiftiz();
            stageReporting.finish(InitStageName.MiscInit);
        }

        #region Testing

        /// <summary>
        /// Returns the text of the first stageTexts entry for the stage, or None when there is
        /// none, in which case loadProgress keeps the current status.
        /// </summary>
        Option<string> stageNameToText(InitStageName name) =>
            texts.stageTexts.collectFirst(t => (t.stage == name).opt(t.text));

        static void initGiftiz() {
        }

        #endregion


        /// <summary>
        /// Records boot analytics and starts persisting session data. Retention is reported with
        /// the previous session's last bootup before the stored value is replaced. The session
        /// record is then rebuilt with the current bootup time, written back to player prefs on
        /// each change, and given a fresh last-activity time every 30 seconds.
        /// </summary>
        static void onBootup(
            LORVARELAnalytics analytics, Option<Age> playerAge
        ) {
            var lastSessionDataPV = PrefVal.player.custom(
                "last-session-data",
                Option<LastSessionData>.None, SerializedRW.opt(LastSessionData.serializedRW)
            );

            var firstBootUpTime = PrefVal.player.dateTime("first-bootup-date", DateTime.Now);
            // Handlers added to onShow run each time the debug console is shown, registering
            // lazily read values.
            DConsole.instance.onShow += dc => {
                var reg = dc.registrarFor(nameof(Loader));
                reg.register("lastSessionDataPV", () => lastSessionDataPV);
                reg.register("firstBootUpTime", () => firstBootUpTime);
                reg.register("CIBuildInfo", () => CIBuildInfo.buildInfo);

                reg.register("Sprite Packer Build Texture Override", () => 
                    Assets.Generated.SpritePackerBuildSettings.textureOverride);
            };

            analytics.report(new AE_Retention(
                firstBootUpTime.value, 
                lastSessionDataPV.value.map(d => d.lastBootup)
            ));

            TextureSize.registerTextureConsole();
            analytics.report(new AE_Bootup(lastSessionDataPV.value, playerAge, none<Gender>()));

            var lastSessionData = RxRef.a(
                lastSessionDataPV.value.getOrElse(() => LastSessionData.now).withLastBootup(DateTime.Now)
            );
            lastSessionData.subscribe(lsd => {
                if (Log.d.isDebug()) Log.d.debug($"Setting last session data to: {lsd}");
                lastSessionDataPV.value = lsd.some();
            });
            ASync.EveryXSeconds(30, () => {
                lastSessionData.value = lastSessionData.value.withLastActivity(DateTime.Now);
                return true;
            });
        }

        #region Init stage

        /// <summary>
        /// Main init coroutine. It runs stages in a fixed order, and stage starts and finishes must
        /// pair up because each start opens a timing scope that finish closes. It ends by unloading
        /// the loader scene and calling the finishing action provided by InitializationController.
        /// </summary>
        IEnumerator initialize(
            InitData initData, Option<Age> age, Promise<Fn<CurrentScreenInfo>> screenDataP
        ) {
            var analytics = initData.analytics;
            // Starts as never ignoring back presses; the fallback ads controller may extend it
            // below.
            var ignoreBackPresses = new ScreenController.IgnoreBackClicks(() => false);
            slider.gameObject.SetActive(true);
            logo.SetActive(true);
            status.text = texts.startInitialization;

            // Yields so the slider, logo and status become visible before the heavier work.
            yield return null;

            onBootup(analytics, age);

            analytics.report(new AE_ScreenView("Preload screen"));

            // Started here, so reported totals measure from the start of initialization, not from
            // the gates.
            total.Start();

            var log = Log.@default;

            // Every closed scope goes through registerTime, so stage timings reach both the log
            // and analytics.
            ITiming timing = new Timing(data => registerTime(
                data.scope, data.duration, analytics, $"stage={data.durationStr}"
            ));

            // Outer scope covering the whole initialization; it is closed after the final progress
            // update.
            timing.openScope("root");

            // Starting a stage moves the progress bar and opens a named timing scope; finishing
            // closes the innermost scope, so stages must not interleave.
            var stageReporting = new StageReporting<InitStageName>(
                s => {
                    loadProgress(stageNameToText(s));
                    timing.openScope(s.ToString());
                },
                s => timing.closeScope()
            );

            // Reference point from which the later config wait measures how long fetching has
            // already taken.
            var startTime = Duration.fromSeconds(Time.realtimeSinceStartup);

            stageReporting.start(InitStageName.StartFetchConfigs);
            yield return null;

            var urls = LORVARELSettings.configurationUrls;

            // The common game config is always requested; the flavor-specific one only when
            // gameCfgVer returns a version.
            var immediateConfigsData = new ImmediateConfigsData<ImmediateConfigData>(
                new ImmediateConfigData(
                    "game-common", urls.gameCommon,
                    new CfgVer("game-common-1"),
                    GameConfigCommon.subversion
                ).some(),
                gameCfgVer.map(ver => new ImmediateConfigData(
                    "game", urls.game, ver.version, ver.subversion
                ))
            );

            // Fetching starts before the main scene loads so both proceed at the same time.
            var startFetchConfigsStage = LORVARELGameLoader.startFetchConfigs(
                // How long we wait for the background fetch when the caches are
                // invalid as to make sure that next startup the cache will be
                // valid.
                Duration.fromSeconds(waitForBackgroundFetchForCaching),
                initData.deviceGeocoding, age, immediateConfigsData,
                lorvarelCfg: urls.lorvarelGame.some(), xpromoCfg: urls.xpromo,
                analytics: analytics, log: log
            );

            stageReporting.finish(InitStageName.StartFetchConfigs);
            // Scene loading is not a reported stage; it drives the slider through
            // sceneLoadProgress, and the next stage jumps it to sceneLoadEnd.
            yield return loadMain(analytics);

            // The main scene must contain a Main component; it is found only after the additive
            // load finishes.
            var main = FindObjectOfType<Main>();

            setOptimizedDefaultUIShader(main.optimizedUIDefaultShader);
            // Without game data the coroutine stops here, leaving the loader scene in place.
            if (!main.gameData) {
                Log.d.error($"{nameof(Main)}#{nameof(main.gameData)} is not set!");
                yield break;
            }

            yield return mainLoaded(main, stageReporting);

            stageReporting.start(InitStageName.WaitingForConfigs);
            yield return null;

            // -------- Wait for immediate configs ----------

            yield return startFetchConfigsStage.waitForImmediateCfgEnumerator(
                startTime, configFetchMaxTime, analytics, log
            );

            stageReporting.finish(InitStageName.WaitingForConfigs);
            stageReporting.start(InitStageName.ParsingGameConfig);

            yield return null;

            // ------------- Parse configs ------------

            var gameDataFKROpt = opt(main.gameData as DataForGameTypeFKR);

            // Only FKR game data carries these overrides; for other data types both stay None and
            // feed the fkrs defaults only in that flavor.
            Option<float> baseChanceOpt = gameDataFKROpt
                .flatMap(data => data.baseCarWinningChanceOpt.value);

            Option<ImmutableArray<uint>> guaranteedCarUnlocksOpt = gameDataFKROpt
                .flatMap(data => data.guaranteedCarWinningAfterOpt.value)
                .map(ImmutableArray.Create);

            // Optional; when present it is used to ignore back presses and is offered to config
            // parsing.
            var interstitialFallbackControllerOpt = FallbackAdsModule.tryLoadController(analytics);

            // Chains the previous predicate so back presses are ignored while a fallback ad is
            // displaying or whenever the earlier rule said so.
            foreach (var controller in interstitialFallbackControllerOpt) {
                var old = ignoreBackPresses;
                ignoreBackPresses = () => controller.isDisplaying || old();
            }

            var interstitialCfgOpt = interstitialFallbackControllerOpt.map(controller => new
                FallbackAdsCfg(() => controller.interstitialFn)
            );

            // Chooses parser and default config by flavor: Moto, Ponies (a constant config), or
            // OnlineFotos. Any other flavor reaches unknownFlavor and throws; only the chosen
            // ternary branch is evaluated, so it throws only then.
            var parseConfigsStage = startFetchConfigsStage.parseConfigs(
                Config.configPathedParser("game", GameConfigCommon.parser),
                DefaultGameConfigs.common,
                Config.configPathedParser("game",
                    FKRsGeneratedBuildInfo.flavor == GameFlavor.Moto
                        ? AdvancedMotoGameConfig.parser.map(_ => _ as IImmediateConfig)
                        : FKRsGeneratedBuildInfo.flavor == GameFlavor.Ponies ? Config
                                .constantParser((IImmediateConfig) PonyGameConfig.instance)
                            : FKRsGeneratedBuildInfo.flavor == GameFlavor.OnlineFotos
                                ? FKRsGameConfig.parser.map(_ => _ as IImmediateConfig)
                                : unknownFlavor<Config.Parser<IImmediateConfig>>()
                ),
                (
                    FKRsGeneratedBuildInfo.flavor == GameFlavor.Moto
                        ? (IImmediateConfig) DefaultGameConfigs.advanced
                        : FKRsGeneratedBuildInfo.flavor == GameFlavor.Ponies
                            ? PonyGameConfig.instance
                            : FKRsGeneratedBuildInfo.flavor == GameFlavor.OnlineFotos
                                ? DefaultGameConfigs.fkrs(
                                    baseChanceOpt, guaranteedCarUnlocksOpt
                                )
                                : unknownFlavor<IImmediateConfig>()
                ),
                GeneratedBuildInfo.bundleIdentifier,
                analytics, log, interstitialCfgOpt, timing
            );

            // With testing shortcuts on, the frame rate from config is not applied.
            if (!TestingShortcuts.enabled) {
                var fps = parseConfigsStage.immediateConfigs.gameCommon.targetFPS;
                if (log.isDebug()) log.debug($"Setting target FPS to {fps}.");
                Application.targetFrameRate = fps;
            }
            else {
                if (log.isDebug()) log.debug("Ignoring config FPS, because we are in development.");
            }

            // Debug entries to read or set the target frame rate (15, 30, 45, 60) and to show or
            // hide an FPS meter.
            DConsole.instance.onShow += dc => {
                var targetFpsRegistrar = dc.registrarFor("FPS");
                targetFpsRegistrar.register("targetFrameRate", () => Application.targetFrameRate);
                for (var debugFps = 15; debugFps <= 60; debugFps += 15) {
                    // The for loop variable is shared across iterations, so each closure needs its
                    // own copy to keep its own rate.
                    var f = debugFps;
                    targetFpsRegistrar.register($"target fps={debugFps}", () => {
                        Application.targetFrameRate = f;
                        return f;
                    });
                }

                // Shared by the show and hide entries registered during one console show.
                HUDFPS hudfps = null;
                targetFpsRegistrar.register(
                    "Show FPS meter", () => hudfps = HUDFPS.create()
                );

                targetFpsRegistrar.register(
                    "Hide FPS meter", () => opt(hudfps), hfps => {
                        Destroy(hudfps.gameObject);
                        hudfps = null;
                    }
                );
            };

            // Combines the experiment name. PacketZoom used plus server "exp" gives
            // "PacketZoom|exp", and unused with no server name gives "Non-PZ". With no PacketZoom
            // part the server name is used as is.
            var packetZoomExperimentName = packetZoomUsed.map(used => used ? "PacketZoom" : "Non-PZ");
            var serverExperimentName = parseConfigsStage.immediateConfigs.gameCommon.analytics.experimentName;
            var experimentName = packetZoomExperimentName.fold(serverExperimentName, pzName =>
                serverExperimentName.fold(pzName, s => $"{pzName}|{s}").some()
            );
            if (log.isDebug()) log.debug($"Setting experiment name to {experimentName}");
            // Completing this promise resolves the experiment name future that the analytics stack
            // was built with.
            initData.experimentNameP.complete(experimentName);

            DConsole.instance.onShow += dc => {
                var debug = dc.registrarFor(nameof(parseConfigsStage));
                debug.register("gameCommon", () => parseConfigsStage.immediateConfigs.gameCommon);
                debug.register("game", () => parseConfigsStage.immediateConfigs.game);

                debug.register(
                    "deviceGeocoding", () => parseConfigsStage.deviceGeocoding
                );
                // Resolution switch entries are registered only outside the editor; each switches
                // to full screen at that size.
                if (!Application.isEditor) {
                    var resolutions = new[] {
                        new Size(2560, 1440),
                        new Size(1920, 1080),
                        new Size(1366, 768),
                        new Size(1334, 750),
                        new Size(1280, 720),
                        new Size(1136, 640),
                        new Size(854, 480),
                        new Size(640, 360),
                        new Size(2048, 1536),
                        new Size(1024, 768),
                        new Size(960, 720),
                        new Size(800, 600),
                        new Size(640, 480)
                    };
                    var changeRes = dc.registrarFor("Change resolution");
                    Act<DConsoleRegistrar, string, Size> register = (reg, text, res) => {
                        reg.register($"{text}: {res.width}x{res.height}", () => {
                            if (log.isDebug()) log.debug($"Setting resolution to {res.width}x{res.height}");
                            Screen.SetResolution(res.width, res.height, true);
                        });
                    };

                    // The first entry returns to the screen's current resolution as read when the
                    // console is shown.
                    register(changeRes, "Default resolution", Screen.currentResolution.mapVal(res => new Size(res.width, res.height)));
                    foreach (var res in resolutions) {
                        register(changeRes, "Set res to", res);
                    }
                }
            };

            // A value of 0 means LORVARELConfig starts now, during the load, instead of at a later
            // level load.
            if (parseConfigsStage.immediateConfigs.gameCommon.init.initLORVARELConfigAtNthLevelLoad == 0) {
                // Any other value leaves initialization of this subsystem for later.
                if (log.isDebug()) log.debug("Trying to init LORVARELConfig at load.");
                parseConfigsStage.lorvarelCfgSubsystem.tryInit();
            }

            stageReporting.finish(InitStageName.ParsingGameConfig);

            // Moves the mouse cursor onto the main scene's canvas.
            canvasRx.value = main.canvas;

            // Present only when a promotion is configured, the device country is known and initFor
            // yields a value for that country.
            var ggPromotion = main.gameData.greedyGamePromotion.value
                .SelectMany(promotion => initData.deviceGeocoding,
                    (promotion, geo) => new { promotion, geo })
                .SelectMany(a => a.promotion.initFor(a.geo.countryCode),
                    (a, init) => init);

            // The promise goes to InitializationController; its value is read as the finishing
            // action after the loader scene is unloaded.
            Promise<Action> onInitializationFinishedP;
            var onInitializationFinishedF = Future<Action>.async(out onInitializationFinishedP);

            yield return InitializationController.init(
                stageReporting, main, parseConfigsStage,
                analytics, analyticsSettings, timing, log, main.canvasCamera, 
                controllerMouseCursor, controllerMouseCursorInScreens,
                age, Settings.dataCollectionAllowed(age),
                ignoreBackPresses, initData.sweetPricing, ggPromotion,
                onInitializationFinishedP, screenDataP
            );

            // Collects garbage once after all init work, inside its own timed stage.
            stageReporting.start(InitStageName.GC);
            yield return null;
            GC.Collect();
            stageReporting.finish(InitStageName.GC);

            // Last progress step with the loaded text.
            loadProgress(texts.loaded.some());
            yield return null;
            // Closes the root scope, which reports the total init time.
            timing.closeScope();

            var loaderScene = SceneManager.GetSceneByName(SRScenes.Loader.name);
            yield return SceneManager.UnloadSceneAsync(loaderScene);
            // Re-enables the cursor from the loader side only after the loader scene is gone.
            controllerMouseCursorInLoader.value = true;
            // If the controller never completed the promise, an error is logged and no finishing
            // action runs.
            var finishInit = onInitializationFinishedF.value.getOrNull();
            if (finishInit == null) {
                log.error($"{nameof(Loader)} finished initializing, but there is no {nameof(finishInit)} that can be ran!");
            } else {
                finishInit();
            }
        }

        /// <summary>
        /// None when the app part lacks sweet pricing data. The device model is always sent, and
        /// the country is added only when geocoding produced a result.
        /// </summary>
        static Option<SweetPricingInit> initSweetPricing(Option<GeocodeResult> deviceGeocoding) {
            return AppPartCodeGenerated.SweetPricing.map(data => new SweetPricingInit(
                SweetPricing.create(Log.@default, data.appKey, new Dictionary<string, string> {
                        { "device_model", SystemInfo.deviceModel }
                    }
                    .addOptAnd("country", deviceGeocoding.map(_ => _.countryCode))), 
                data.storeId
            ));
        }

        /// <summary>
        /// Builds the analytics and init data once geocoding has resolved. Screen data and
        /// experiment name start as unresolved futures that initialize completes later. Until
        /// screen data is completed, analytics sees the screen as "Loader".
        /// </summary>
        private void afterGeocoding(Option<GeocodeResult> deviceGeocoding) {
            Promise<Fn<CurrentScreenInfo>> screenDataP;
            var sweetPricing = initSweetPricing(deviceGeocoding);
            Promise<Option<string>> experimentNameP;
            var experimentNameF = Future<Option<string>>.async(out experimentNameP);

            Future<Fn<CurrentScreenInfo>> screenDataF =
                Future<Fn<CurrentScreenInfo>>.async(out screenDataP);

            Fn<CurrentScreenInfo> getCurrentScreenData = () =>
                screenDataF.value.fold(new CurrentScreenInfo("Loader", none<string>()), fn => fn());

            LORVARELAnalytics analytics;
            // Testing shortcuts switch to a development analytics stack, which reports to crunchy
            // only when the build sets a custom crunchy URL.
            if (!TestingShortcuts.enabled) {
                analytics = LORVARELGameAnalytics.stack(
                    deviceGeocoding, experimentNameF, analyticsSettings, Log.@default,
                    getCurrentScreenData
                );
            }
            else {
                analytics = new LORVARELAnalyticsStackDevel(
                    GeneratedBuildInfo.customCrunchyUrl.map(_ => LORVARELGameAnalytics.crunchy(
                        deviceGeocoding, experimentNameF, getCurrentScreenData
                    )), Log.@default
                );
            }
            var initData = new InitData(deviceGeocoding: deviceGeocoding, analytics: analytics, experimentNameP: experimentNameP, sweetPricing: sweetPricing);
            // Explanations load only for Android builds; a load failure is logged and yields None.
            var androidPermissionAskerExplanations = GeneratedBuildInfo.buildTargetAndroid
                ? AndroidPermissionAskerExplanations.loadFromResource().getOrLog(
                    "Can't load android permission explanations!", this
                )
                : none<AndroidPermissionAskerExplanations>();

            // Everything below waits for game start to complete, including the canvas and cursor
            // setup that initialize relies on.
            LORVARELGame.gameStart(
                analytics, androidPermissionAskerExplanations: androidPermissionAskerExplanations
            ).onComplete(_ => {
                canvasRx = new RxRef<Canvas>(canvas);

                controllerMouseCursor = new ControllerMouseCursor.Init(
                    _controllerMouseCursor, canvasRx, (int) SRSortingLayers.Foreground
                );
                // The subscription lives while this game object does, keeping the cursor enabled
                // only when both flags are true.
                controllerMouseCursorInLoader.zip(controllerMouseCursorInScreens).subscribeWhileAlive(
                    gameObject, t => controllerMouseCursor.enabled.value = t._1 && t._2
                );

                logo.SetActive(false);

                Act<Option<Age>> startInitialize = age => ASync.StartCoroutine(initialize(initData, age, screenDataP));
                // The kidsplace variant and builds without the ads part skip both gates and start
                // with no age; otherwise consent comes first.
                if (GeneratedBuildInfo.gameVariantName.exists("kidsplace")) {
                    startInitialize(none<Age>());
                } else if (Parts.tlpgame_ads) {
                    startConsentGate(analytics, startInitialize);
                } else {
                    startInitialize(none<Age>());
                }

                loaderStyle.loadingBarStyle.applyStyle(sliderFill);
            });
        }

        /// <summary>
        /// A Left result and a Right None both reach afterGeocoding as None.
        /// </summary>
        private void onGeocoded(Either<Duration, Option<GeocodeResult>> e) {
            afterGeocoding(e.rightValue.flatten());
        }

        /// <summary>
        /// Values gathered in afterGeocoding and passed into the initialize coroutine.
        /// </summary>
        private struct InitData {
            public readonly Option<GeocodeResult> deviceGeocoding;
            public readonly LORVARELAnalytics analytics;
            public readonly Promise<Option<string>> experimentNameP;
            public readonly Option<SweetPricingInit> sweetPricing;

            public InitData(Option<GeocodeResult> deviceGeocoding, LORVARELAnalytics analytics, Promise<Option<string>> experimentNameP, Option<SweetPricingInit> sweetPricing) {
                this.deviceGeocoding = deviceGeocoding;
                this.analytics = analytics;
                this.experimentNameP = experimentNameP;
                this.sweetPricing = sweetPricing;
            }
        }

        #endregion

        

        #region Serialization stuff

        /// <summary>
        /// Status text for one init stage, edited in the inspector.
        /// </summary>
        [Serializable]
        struct InitStageText { public InitStageName stage; public string text; }

        [Serializable]
        struct Texts {
            public InitStageText[] stageTexts;
            public string startInitialization;
            public string loadingMainScene;
            public string loaded;
        }

#endregion

        /// <summary>
        /// Clamps the slider split: start 0.8 with end 0.7 becomes start 0.7 and end 0.7, so
        /// sceneLoadRange never goes negative.
        /// </summary>
        public void OnValidate() {
            sceneLoadStart = Math.Min(sceneLoadStart, sceneLoadEnd);
            sceneLoadEnd = Math.Max(sceneLoadStart, sceneLoadEnd);
        }
    }
}
