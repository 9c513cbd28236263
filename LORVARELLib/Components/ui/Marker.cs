namespace com.beltelor.LORVARELLib.Components.UI {
  // Imported by game files; holds no public members yet.
  static class NamespaceMarker { }
}
