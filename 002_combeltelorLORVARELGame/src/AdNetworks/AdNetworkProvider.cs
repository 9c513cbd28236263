/*
 * Builds ad network providers from per-network factory descriptions. Each Factory holds the
 * platforms it runs on, an initializer that produces the network's data, and optional creators for
 * banner, interstitial and rewarded functions. create checks the current platform and then fills a
 * Provider whose function sets are lazy values taken from one shared lazy initializer result. The
 * static factories sequence collects the known networks, so callers can ask each one what it
 * supports and build providers from the same dependencies.
 */
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>What a factory's initializer returns; made by AdNetworkProviderHelpers.createData.</summary>
  public partial struct ProviderData<A> {
    /// <summary>
    /// The value handed to every creator and to the unfocused function once the initializer has
    /// run.
    /// </summary>
    public readonly A data;
    public ProviderData(A data) { this.data = data; }
  }

  public static partial class AdNetworkProvider {
    /// <summary>Every network of the part, in no particular order (waterfalls order them).</summary>
    public static readonly IEnumerable<IFactory> factories = new[] {
      SmaatoAdNet.Factory, SmaatoVideoAdNet.factory, AdBuddizAdNet.factory, AdColonyAdNet.factory,
      AerservAdNet.factory(AdNetwork.Aerserv, c => c.aerserv), OGuryAdNet.factory, SupersonicAdNet.factory,
      UnityAdsAdNet.factory
    };

    public interface IFactory {
      AdNetwork adNetwork { get; }
      bool supports(AdType type);
      /// <summary>None when the network does not run on Application.platform.</summary>
      Option<IAdNetworkProvider> create(FactoryInitDependencies deps, Option<ITiming> timing);
    }

    public partial class FactoryInitDependencies {
      /// <summary>
      /// create reads cfg.banner to decide whether a banner creator is used at all; the initializer
      /// receives the whole bundle.
      /// </summary>
      public readonly LORVARELConfig cfg;
      public readonly LORVARELAnalytics analytics;
      public readonly AdTargetingData targetingData;

      public FactoryInitDependencies(LORVARELConfig config, LORVARELAnalytics analytics, AdTargetingData targetingData) {
        cfg = config; this.analytics = analytics; this.targetingData = targetingData;
      }
    }

    /// <summary>
    /// The initializer runs once, on the first fetch of any of the network's ad types; the creators get
    /// its data. unfocused tells when the network's ad has taken the focus from the game.
    /// </summary>
    public partial class Factory<A> : IFactory {
      public AdNetwork adNetwork { get; }
      readonly RuntimePlatform[] platforms;
      /// <summary>
      /// It is only invoked through the lazy value built in create. The creators and the unfocused
      /// signal all share that one value.
      /// </summary>
      readonly Fn<FactoryInitDependencies, ProviderData<A>> initializer;
      readonly Fn<A, BannerCfg.Type, BannerFns> createBanner;
      readonly Fn<A, InterstitialFns> createInterstitial;
      readonly Fn<A, RewardedFns> createRewarded;
      /// <summary>
      /// Optional. When null, the provider gets AdNetworkSignals.empty; otherwise its unfocused
      /// signal comes from this function applied to the initialized data.
      /// </summary>
      readonly Fn<A, IRxVal<bool>> unfocused;

      public Factory(
        AdNetwork network, RuntimePlatform[] platforms, Fn<FactoryInitDependencies, ProviderData<A>> initializer,
        Fn<A, BannerCfg.Type, BannerFns> createBanner = null, Fn<A, InterstitialFns> createInterstitial = null,
        Fn<A, RewardedFns> createRewarded = null, Fn<A, IRxVal<bool>> unfocused = null
      ) {
        adNetwork = network;
        this.platforms = platforms;
        this.initializer = initializer;
        this.createBanner = createBanner;
        this.createInterstitial = createInterstitial;
        this.createRewarded = createRewarded;
        this.unfocused = unfocused;
      }

      /// <summary>
      /// A type counts as supported exactly when its creator was given. Any type other than Banner
      /// and Interstitial is treated as Rewarded.
      /// </summary>
      public bool supports(AdType type) =>
        type == AdType.Banner ? createBanner != null
        : type == AdType.Interstitial ? createInterstitial != null
        : createRewarded != null;

      public Option<IAdNetworkProvider> create(FactoryInitDependencies deps, Option<ITiming> timing) {
        // Platform gate: Application.platform must appear in the list, so an empty platforms array
        // makes this factory never produce a provider.
        if (!platforms.Contains(Application.platform)) return F.none<IAdNetworkProvider>();
        // One lazy value shared by every creator below, so the initializer result is computed at
        // most once per provider and all function sets see the same data.
        var data = F.lazy(() => initializer(deps).data);
        // Until the lazy data has a value, unfocused reads false, then it follows unfocused(data),
        // while disableUIInput stays False. A banner needs both a creator and a Some banner
        // section in the config, whose type is passed on; without that section bannerFns is None.
        return F.some<IAdNetworkProvider>(new Provider {
          network = adNetwork,
          signals = unfocused == null ? AdNetworkSignals.empty : new AdNetworkSignals(
            RxVal.cached(AdNetworkSignals.DisableUIInput.False),
            data.asFuture().toRxVal().flatMap(o => o.fold(RxVal.cached(false), unfocused)).toRxVal(false)
          ),
          bannerFns = createBanner == null ? F.none<LazyVal<BannerFns>>()
            : deps.cfg.banner.map(b => data.map(d => createBanner(d, b.type))),
          interstitialFns = createInterstitial == null ? F.none<LazyVal<InterstitialFns>>()
            : data.map(d => createInterstitial(d)).some(),
          rewardedFns = createRewarded == null ? F.none<LazyVal<RewardedFns>>()
            : data.map(d => createRewarded(d)).some()
        });
      }
    }

    partial class Provider : IAdNetworkProvider {
      /// <summary>
      /// The settable properties let create fill a Provider with an object initializer, while
      /// callers see it only through IAdNetworkProvider's getters.
      /// </summary>
      public AdNetwork network { get; set; }
      public AdNetworkSignals signals { get; set; }
      public Option<LazyVal<BannerFns>> bannerFns { get; set; }
      public Option<LazyVal<InterstitialFns>> interstitialFns { get; set; }
      public Option<LazyVal<RewardedFns>> rewardedFns { get; set; }
      public Option<LazyVal<LorvarelOfferwall>> offerwall { get; set; }
    }
  }
}
