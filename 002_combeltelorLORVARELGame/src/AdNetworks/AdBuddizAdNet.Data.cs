namespace com.beltelor.LORVARELGame.AdNetworks {
  partial class AdBuddizAdNet {
    /// <summary>AdBuddiz works through static SDK calls, so the creators need no data.</summary>
    partial struct FactoryData { }
  }
}
