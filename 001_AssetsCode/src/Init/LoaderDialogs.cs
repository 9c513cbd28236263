/*
 * Runs the loader's consent and age dialogs and styles its loading bar. Each gate's Init shows its
 * dialog and exposes the outcome. The consent gate passes on the continue button's clicks. The age
 * gate completes a future once a valid birth date is confirmed.
 */
using System;
using System.Globalization;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Init {
  /// <summary>The consent dialog: a text and a continue button.</summary>
  public partial class ConsentGate : MonoBehaviour {
    [SerializeField] UIClickForwarder continueButton;

    public partial class Init {
      public readonly IObservable<Unit> continueClicked;

      public Init(ConsentGate backing) {
        backing.gameObject.SetActive(true);
        continueClicked = backing.continueButton.onClick;
      }
    }
  }

  /// <summary>
  /// The age dialog: the birth date is typed as yyyy-MM-dd and confirmed. A date that does not
  /// parse, or lies in the future, is refused and the dialog stays.
  /// </summary>
  public partial class AgeGate : MonoBehaviour {
    public const string DATE_FORMAT = "yyyy-MM-dd";
    [SerializeField] InputField dateInput;
    [SerializeField] UIClickForwarder confirm;
    [SerializeField] GameObject invalidDate;

    public partial class Init {
      public readonly Future<DateTime> dateSelected;

      public Init(AgeGate backing, Option<DateTime> stored) {
        backing.gameObject.SetActive(true);
        if (backing.invalidDate) backing.invalidDate.SetActive(false);
        foreach (var date in stored) backing.dateInput.text = date.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
        // The promise completes at most once, because the first valid confirm also unsubscribes
        // the handler.
        dateSelected = Future<DateTime>.async(out var promise);
        // This is declared first so that the handler can reach its own subscription to
        // unsubscribe.
        var subscription = default(ISubscription);
        subscription = backing.confirm.onClick.subscribe(_ => {
          var ok = parse(backing.dateInput.text);
          // An invalid entry shows the warning, and a later valid one hides it again.
          if (backing.invalidDate) backing.invalidDate.SetActive(ok.isNone);
          foreach (var date in ok) {
            subscription?.unsubscribe();
            promise.complete(date);
          }
        });
      }

      /// <summary>
      /// The text must match yyyy-MM-dd exactly after trimming, so "2001-2-3" fails, and null text
      /// fails. The parsed date has no time part, so today's date passes the check against
      /// DateTime.Now.
      /// </summary>
      public static Option<DateTime> parse(string text) =>
        DateTime.TryParseExact(
          text?.Trim(), DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d
        ) && d <= DateTime.Now ? F.some(d) : F.none<DateTime>();
    }
  }

  /// <summary>The loader's look.</summary>
  public partial class LoaderStyle : ScriptableObject {
    public ImageStyle loadingBarStyle = new ImageStyle();

    [Serializable]
    public class ImageStyle {
      public Color color = Color.white;
      public Sprite sprite;

      public void applyStyle(Image image) {
        image.color = color;
        // Without a sprite, the image keeps its current one and only the color changes.
        if (sprite) image.sprite = sprite;
      }
    }
  }
}
