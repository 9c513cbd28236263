/*
 * Pairs a SweetPricing object with a store id, both fixed at construction.
 */
namespace com.beltelor.LORVARELGame.sweet_pricing {
  public partial class SweetPricingInit {
    public readonly SweetPricing sweetPricing;
    public readonly string storeId;
    public SweetPricingInit(SweetPricing sweetPricing, string storeId) { this.sweetPricing = sweetPricing; this.storeId = storeId; }
  }
}
