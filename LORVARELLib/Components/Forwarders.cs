/*
 * Provides MonoBehaviours that turn Unity pointer callbacks into reactive streams and values, plus
 * an extension that adds a click forwarder to a graphic's GameObject. Each component pushes to a
 * private Subject or RxRef from its event handlers, and subscribers only see the read-only
 * IObservable or IRxVal.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.beltelor.LORVARELLib.Components {
  /// <summary>Turns pointer clicks on its GameObject into an event stream.</summary>
  public partial class UIClickForwarder : MonoBehaviour, IPointerClickHandler {
    readonly Subject<Unit> _onClick = new Subject<Unit>();
    public IObservable<Unit> onClick => _onClick;
    public void OnPointerClick(PointerEventData eventData) => _onClick.push(F.unit);
  }

  /// <summary>Turns pointer presses and releases into event streams.</summary>
  public partial class UIDownUpForwarder : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    readonly Subject<Unit> _onDown = new Subject<Unit>(), _onUp = new Subject<Unit>();
    public IObservable<Unit> onDown => _onDown;
    public IObservable<Unit> onUp => _onUp;
    public bool isDown { get; private set; }

    public void OnPointerDown(PointerEventData eventData) { isDown = true; _onDown.push(F.unit); }
    public void OnPointerUp(PointerEventData eventData) { isDown = false; _onUp.push(F.unit); }
    /// <summary>
    /// A press cut short by disabling still ends with onUp, and the isDown check keeps a disable
    /// without a press from emitting it.
    /// </summary>
    public void OnDisable() { if (isDown) OnPointerUp(null); }
  }

  /// <summary>Tracks a held pointer; emits every frame while it is held.</summary>
  public partial class UIHoldForwarder : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    readonly Subject<Unit> _onHoldEveryFrame = new Subject<Unit>();
    readonly RxRef<bool> _isHeldDown = new RxRef<bool>(false);
    public IObservable<Unit> onHoldEveryFrame => _onHoldEveryFrame;
    public IRxVal<bool> isHeldDown => _isHeldDown;

    public void OnPointerDown(PointerEventData eventData) => _isHeldDown.value = true;
    public void OnPointerUp(PointerEventData eventData) => _isHeldDown.value = false;
    /// <summary>
    /// Clearing the hold on disable means that after re-enabling, nothing is emitted until a new
    /// press.
    /// </summary>
    public void OnDisable() => _isHeldDown.value = false;
    /// <summary>
    /// Unity calls Update only while the component is enabled, so this pushes once per frame during
    /// a hold.
    /// </summary>
    public void Update() { if (_isHeldDown.value) _onHoldEveryFrame.push(F.unit); }
  }

  public static partial class UIExts {
    /// <summary>Clicks on the graphic's GameObject.</summary>
    public static IObservable<Unit> uiClick(this Graphic g) => g.gameObject.EnsureComponent<UIClickForwarder>().onClick;
  }
}
