/*
 * Tracks whether one subscription IAP is active by combining a persisted, server-derived state
 * with the store's purchase flag. The state is kept in a player preference named after the IAP's
 * uniqueId, defaults to no information, and is read and written through stateRW.
 * subscriptionActive derives from that state and iab.isPurchased. The debug console exposes both
 * values along with the raw purchase details. Subclasses supply contactingServer and can record
 * what the server reports through the protected state reference.
 */
using System;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.tlpiab {
  abstract class SubscriptionHandlerBase : ISubscriptionHandler {
    protected readonly RxRef<State> state;

    /// <summary>
    /// StateNoInfo and StateNotSubscribed carry no data, so every instance equals every other and
    /// each type uses a fixed hash code.
    /// </summary>
    protected struct StateNoInfo : IEquatable<StateNoInfo> {
      public bool Equals(StateNoInfo other) { return true; }
      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is StateNoInfo && Equals((StateNoInfo) obj);
      }
      public override int GetHashCode() { return 783245; }
      public static bool operator ==(StateNoInfo left, StateNoInfo right) { return left.Equals(right); }
      public static bool operator !=(StateNoInfo left, StateNoInfo right) { return !left.Equals(right); }
    }
    protected struct StateNotSubscribed : IEquatable<StateNotSubscribed> {
      public bool Equals(StateNotSubscribed other) { return true; }
      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is StateNotSubscribed && Equals((StateNotSubscribed) obj);
      }
      public override int GetHashCode() { return 91235; }
      public static bool operator ==(StateNotSubscribed left, StateNotSubscribed right) { return left.Equals(right); }
      public static bool operator !=(StateNotSubscribed left, StateNotSubscribed right) { return !left.Equals(right); }
    }
    protected struct StateHasDate : IEquatable<StateHasDate> {
      public readonly DateTime date;
      public bool Equals(StateHasDate other) { return date.Equals(other.date); }
      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is StateHasDate && Equals((StateHasDate) obj);
      }
      public override int GetHashCode() { return date.GetHashCode(); }
      public static bool operator ==(StateHasDate left, StateHasDate right) { return left.Equals(right); }
      public static bool operator !=(StateHasDate left, StateHasDate right) { return !left.Equals(right); }
      public StateHasDate(DateTime date) { this.date = date; }

      /// <summary>
      /// Compares against local DateTime.Now at the moment it is read, so an expiry date already in
      /// the past makes the state invalid.
      /// </summary>
      public bool valid { get { return date > DateTime.Now; } }
    }

    protected struct State : IEquatable<State> {
      public readonly OneOf<StateNoInfo, StateNotSubscribed, StateHasDate> s;
      public bool Equals(State other) { return s.Equals(other.s); }
      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is State && Equals((State) obj);
      }
      public override int GetHashCode() { return s.GetHashCode(); }
      public static bool operator ==(State left, State right) { return left.Equals(right); }
      public static bool operator !=(State left, State right) { return !left.Equals(right); }

      public State(OneOf<StateNoInfo, StateNotSubscribed, StateHasDate> s) { this.s = s; }
      public static readonly State noInfo = new State(new OneOf<StateNoInfo, StateNotSubscribed, StateHasDate>(new StateNoInfo()));
      public static readonly State notSubscribed = new State(new OneOf<StateNoInfo, StateNotSubscribed, StateHasDate>(new StateNotSubscribed()));
      public static State hasDate(DateTime date) { return new State(new OneOf<StateNoInfo, StateNotSubscribed, StateHasDate>(new StateHasDate(date))); }

      /// <summary>
      /// True for the not-subscribed and dated cases, the two states that hold a server answer;
      /// false only for noInfo.
      /// </summary>
      public bool contactedWithServer { get { return s.isB || s.isC; } }
    }

    /// <summary>
    /// Serializes the three cases as a tagged union: the unit cases store no payload, and the dated
    /// case stores only its DateTime, which is rebuilt into StateHasDate on read.
    /// </summary>
    static readonly ISerializedRW<State> stateRW =
      SerializedRW.oneOf(
        SerializedRW.unitType<StateNoInfo>(),
        SerializedRW.unitType<StateNotSubscribed>(),
        SerializedRW.dateTime.map(
          dt => new StateHasDate(dt).some(),
          a => a.date
        )
      ).map<OneOf<StateNoInfo, StateNotSubscribed, StateHasDate>, State>(
        a => new State(a).some(),
        a => a.s
      );

    protected SubscriptionHandlerBase(ITLPSupportedIAB iab, SubscriptionIAP iap) {
      this.iap = iap;
      // The key includes uniqueId so each subscription IAP keeps its own stored state; when
      // nothing is stored, the state starts as noInfo.
      state = PrefVal.player.custom(
        $"subscription-state-{iap.uniqueId}",
        State.noInfo, stateRW
      ).toRxRef();

      // Must run after state is assigned, because it zips on it. Without server information the
      // store flag decides; a not-subscribed answer forces false even if the store reports a
      // purchase; a dated answer is active only while the date is in the future.
      subscriptionActive =
        state.zip(iab.isPurchased(iap))
        .map(t => {
          var currentState = t._1;
          var purchasedFromIAB = t._2;
          return currentState.s.fold(
            _ => purchasedFromIAB,
            _ => false,
            hasDate => hasDate.valid
          );
        });

      // Registration happens on each console show, under the runtime subclass name, so each
      // subclass appears as its own section.
      DConsole.instance.onShow += dc => {
        var c = dc.registrarFor(GetType().Name);
        c.register(
          "IAP purchased on this app?", () => iab.isPurchased(iap)
        );
        c.register(
          "IAP purchase details", () => iab.getState(iap).isPurchased
        );
        c.register(
          "subscriptionActive", () => subscriptionActive
        );
        c.register("state", () => state);
      };
    }

    public abstract IRxVal<bool> contactingServer { get; }
    public SubscriptionIAP iap { get; }
    public IRxVal<bool> subscriptionActive { get; }
  }
}
