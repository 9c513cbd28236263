using Assets.Code.Models;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.ScreenElements;
using Assets.Code.Screens.Unlock;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens {
  /// <summary>One button per world (a clone of world, named after it): an unlocked world opens its level select, a locked one the unlock screen.</summary>
  public partial class WorldSelectBinding : ScreenBehaviour {
    public UIClickForwarder world;

    public partial class Init : DefaultScreen {
      readonly WorldSelectBinding backing;

      public Init(WorldSelectBinding backing, Worlds worlds, IObserver<ScreenEvent> events) : base(ScreensEnum.WorldSelect) {
        this.backing = backing;
        backing.world.gameObject.SetActive(false);
        foreach (var world in worlds.all) {
          var button = UnityEngine.Object.Instantiate(backing.world, backing.world.transform.parent);
          button.name = world.binding.name;
          button.gameObject.SetActive(true);
          button.onClick.subscribe(_ => {
            worlds.selected.value = world;
            events.push(new ScreenEventOpenScreen(worlds.unlocked(world) ? ScreensEnum.LevelSelect : ScreensEnum.WorldUnlock));
          });
        }
      }

      public override GameObject gameObject => backing.gameObject;
    }
  }

  /// <summary>
  /// The selected world's level select: its elements (children) get the fuel once and the world on each entry; a level
  /// button uses a unit of fuel and plays the level (nothing while the tank is empty); the refill button shows a rewarded
  /// video, and one watched to the end fills the tank.
  /// </summary>
  public partial class LevelSelectBinding : ScreenBehaviour {
    public partial class Init : DefaultScreen {
      readonly LevelSelectBinding backing;
      readonly Worlds worlds;
      readonly IObserver<ScreenEvent> events;
      readonly ILog log;

      public Init(
        LevelSelectBinding backing, Worlds worlds, Future<LORVARELAds> adsF, IObserver<ScreenEvent> events, ILog log
      ) : base(ScreensEnum.LevelSelect) {
        this.backing = backing;
        this.worlds = worlds;
        this.events = events;
        this.log = log;
        foreach (var element in backing.GetComponentsInChildren<IAdvancedScreenElement>(true)) element.initAdvanced(worlds.fuel);
        foreach (var panel in backing.GetComponentsInChildren<LevelSelectPanelBase>(true))
          panel.levelButtonClick.subscribe(level => play(worlds.selected.value, level));
        foreach (var fuel in backing.GetComponentsInChildren<WorldFuel>(true))
          fuel.refillClick.subscribe(_ =>
            adsF.value.flatMap(ads => ads.showRewarded(this.analyticsScreenName()).map(result => result.videoWatched))
              .getOrElse(Future.successful(false)).onComplete(watched => {
                log.info($"LevelSelect: refill video {(watched ? "watched" : "not watched")}");
                if (watched) worlds.fuel.fill();
              })
          );
      }

      /// <summary>Every level start (a level button, restart, next): uses a unit of fuel and plays the level; false while the tank is empty.</summary>
      public bool play(WorldModel world, LevelId level) {
        var fuelUsed = worlds.fuel.tryUse();
        log.info($"LevelSelect: {world.binding.name} {level}: {(fuelUsed ? "playing" : "no fuel")}");
        if (fuelUsed) events.push(new ScreenEventPlayLevel(world, level));
        return fuelUsed;
      }

      public override void onEnter() {
        foreach (var element in backing.GetComponentsInChildren<IWorldBoundedScreenElement>(true)) element.init(worlds.selected.value);
        base.onEnter();
      }

      public override GameObject gameObject => backing.gameObject;
    }
  }

  /// <summary>
  /// The world unlock screen as the game joins it: buy the world or all content in the store, watch an ad or pay its coins
  /// (shown when it has a coin price); an unlock (or a paid purchase) goes back to world select. Everything bought hides the no-ads offers.
  /// </summary>
  public class WorldUnlock : WorldUnlockScreen.Init {
    readonly Worlds worlds;

    public WorldUnlock(
      WorldUnlockScreen backing, Worlds worlds, GameCoinsModel coins, Future<LORVARELAds> adsF, LORVARELAnalytics analytics,
      IObserver<ScreenEvent> events, ILog log
    ) : base(backing, adsF, analytics, worlds.selected) {
      this.worlds = worlds;
      Action back = () => events.push(ScreenEventBackClicked.default_);
      Act<SubscriptionIAP> buy = iap => worlds.store.buy(iap).onComplete(paid => {
        log.info($"WorldUnlock: {iap} {(paid ? "paid" : "not paid")}");
        if (paid) back();
      });
      buyOneItem.onClick.subscribe(_ => buy(Worlds.iap(worlds.selected.value.binding)));
      buyAllContent.onClick.subscribe(_ => buy(worlds.allContent));
      setAllContentPrice(worlds.store.getState(worlds.allContent));
      watchedIncentivized.subscribe(_ => { worlds.unlock(worlds.selected.value); back(); });
      buyWithCoins.onClick.subscribe(_ => {
        var world = worlds.selected.value;
        if (coins.trySpend(world.binding.coinPrice)) { worlds.unlock(world); back(); }
        else log.info($"WorldUnlock: {coins.coins.value} coins, {world.binding.name} costs {world.binding.coinPrice}");
      });
      worlds.store.isPurchased(worlds.allContent).subscribe(all => { if (all) disableNoAds(); });
    }

    public override void onEnter() {
      base.onEnter();
      var price = worlds.selected.value.binding.coinPrice;
      coinPrice.text = price.ToString();
      buyWithCoins.gameObject.SetActive(price > 0);
    }
  }
}
