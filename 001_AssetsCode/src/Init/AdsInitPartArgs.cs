/*
 * Holds the values handed to an ads initialization step: offerwall button positions, the
 * delayed-init ads subsystem, analytics, common game config and an optional GreedyGame promotion
 * init. Every field is readonly and set once in the constructor, so an instance is fixed after
 * creation.
 */
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Configuration;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.cfg;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELGame.Init.Tasks;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.serialized;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Threading;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Init {
  public class AdsInitPartArgs {
    public readonly OfferwallButtonPositions offerwall;
    public readonly IDelayedInitSubsystem<LORVARELAds> subsystem;
    public readonly LORVARELAnalytics analytics;
    public readonly GameConfigCommon gameConfig;
    public readonly Option<GreedyGamePromotion.Init> ggPromotion;

    /// <summary>
    /// If no promotion init is passed, ggPromotion becomes an empty Option, so callers without a
    /// promotion can leave it out.
    /// </summary>
    public AdsInitPartArgs(
      OfferwallButtonPositions offerwall, IDelayedInitSubsystem<LORVARELAds> subsystem, 
      LORVARELAnalytics analytics, GameConfigCommon gameConfig, 
      Option<GreedyGamePromotion.Init> ggPromotion = default(Option<GreedyGamePromotion.Init>)
    ) {
      this.offerwall = offerwall;
      this.subsystem = subsystem;
      this.analytics = analytics;
      this.gameConfig = gameConfig;
      this.ggPromotion = ggPromotion;
    }
  }
}
