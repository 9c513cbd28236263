namespace com.beltelor.LORVARELLib.validations {
  /// <summary>Marks a serialized collection field that must not be empty.</summary>
  [AttributeUsage(AttributeTargets.Field)]
  public sealed partial class NonEmptyAttribute : Attribute { }
}
