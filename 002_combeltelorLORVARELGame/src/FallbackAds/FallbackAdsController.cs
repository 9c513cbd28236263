/*
 * Shows full-screen interstitials that advertise other apps, for use when no other ad is shown.
 * The MonoBehaviour hides its canvas on Awake and keeps it alive across scene loads. The nested
 * Init wraps a controller instance and a list of interstitials, and exposes a show function only
 * when that list is non-empty. Each show advances a round-robin index stored in player prefs, then
 * loads the texture asynchronously. It then plays one randomly picked pair of appear and close
 * tween sequences. Clicking exit or download runs the close animation, after which the canvas is
 * hidden, the display flag is cleared and the texture is unloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Rect = UnityEngine.Rect;
using Resources = UnityEngine.Resources;
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELGame.FallbackAds {
  public class FallbackAdsController : MonoBehaviour, IMB_Awake {
    [SerializeField, NotNull] Canvas interstitialCanvas;
    [SerializeField, NotNull] UIClickForwarder downloadGameButton;
    [SerializeField, NotNull] UIClickForwarder exitButton;
    [SerializeField, NotNull] RawImage imageToDisplay;
    [SerializeField, NotNull] Image interstitialBackground;

    /// <summary>
    /// Hiding the canvas here is what makes Init start with isDisplaying false, and
    /// DontDestroyOnLoad keeps the canvas across scene changes.
    /// </summary>
    public void Awake() {
      interstitialCanvas.gameObject.SetActive(false);
      DontDestroyOnLoad(interstitialCanvas.gameObject);
    }

    /// <summary>
    /// Durations are read as seconds. interstitialShowFor is the delay, after the appear animation
    /// completes, before the exit button pops in.
    /// </summary>
    [SerializeField] Duration interstitialAppearIn = 1.second();
    [SerializeField] Duration interstitialShowFor = 3.seconds();
    [SerializeField] Duration interstitialCloseIn = 1.second();

    /// <summary>
    /// Owns the runtime state for one controller instance. Dispose removes the debug console
    /// handler registered in the constructor.
    /// </summary>
    public class Init : IDisposable {
      readonly FallbackAdsController backing;
      readonly DisposableTracker tracker = new DisposableTracker();
      readonly Fn<StartToEndAnimation> getRandomAnimation;
      /// <summary>
      /// Persisted across sessions with a default of -1, so the first show ever uses index 0.
      /// </summary>
      readonly PrefVal<int> lastShownInterstitialIdx;
      /// <summary>
      /// These values are captured once so that startDisplay can undo what a previous close
      /// animation left behind, such as zero alpha or zero scale.
      /// </summary>
      readonly Vector3 initialBackgroundScale;
      readonly float initialBackgroundAlpha;
      readonly float initialInterstitialAlpha;
      /// <summary>
      /// None when no interstitials survive filtering. When present, the function reports success
      /// as soon as it is called, before the texture has loaded.
      /// </summary>
      public readonly Option<ShowInterstitialFn> interstitialFn;
      readonly ImmutableList<FallbackInterstitialRuntime> interstitials;
      readonly LORVARELAnalytics analytics;
      IObservable<Unit> onDownloadClick => backing.downloadGameButton.onClick;
      IObservable<Unit> onExitClick => backing.exitButton.onClick;

      public bool isDisplaying { get; private set; }

      public Init(
        FallbackAdsController backing,
        IEnumerable<FallbackInterstitialRuntime> interstitials,
        LORVARELAnalytics analytics
      ) {
        this.backing = backing;
        this.analytics = analytics;

        // Reads the canvas, which Awake has hidden, so a new controller is not displaying.
        isDisplaying = backing.interstitialCanvas.gameObject.activeSelf;

        var animations = new[] {
          new StartToEndAnimation(fadeInInterstitial, fadeOutInterstitial),
          new StartToEndAnimation(scaleOutAndSpinInterstitial, scaleInAndSpinInterstitial),
          new StartToEndAnimation(dropInInterstitial, dropOutInterstitial)
        };
        // Each call picks one of the three appear/close pairs, so one show uses the start and end
        // of the same pair.
        getRandomAnimation = () => animations.random().get;

        initialBackgroundScale = backing.interstitialBackground.transform.localScale;
        initialBackgroundAlpha = backing.interstitialBackground.color.a;
        initialInterstitialAlpha = backing.imageToDisplay.color.a;

        lastShownInterstitialIdx = PrefVal.player.integer("FallbackAdsController|lastShownInterstitialIdx", -1);
        this.interstitials = interstitials.ToImmutableList();
        interstitialFn = this.interstitials.nonEmpty().opt(new ShowInterstitialFn(a => {
          showInterstitial(a);
          return AdShowResult.success;
        }));

        // The handler is removed again through the tracked Subscription when Init is disposed.
        DConsole.instance.onShow += onDConsoleShow;
        tracker.track(new Subscription(() => {
          if (Log.d.isDebug()) Log.d.debug($"Unsubscribing from handlers: {this}");
          DConsole.instance.onShow -= onDConsoleShow;
        }));
      }

      void showInterstitial(ReportAdEvents report) {
        // A call while an interstitial is loading or on screen is ignored, so displays never
        // overlap.
        if (isDisplaying) return;
        isDisplaying = true;

        // The index is advanced before loading. With 3 interstitials and a stored 2, (2+1)%3 = 0,
        // and a fresh -1 gives 0. The modulo also keeps an index stored for a longer list within
        // range.
        lastShownInterstitialIdx.value = (lastShownInterstitialIdx.value + 1) % interstitials.Count;
        var interstitial = interstitials[lastShownInterstitialIdx.value];
        // The ResourceRequest in _1 is ignored, and only the completion future is used.
        interstitial.loadSpriteASync()._2.onComplete(errorOrTexture => errorOrTexture.voidFold(
          error => {
            Log.d.error($"Error while loading {interstitial}: {error}");
            // The flag is cleared so a later call can try again, and that call moves on to the
            // next interstitial because the index has already advanced.
            backing.interstitialCanvas.gameObject.SetActive(false);
            isDisplaying = false;
          }, texture => {
            backing.interstitialCanvas.gameObject.SetActive(true);
            // The image stays hidden until the chosen start animation's OnStart callback activates
            // it.
            backing.imageToDisplay.gameObject.SetActive(false);
            backing.imageToDisplay.texture = texture;

            // Runs only after the close animation finishes, because the returned future completes
            // from close's end tween.
            startDisplay(interstitial, report).onComplete(_ => {
              backing.interstitialCanvas.gameObject.SetActive(false);
              isDisplaying = false;

              backing.imageToDisplay.texture = null;
              // The texture is detached from the RawImage first, then unloaded so it does not stay
              // in memory between shows.
              Resources.UnloadAsset(texture);
            });
          })
        );
      }

      /// <summary>
      /// Reports Shown to the caller and to analytics immediately. The future completes only when
      /// the user clicks exit or download and the close animation ends.
      /// </summary>
      Future<Unit> startDisplay(FallbackInterstitialRuntime interstitialInfo, ReportAdEvents report) => Future<Unit>.async(p => {
        report(AdEvent.Shown);
        analytics.report(new AE_LORVARELAds_FallbackInterstitial(AE_LORVARELAds_FallbackInterstitial.Kind.Shown, interstitialInfo.androidSKU));

        // Alpha and scale are reset because fade and scale close animations leave them at zero.
        backing.interstitialBackground.color = backing.interstitialBackground.color.withAlpha(initialBackgroundAlpha);
        backing.imageToDisplay.color = backing.imageToDisplay.color.withAlpha(initialInterstitialAlpha);
        backing.interstitialBackground.transform.localScale = initialBackgroundScale;

        var animations = getRandomAnimation();

        // The exit button is hidden while the interstitial appears. Once the appear animation
        // completes, the button scales up from zero after the interstitialShowFor delay.
        animations.start(backing.interstitialAppearIn.seconds).OnStart(
            () => {
              backing.exitButton.gameObject.SetActive(false);
              backing.imageToDisplay.gameObject.SetActive(true);
            })
          .OnComplete(() => {
            backing.exitButton.gameObject.SetActive(true);
            scaleOutTween(backing.exitButton.transform, 0.3f).SetDelay(backing.interstitialShowFor.seconds).Play();
          })
          .Play();

        // These are empty placeholders so close can dispose them. The lambdas capture the
        // variables themselves, so they see the real subscriptions assigned below.
        ISubscription exitClickSub = Subscription.empty;
        ISubscription downloadClickSub = Subscription.empty;
        // Disposing both click subscriptions first stops further clicks on either button from
        // reaching this display.
        Action close = () => {
          exitClickSub.Dispose();
          downloadClickSub.Dispose();
          backing.exitButton.gameObject.SetActive(false);

          animations.end(backing.interstitialCloseIn.seconds).OnComplete(() => p.complete(F.unit)).Play();
        };

        exitClickSub = onExitClick.subscribe(_ => {
          report(AdEvent.Closed);
          close();
        });
        downloadClickSub = onDownloadClick.subscribe(_ => {
          // The link is joined to the tracking query with "&", so it is expected to already hold a
          // query part, as the store link from setLinkToGooglePlay does with "?id=".
          var queryString = GooglePlayTracking.queryStringPart(
            productShortName: GeneratedBuildInfo.productShortName, source: "fallback_ads"
          );
          analytics.report(new AE_LORVARELAds_FallbackInterstitial(
            AE_LORVARELAds_FallbackInterstitial.Kind.Clicked, interstitialInfo.androidSKU
          ));
          report(AdEvent.Clicked);
          Application.OpenURL($"{interstitialInfo.link.s()}&{queryString.s()}");
          close();
        });
      });

      /// <summary>
      /// These actions are registered each time the debug console is shown. The display action does
      /// nothing when there are no interstitials.
      /// </summary>
      void onDConsoleShow(DConsole dc) {
        var rootRegistrar = dc.registrarFor(nameof(FallbackAdsController));
        rootRegistrar.register("Are there fallback interstitials?", () => interstitials.nonEmpty());
        rootRegistrar.register("Display fallback interstitial", () => {
          foreach (var f in interstitialFn) {
            f(_ => { });
          }
        });
      }

      public void Dispose() => tracker.Dispose();

      /// <summary>
      /// From() animates from zero up to the current scale, so the transform grows into view.
      /// </summary>
      static Tween scaleOutTween(Transform transform, float scaleOutTime) =>
        transform.DOScale(Vector3.zero, scaleOutTime).From().Pause();

      static Tween scaleInTween(Transform transform, float scaleInTime) =>
        transform.DOScale(Vector3.zero, scaleInTime).Pause();

      /// <summary>
      /// Turns `times` full rotations about Z. For example, -2 gives -720 degrees, and
      /// FastBeyond360 keeps every turn instead of taking the shortest path.
      /// </summary>
      static Tween spinTween(Transform transform, int times, float spinTime) =>
        transform.DORotate(new Vector3(0, 0, times) * 360, spinTime, RotateMode.FastBeyond360).Pause();

      static Tween fadeInTween(RawImage image, float fadeTime) =>
        image.DOFade(0, fadeTime).From().Pause();

      static Tween fadeOutTween(RawImage image, float fadeTime) =>
        image.DOFade(0, fadeTime).Pause();

      /// <summary>
      /// Starts one rect height above the current position and bounces down to it.
      /// </summary>
      static Tween dropFromAboveScreen(RectTransform transform, float dropTime) {
        var height = transform.rect.height;
        var currentPosition = transform.position;
        var newPos = currentPosition.y + height;
        return transform.DOMoveY(newPos, dropTime).From().SetEase(Ease.OutBounce).Pause();
      }

      /// <summary>
      /// Moves down one rect height. On complete it restores the original position so the next
      /// drop-in starts from the right place.
      /// </summary>
      static Tween dropBelowScreen(RectTransform transform, float dropTime) {
        var height = transform.rect.height;
        var currentPosition = transform.position;
        var newPos = currentPosition.y - height;
        return transform.DOMoveY(newPos, dropTime).SetEase(Ease.InBack).OnComplete(() => { transform.position = currentPosition; }).Pause();
      }

      /// <summary>
      /// The background grows from zero while spinning two turns one way. A punch scale of 1/8 with
      /// vibrato 7 and elasticity 0.7 then follows.
      /// </summary>
      TimedSequence scaleOutAndSpinInterstitial => t => DOTween.Sequence()
        .Append(scaleOutTween(backing.interstitialBackground.transform, t)).Join(spinTween(backing.interstitialBackground.transform, -2, t))
        .Append(backing.interstitialBackground.transform.DOPunchScale(Vector3.one / 8, t,7, 0.7f)).Pause();

      /// <summary>
      /// Shrinks the background to zero while spinning two turns the other way. startDisplay later
      /// restores the scale.
      /// </summary>
      TimedSequence scaleInAndSpinInterstitial => t => DOTween.Sequence()
        .Append(scaleInTween(backing.interstitialBackground.transform, t)).Join(spinTween(backing.interstitialBackground.transform, 2, t)).Pause();

      TimedSequence fadeInInterstitial => t => DOTween.Sequence()
        .Append(backing.interstitialBackground.DOFade(0, t).From()).Join(fadeInTween(backing.imageToDisplay, t)).Pause();

      TimedSequence fadeOutInterstitial => t => DOTween.Sequence()
        .Append(backing.interstitialBackground.DOFade(0, t)).Join(fadeOutTween(backing.imageToDisplay, t)).Pause();

      TimedSequence dropInInterstitial => t => DOTween.Sequence()
        .Append(dropFromAboveScreen(backing.interstitialBackground.rectTransform, t)).Pause();

      TimedSequence dropOutInterstitial => t => DOTween.Sequence()
        .Append(dropBelowScreen(backing.interstitialBackground.rectTransform, t)).Pause();
    }

    struct StartToEndAnimation {
      public readonly TimedSequence start;
      public readonly TimedSequence end;

      public StartToEndAnimation(TimedSequence start, TimedSequence end) {
        this.start = start;
        this.end = end;
      }
    }

    /// <summary>
    /// Builds a paused sequence whose tweens last the given number of seconds. The caller is
    /// responsible for calling Play.
    /// </summary>
    delegate Sequence TimedSequence(float time);
  }
}
