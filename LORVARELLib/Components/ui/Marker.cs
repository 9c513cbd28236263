namespace com.beltelor.LORVARELLib.Components.UI {
  // Imported by game files; holds nothing they use. Its file sits in ui/, as a UI folder beside
  // it would clash on case-insensitive file systems.
  static class NamespaceMarker { }
}
