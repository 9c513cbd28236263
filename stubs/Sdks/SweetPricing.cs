// Stands in for the SweetPricing dynamic-pricing service client; no keys in this build, so it does nothing.
using System.Collections.Generic;

namespace com.beltelor.LORVARELGame.sweet_pricing {
  public partial class SweetPricing {
    public static SweetPricing create(object log, string appKey, IDictionary<string, string> parameters) => new SweetPricing();
  }
}
