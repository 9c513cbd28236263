// Stand-in for the AdvancedInspector editor attributes (they have no effect at run time).
using System;

namespace AdvancedInspector {
  public enum HelpType { Info }

  [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
  public partial class AdvancedInspectorAttribute : Attribute { public AdvancedInspectorAttribute(bool inspectDefaultItems) { } }
  [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
  public partial class GroupAttribute : Attribute { public GroupAttribute(string name) { } }
  [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
  public partial class InspectAttribute : Attribute {
    public InspectAttribute() { }
    public InspectAttribute(string methodName) { }
  }
  [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
  public partial class HelpAttribute : Attribute { public HelpAttribute(HelpType type, string message) { } }
  [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
  public partial class RangeValueAttribute : Attribute { public RangeValueAttribute(float min, float max) { } }
  [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
  public partial class DontAllowSceneObjectAttribute : Attribute { }
}
