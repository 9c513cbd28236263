/*
 * Holds the data shown when a level ends: the finishing place, the trophy each place earns and the
 * coin winnings. A place looks up its trophy at index place - 1 in Trophies. CurrencyWinnings pays
 * its full amount times a multiplier, divided by a denominator.
 */
using System;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Extensions;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Models;

namespace Assets.Code.Screens.LevelFinish {
  public class WinningBoxRc : MonoBehaviour {
    [NotNull] public Image background, placeTrophy;
    [NotNull] public Text placeText;
    [NotNull] public DOTweenAnimation placeTextAnimation, trophyAnimation;
    public int denominator = 1;
    public Trophies trophies;
  }

  [Serializable]
  public class Trophies {
    /// <summary>Index 0 is the first place.</summary>
    public Trophy[] byPlace;

    /// <summary>
    /// Place 1 reads byPlace[0]. The lookup goes through get, and its Option result lets a place
    /// with no trophy be handled without indexing past the array.
    /// </summary>
    public Option<Trophy> trophyByPlace(FinishPlace place) => byPlace.get(place.place - 1);
  }

  [Serializable]
  public class Trophy {
    public Sprite trophySprite;
    public int multiplier = 1;
  }

  public class CurrencyWinnings {
    /// <summary>
    /// amount uses integer arithmetic, so any remainder is dropped: 100 * 3 / 2 gives 150, and 100
    /// * 1 / 3 gives 33. A denominator of 0 throws when amount is read.
    /// </summary>
    public readonly int fullAmount, multiplier, denominator;

    public CurrencyWinnings(int fullAmount, int multiplier, int denominator) {
      this.fullAmount = fullAmount;
      this.multiplier = multiplier;
      this.denominator = denominator;
    }

    /// <summary>What is paid: fullAmount * multiplier / denominator.</summary>
    public int amount => fullAmount * multiplier / denominator;
  }

  public class CarWinnings {
    public readonly CarsSkinModel car;
    public CarWinnings(CarsSkinModel car) { this.car = car; }
  }

  /// <summary>A race place; 1 is first.</summary>
  public struct FinishPlace {
    public readonly int place;
    public FinishPlace(int place) { this.place = place; }
  }

  [Serializable]
  public class LevelFinishRewards {
    /// <summary>Coins a won level pays (before any place multiplier).</summary>
    public int currency = 100;
  }
}
