using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.unity_serialization {
  /// <summary>An Option that Unity can serialize; subclass it for a concrete A.</summary>
  [Serializable]
  public partial class UnityOption<A> {
    [SerializeField] bool _isSome;
    [SerializeField] A _value;

    public Option<A> value {
      get => _isSome ? _value.some() : Option<A>.None;
      set { _isSome = value.isSome; _value = value.__unsafeGetValue; }
    }

    public override string ToString() => value.ToString();
  }
}
