/*
 * Fetches ads across several networks in priority order. Each network is an AdWaterfallInit: an
 * action that starts a fetch and a stream of statuses. The controller subscribes to every stream,
 * keeps a ready ad and a failure mark per network, and runs at most one fetch at a time under a
 * realtime timeout. retrieveAd hands out the first ready ad and stops fetching until that Ad
 * reports consumed; then failures are forgiven and fetching resumes. hasAd mirrors whether an
 * untaken ad is ready, and fetch outcomes and durations go to an AdFetchReport built from
 * analytics.
 */
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public static partial class waterfall_controller {
    public interface IAdStatus<A> { }

    public static partial class AdStatus<A> {
      public partial class GotAd : IAdStatus<A> {
        public readonly A value;
        GotAd(A value) { this.value = value; }
        public static GotAd a(A value) => new GotAd(value);
      }
      public partial class AdExpired : IAdStatus<A> { public static readonly AdExpired instance = new AdExpired(); }
      public partial class Failure : IAdStatus<A> { public static readonly Failure generalInstance = new Failure(); }
    }

    /// <summary>One network of a waterfall: startFetch asks for an ad, the answer comes on adStatusChanged.</summary>
    public partial class AdWaterfallInit<A> {
      public readonly AdNetwork network;
      public readonly Action startFetch;
      public readonly IObservable<IAdStatus<A>> adStatusChanged;

      public AdWaterfallInit(AdNetwork network, Action startFetch, IObservable<IAdStatus<A>> adStatusChanged) {
        this.network = network; this.startFetch = startFetch; this.adStatusChanged = adStatusChanged;
      }
    }

    public static partial class AdWaterfallInit {
      public static AdWaterfallInit<A> a<A>(AdNetwork network, Action startFetch, IObservable<IAdStatus<A>> adStatusChanged) =>
        new AdWaterfallInit<A>(network, startFetch, adStatusChanged);
    }

    /// <summary>
    /// result is a status type name such as GotAd or Failure, or "Timeout"; duration is unscaled
    /// realtime since the fetch started.
    /// </summary>
    public delegate void AdFetchReport(AdNetwork network, string result, Duration duration);

    public static partial class AdFetchReport_ {
      public static AdFetchReport create(LORVARELAnalytics analytics, AdType type) =>
        (network, result, duration) => analytics.report(new AE_LORVARELAds_Fetch(type, network, result, duration));
    }

    public interface IAdWaterfallController<A> {
      Option<AdWaterfallController<A>.Ad> lastRetrievedAd { get; }
      Option<AdWaterfallController<A>.Ad> lastConsumedAd { get; }
      string debugState();
      IEnumerable<string> debugAdNetStates { get; }
      IRxVal<bool> hasAd { get; }
      Option<AdWaterfallController<A>.Ad> retrieveAd();
    }

    public static partial class AdWaterfallController {
      public abstract partial class Ad {
        /// <summary>
        /// Lets code consume an ad without knowing its payload type.
        /// </summary>
        public abstract void consumed();
      }
    }

    /// <summary>
    /// Fetches one network at a time in config order (failure or timeout: next; all failed: again after
    /// retryDelay); the earliest ready ad wins and stays taken until consumed; else the fallback.
    /// </summary>
    public partial class AdWaterfallController<A> : IAdWaterfallController<A> {
      public partial class Ad : AdWaterfallController.Ad {
        public readonly A value;
        public readonly AdNetwork network;
        readonly Act<Ad> onConsumed;
        /// <summary>
        /// Makes consumed idempotent: only the first call reaches onConsumed.
        /// </summary>
        bool done;

        public Ad(A value, AdNetwork network, Act<Ad> onConsumed) {
          this.value = value; this.network = network; this.onConsumed = onConsumed;
        }

        public override void consumed() {
          if (done) return;
          done = true;
          onConsumed(this);
        }

        public override string ToString() => $"Ad({network}, consumed={done})";
      }

      readonly AdWaterfallInit<A>[] networks;
      readonly ControllerCfg cfg;
      readonly AdFetchReport report;
      readonly ILog log;
      readonly Fn<Option<A>> fallback;
      /// <summary>
      /// ready and failed run parallel to networks. ready holds a fetched, untaken ad; failed marks
      /// networks to skip until the marks are cleared.
      /// </summary>
      readonly Option<A>[] ready;
      readonly bool[] failed;
      readonly IRxRef<bool> _hasAd = RxRef.a(false);
      /// <summary>
      /// fetching is the index being fetched, or -1. attempt numbers every fetch, so a timeout from
      /// an older fetch of the same network is ignored.
      /// </summary>
      int fetching = -1, attempt;
      float fetchStarted;
      /// <summary>
      /// taken is true from retrieveAd handing out a network ad until that ad is consumed.
      /// retryScheduled keeps retry timers from stacking.
      /// </summary>
      bool taken, retryScheduled;

      public Option<Ad> lastRetrievedAd { get; private set; }
      public Option<Ad> lastConsumedAd { get; private set; }
      public IRxVal<bool> hasAd => _hasAd;

      public AdWaterfallController(
        IEnumerable<AdWaterfallInit<A>> networks, ControllerCfg controllerConfig, AdFetchReport report,
        ILog log, Fn<Option<A>> fallback = null
      ) {
        this.networks = networks.ToArray();
        cfg = controllerConfig;
        this.report = report;
        this.log = log;
        this.fallback = fallback;
        ready = new Option<A>[this.networks.Length];
        failed = new bool[this.networks.Length];
        for (var i = 0; i < this.networks.Length; i++) {
          var idx = i;
          // Streams are subscribed before the first fetch, so an answer pushed synchronously
          // inside startFetch is not missed. idx gives each closure its own index.
          this.networks[i].adStatusChanged.subscribe(s => onStatus(idx, s));
        }
        fetchNext();
      }

      void onStatus(int i, IAdStatus<A> status) {
        if (log.isDebug()) log.debug($"{networks[i].network}: {status.GetType().Name}");
        // Every status replaces the network's slot: only GotAd leaves an ad, and only Failure
        // marks it failed. AdExpired clears all failure marks, making every network eligible
        // again. Statuses from networks not being fetched still update their slots.
        var got = status as AdStatus<A>.GotAd;
        ready[i] = got == null ? F.none<A>() : got.value.some();
        failed[i] = status is AdStatus<A>.Failure;
        if (status is AdStatus<A>.AdExpired) Array.Clear(failed, 0, failed.Length);
        // Only the answer to the pending fetch is reported and ends it. Its timeout then finds
        // fetching changed and does nothing.
        if (fetching == i) {
          fetching = -1;
          reportFetch(i, status.GetType().Name);
        }
        update();
        fetchNext();
      }

      void reportFetch(int i, string result) =>
        report(networks[i].network, result, Duration.fromSeconds(Time.realtimeSinceStartup - fetchStarted));

      void update() => _hasAd.value = !taken && ready.Any(o => o.isSome);

      void fetchNext() {
        // No fetch starts while an ad is handed out, a fetch is pending, or any network already
        // holds a ready ad.
        if (taken || fetching >= 0 || ready.Any(o => o.isSome)) return;
        // Takes the first network not marked failed, the highest in config order: with failed =
        // [true, false, false], network 1 is fetched.
        var i = Array.IndexOf(failed, false);
        if (i < 0) {
          // When every network has failed, one retry timer is set; it clears all marks and starts
          // again from the top. With no networks, nothing is scheduled.
          if (networks.Length == 0 || retryScheduled) return;
          retryScheduled = true;
          ASync.WithDelay(cfg.retryDelay.seconds, () => {
            retryScheduled = false;
            Array.Clear(failed, 0, failed.Length);
            fetchNext();
          }, null, TimeScale.Realtime);
          return;
        }
        fetching = i;
        var thisAttempt = ++attempt;
        fetchStarted = Time.realtimeSinceStartup;
        // Marks the network failed and moves on, unless this fetch was already answered or a newer
        // attempt began.
        ASync.WithDelay(cfg.fetchTimeout.seconds, () => {
          if (fetching != i || attempt != thisAttempt) return;
          reportFetch(i, "Timeout");
          fetching = -1;
          failed[i] = true;
          fetchNext();
        }, null, TimeScale.Realtime);
        // A throwing startFetch counts as an immediate Failure; onStatus then reports the fetch
        // and moves to the next network.
        try { networks[i].startFetch(); }
        catch (Exception e) {
          log.error($"Error while fetching from {networks[i].network}", e);
          onStatus(i, AdStatus<A>.Failure.generalInstance);
        }
      }

      public Option<Ad> retrieveAd() {
        // While an ad is taken, only the fallback can answer. A handed-out ad leaves ready at
        // once, so hasAd turns false and a second call falls back.
        var i = taken ? -1 : Array.FindIndex(ready, o => o.isSome);
        Option<Ad> result;
        if (i >= 0) {
          taken = true;
          result = new Ad(ready[i].get, networks[i].network, onConsumed).some();
          ready[i] = F.none<A>();
          update();
        }
        else result = fallback == null ? F.none<Ad>() : fallback().map(v => new Ad(v, AdNetwork.Fallback, onConsumed));
        // lastRetrievedAd changes only when an ad is actually returned; a null fallback or a None
        // from it yields None.
        if (result.isSome) lastRetrievedAd = result;
        return result;
      }

      void onConsumed(Ad ad) {
        lastConsumedAd = ad.some();
        // Consuming a fallback ad only records it: taken is left as it was and no fetch starts.
        // Consuming a network ad clears taken and all failures, so the waterfall restarts from the
        // first network.
        if (ad.network == AdNetwork.Fallback) return;
        taken = false;
        Array.Clear(failed, 0, failed.Length);
        update();
        fetchNext();
      }

      public string debugState() =>
        $"fetching={(fetching < 0 ? "-" : networks[fetching].network.ToString())}, taken={taken}, retryScheduled={retryScheduled}";

      /// <summary>
      /// In each label, ready takes precedence over fetching, and fetching over failed.
      /// </summary>
      public IEnumerable<string> debugAdNetStates => networks.Select((n, i) =>
        $"{n.network}: {(ready[i].isSome ? "ready" : fetching == i ? "fetching" : failed[i] ? "failed" : "idle")}"
      );
    }
  }
}
