using com.beltelor.LORVARELGame.Components.Controller;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Components.MouseCursor {
  /// <summary>A cursor moved with a game controller; shown only while enabled and a controller is connected.</summary>
  public partial class ControllerMouseCursor : MonoBehaviour {
    public partial class Init {
      public readonly IRxRef<bool> enabled = RxRef.a(false);

      public Init(ControllerMouseCursor backing, IRxRef<Canvas> canvas, int sortingLayer) {
        canvas.subscribe(c => { if (c) backing.transform.SetParent(c.transform, false); });
        enabled.zip(ControllerIsConnected.isConnected).subscribe(t => backing.gameObject.SetActive(t._1 && t._2));
      }
    }
  }
}
