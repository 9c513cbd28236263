/*
 * Standard play UI with a gas and a brake button. Each button is pressed by its on-screen object
 * or by its controller and key bindings, and together they give the car's drive mode with no tilt.
 * A health bar, when the prefab has one, is shown only if the car has health.
 */
using Assets.Code.Screens.Bindings;
using com.beltelor.LORVARELGame.Components.Controller;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens.PlayUI {
  public partial class StandardPlayUI : PlayUI {
    [SerializeField] GameObject gas, brake;
    /// <summary>Shown when the level gives the car health.</summary>
    [SerializeField] HealthBarBindingOption healthBar;

    public partial class Init : PlayUI.Init {
      protected readonly IRxVal<bool> actionsActive;
      readonly PlayUIButton gas, brake;

      public Init(StandardPlayUI backing, StandardPlayUIConstructorParams parameters) : base(
        backing, parameters.car, parameters.graphicStyleOpt, parameters.pausePanel, parameters.actionsEnabled
      ) {
        actionsActive = parameters.actionsEnabled;
        var actions = InputController.playerActions;
        gas = new PlayUIButton(backing, new[] { backing.gas }, new[] { actions.rightTrigger, actions.a, actions.upKey });
        brake = new PlayUIButton(backing, new[] { backing.brake }, new[] { actions.leftTrigger, actions.b, actions.downKey });
        foreach (var bar in backing.healthBar.value) {
          // The bar is hidden for a car without health, and it is initialised only when health is
          // present.
          bar.setActive(parameters.car.health.isSome);
          foreach (var hp in parameters.car.health) bar.init(hp);
        }
      }

      /// <summary>
      /// Tilt is always 0 here; BaseCar.driveMode combines the two held states.
      /// </summary>
      public override PlayScreen.CarInput carInput => new PlayScreen.CarInput(BaseCar.driveMode(gas.isDown, brake.isDown), 0);
    }
  }

  /// <summary>
  /// Bundles the play screen's arguments for the play UI variants that take them.
  /// </summary>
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
