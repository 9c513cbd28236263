namespace com.beltelor.LORVARELLib.Extensions.serialized {
  // Imported by game files; holds nothing they use.
  static class NamespaceMarker { }
}
