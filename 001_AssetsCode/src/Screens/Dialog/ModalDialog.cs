/*
 * A one-button message dialog: init sets both texts and makes the first click of the button
 * destroy the dialog's GameObject.
 */
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Dialog {
  /// <summary>A dialog with a message and one button that closes it.</summary>
  public partial class ModalDialog : MonoBehaviour {
    public enum ButtonColor : byte { ORANGE }

    [SerializeField, NotNull] Text message, buttonText;
    [SerializeField, NotNull] UIClickForwarder button;

    public void init(string message, string buttonText) {
      this.message.text = message;
      this.buttonText.text = buttonText;
      // Only the first click is handled; after it the dialog destroys itself, so any reference
      // held to it points to a destroyed object.
      button.onClick.subscribeForOneEvent(_ => Destroy(gameObject));
    }
  }
}
