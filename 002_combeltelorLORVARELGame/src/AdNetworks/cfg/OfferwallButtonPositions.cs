namespace com.beltelor.LORVARELGame.AdNetworks.cfg {
  /// <summary>Where the game places its offerwall buttons.</summary>
  [System.Serializable]
  public partial class OfferwallButtonPositions { }
}
