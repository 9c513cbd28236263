// Stands in for the native Android info overlay: keeps the text it would show.
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.InfoOverlay {
  public partial class InfoOverlay {
    public static readonly InfoOverlay instance = new InfoOverlay();

    /// <summary>The shown text, None while hidden.</summary>
    public Option<string> text { get; private set; }

    public void showInfo(string info) { text = info.some(); }
    public void hideInfo() { text = F.none<string>(); }
  }
}
