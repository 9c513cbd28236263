// Stand-in for Unity's UnityEngine.Events (runtime listeners only).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
  public delegate void UnityAction();

  [Serializable]
  public partial class UnityEvent {
    readonly List<UnityAction> calls = new List<UnityAction>();
    public void AddListener(UnityAction call) => calls.Add(call);
    public void Invoke() { foreach (var c in calls.ToArray()) c(); }
  }
}
