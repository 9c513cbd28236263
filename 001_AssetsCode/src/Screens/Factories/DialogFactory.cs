/*
 * Creates info dialogs from a prefab under a fixed parent: createShortInfo instantiates the prefab
 * as the parent's child and fills in its texts, and the returned dialog destroys itself on its
 * button's first click.
 */
using Assets.Code.Screens.Dialog;
using UnityEngine;

namespace Assets.Code.Screens.Factories {
  public partial class DialogFactory {
    readonly ModalDialog shortInfoPrefab;
    readonly Transform parent;

    public DialogFactory(ModalDialog shortInfoPrefab, Transform parent) {
      this.shortInfoPrefab = shortInfoPrefab;
      this.parent = parent;
    }

    /// <summary>Shows a one-button info dialog.</summary>
    public ModalDialog createShortInfo(string message, string buttonText, ModalDialog.ButtonColor color) {
      var dialog = UnityEngine.Object.Instantiate(shortInfoPrefab, parent);
      dialog.init(message, buttonText);
      return dialog;
    }
  }
}
