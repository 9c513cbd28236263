using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>What ad networks may know about the player.</summary>
  public partial class AdTargetingData {
    public readonly Option<Age> age;
    public readonly Option<Gender> gender;
    public AdTargetingData(Option<Age> age, Option<Gender> gender) { this.age = age; this.gender = gender; }
  }
}
