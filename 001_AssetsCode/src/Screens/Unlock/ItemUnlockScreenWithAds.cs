/*
 * Adds a watch-ad button to the unlock screen. A click tries to show a rewarded ad through the ads
 * future, and watchedIncentivized fires when the video reports it was watched. With testing
 * shortcuts enabled, the button is visible from the start, and a click that starts no ad fires the
 * event directly. On each enter the screen follows whether an incentivized ad is available,
 * reporting this to analytics and toggling the button; disable drops that subscription.
 */
using System;
using Assets.Code.Utils;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Code.Screens.Unlock {
  public abstract class ItemUnlockScreenWithAds : ItemUnlockScreen {
    #pragma warning disable CS0649
    [SerializeField, FormerlySerializedAs("watchAds")] UIClickForwarder _watchAd;
    #pragma warning restore CS0649

    public abstract class Init : ItemUnlockScreen.Init {
      readonly ItemUnlockScreenWithAds backing;
      readonly LORVARELAnalytics analytics;
      readonly IRxVal<Option<LORVARELAds>> adsRx;

      public UIClickForwarder watchAd => backing._watchAd;

      readonly Subject<Unit> _watchedIncentivized = new Subject<Unit>();
      public IObservable<Unit> watchedIncentivized => _watchedIncentivized;
      
      protected Init(
        ItemUnlockScreenWithAds backing, Future<LORVARELAds> adsF, LORVARELAnalytics analytics, 
        Screens.enums.ScreensEnum screenType, string nameSuffix = null
      ) : base(backing, screenType, nameSuffix) {
        this.backing = backing;
        this.analytics = analytics;
        // The future becomes a reactive value that stays empty until the ads object is ready.
        adsRx = adsF.toRxVal();

        backing._watchAd.gameObject.SetActive(allowFakeWatchingAds);
        backing._watchAd.onClick.subscribe(_ => {
          // The fold is true only when ads are ready and showRewarded returned a result, meaning
          // an ad started; false means nothing was shown.
          if (
            !adsRx.value.fold(false, ads => 
              ads.showRewarded(this.analyticsScreenName()).fold(false, result => {
                result.videoWatched.onComplete(watched => {
                  if (watched) _watchedIncentivized.push(new Unit());
                });
                return true;
              })
            ) && allowFakeWatchingAds
          ) {
            _watchedIncentivized.push(new Unit());
          }
        });
      }

      ISubscription incentivizedAdSubscription = Subscription.empty;

      public override void onEnter() {
        base.onEnter();
        // The subscription is replaced on every enter and cancelled in disable, so the two calls
        // are expected in pairs.
        incentivizedAdSubscription = IncentivizedScreenHelper.hasIncentivized(adsRx).subscribe(hasInc => {
          analytics.report(new AE_LORVARELAds_IncentivizedButtonRender(hasInc, this.analyticsScreenName()));
          backing._watchAd.gameObject.SetActive(hasInc || allowFakeWatchingAds);
        });
      }

      public override void disable() {
        base.disable();
        incentivizedAdSubscription.unsubscribe();
      }

      /// <summary>
      /// Tied to the global testing-shortcuts switch.
      /// </summary>
      static bool allowFakeWatchingAds => TestingShortcuts.enabled;

      public override bool hasActiveButtons => base.hasActiveButtons || backing._watchAd.gameObject.activeSelf;
    }
  }
}
