namespace com.beltelor.LORVARELLib.Extensions.serialized {
  // Imported by game files; holds no public members yet.
  static class NamespaceMarker { }
}
