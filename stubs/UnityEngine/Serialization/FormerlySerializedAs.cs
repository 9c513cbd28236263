// Stand-in for Unity's UnityEngine.Serialization attribute.
using System;

namespace UnityEngine.Serialization {
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public partial class FormerlySerializedAsAttribute : Attribute {
    /// <summary>
    /// Unity keeps the argument as oldName; this stub drops it.
    /// </summary>
    public FormerlySerializedAsAttribute(string oldName) { }
  }
}
