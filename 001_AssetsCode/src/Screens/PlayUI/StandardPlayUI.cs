using Assets.Code.Screens.Bindings;
using com.beltelor.LORVARELLib.Reactive;

namespace Assets.Code.Screens.PlayUI {
  public partial class StandardPlayUI : PlayUI {
    public partial class Init : PlayUI.Init {
      protected readonly IRxVal<bool> actionsActive;

      public Init(StandardPlayUI backing, StandardPlayUIConstructorParams parameters) : base(
        backing, parameters.car, parameters.graphicStyleOpt, parameters.pausePanel, parameters.actionsEnabled
      ) {
        actionsActive = parameters.actionsEnabled;
      }
    }
  }

  public class StandardPlayUIConstructorParams {
    public readonly BaseCar car;
    public readonly UnityOptionGraphicStyle graphicStyleOpt;
    public readonly PausePanelBinding pausePanel;
    public readonly IRxVal<bool> actionsEnabled;

    public StandardPlayUIConstructorParams(
      BaseCar car, UnityOptionGraphicStyle graphicStyleOpt, PausePanelBinding pausePanel, IRxVal<bool> actionsEnabled
    ) {
      this.car = car;
      this.graphicStyleOpt = graphicStyleOpt;
      this.pausePanel = pausePanel;
      this.actionsEnabled = actionsEnabled;
    }
  }
}
