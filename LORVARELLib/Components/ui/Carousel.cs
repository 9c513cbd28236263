using System.Collections.Generic;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Components.ui {
  /// <summary>
  /// Lays its pages out in a row around the selected one and slides them into place. The adjacent
  /// pages sit SpaceBetweenSelectedAndAdjacentPages from the selected one, further pages
  /// SpaceBetweenOtherPages apart.
  /// </summary>
  public partial class Carousel : MonoBehaviour {
    public List<GameObject> elements = new List<GameObject>();
    [SerializeField] float animationSpeed = 10;
    readonly RxRef<int> _page = new RxRef<int>(0);
    int page { get => _page.value; set => _page.value = value; }
    /// <summary>The selected page's index: at once, then on each change.</summary>
    public IRxVal<int> pageIndex => _page;

    public float SpaceBetweenSelectedAndAdjacentPages { get; set; } = 300;
    public float SpaceBetweenOtherPages { get; set; } = 300;

    public void prevPage() => setPageAnimated(page - 1);
    public void nextPage() => setPageAnimated(page + 1);
    public void setPageAnimated(int index) => page = Mathf.Clamp(index, 0, Mathf.Max(0, elements.Count - 1));

    float targetX(int i) {
      var d = i - page;
      if (d == 0) return 0;
      var dist = SpaceBetweenSelectedAndAdjacentPages + (Mathf.Abs(d) - 1) * SpaceBetweenOtherPages;
      return d > 0 ? dist : -dist;
    }

    public void Update() {
      var t = Mathf.Min(1, Time.unscaledDeltaTime * animationSpeed);
      for (var i = 0; i < elements.Count; i++) {
        if (!elements[i]) continue;
        var p = elements[i].transform.localPosition;
        p.x = Mathf.Lerp(p.x, targetX(i), t);
        elements[i].transform.localPosition = p;
      }
    }
  }
}
