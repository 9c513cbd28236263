/*
 * Middle link of the chain: it binds the VAST interface and lets subclasses override it.
 */
namespace com.beltelor.LORVARELGame.AdNetworks {
  public class SmaatoVASTAdListener : SmaatoInterstitialAdListener {
    public SmaatoVASTAdListener() 
    : base("com.smaato.soma.video.VASTAdListener") { }

    protected SmaatoVASTAdListener(string className) : base(className) { }
  }
}
