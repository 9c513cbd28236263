/*
 * Drives a BlockBar from a reactive health value and treats the highest value seen as the bar's
 * maximum.
 */
using System;
using Assets.modules.legacy_block_bar;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.unity_serialization;
using UnityEngine;

namespace Assets.Code.Screens.PlayUI {
    [Serializable]
    public class HealthBarBinding {
        [SerializeField] BlockBar bar;

        Option<ISubscription> lastSub = Option<ISubscription>.None;
        public void init(IRxVal<uint> hp) {
            foreach (var sub in lastSub) sub.unsubscribe();
            uint maxHealth = 0;
            // maxHealth restarts at 0 on every init, so the maximum is the highest value seen
            // since then: 10 sets max and active to 10, 7 lowers only the active count, and 12
            // raises both.
            lastSub = hp.subscribe(_hp => {
                if (maxHealth < _hp) {
                    maxHealth = _hp;
                    bar.maxActions = _hp;
                }
                bar.activeActions = _hp;
            }).some();
        }

        public void setActive(bool active) => bar.gameObject.SetActive(active);
    }

    [Serializable]
    public class HealthBarBindingOption : UnityOption<HealthBarBinding> {
    }
}
