/*
 * Builds a paged grid of level buttons inside a carousel, levelsPerScreen buttons to a page, and
 * wires optional previous/next arrows and a pagination bar to that carousel. init destroys old
 * pages, clones the grid template for each page, adds one button per level and jumps to the first
 * page. The pagination bar counts pages from 1 and the carousel from 0, so the handlers convert
 * between them.
 */
using AdvancedInspector;
using com.beltelor.LORVARELLib.Components;
using Assets;
using Assets.Code.Models;
using com.beltelor.LORVARELLib.Components.ui;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using Assets.modules.legacy_block_bar;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Code.Screens.ScreenElements {
  public class LevelSelectPanelGrid : LevelSelectPanelBase, IWorldBoundedScreenElement {
    #pragma warning disable CS0649
    [SerializeField] GameObject grid;
    [SerializeField] LevelButton button;
    [SerializeField, Group("Optional")] GameObject prevPage;
    [SerializeField, Group("Optional")] GameObject nextPage;
    [SerializeField, Group("Optional")] BlockBar pagination;
    #pragma warning restore CS0649

    [SerializeField]
    Carousel carousel;

    int totalPages { get { return carousel.elements.Count; } }

    protected override void OnRectTransformDimensionsChange()
    {
      // Page spacing is half the panel width plus carouselOffset, but never below
      // carouselMinDistance: width 800, offset 20 and minimum 300 give 420.
      carousel.SpaceBetweenSelectedAndAdjacentPages = carousel.SpaceBetweenOtherPages = Mathf.Max(carouselMinDistance, ((RectTransform) transform).rect.width / 2 + carouselOffset);
    }

    [SerializeField] int levelsPerScreen = 12;
    [SerializeField]
    int carouselOffset;

    [SerializeField]
    int carouselMinDistance;

    protected override void Awake() {
      if (prevPage) prevPage.EnsureComponent<UIClickForwarder>().onClick.subscribe(onPrevPageClicked);
      if (nextPage) nextPage.EnsureComponent<UIClickForwarder>().onClick.subscribe(onNextPageClicked);
      if (pagination) {
        pagination.blockClicked.subscribe(onPageSelected);
        // The page-change listener is added only when a pagination bar exists, because
        // onPageChanged writes to that bar.
        carousel.pageIndex.subscribe(onPageChanged);
      }
    }

    /// <summary>Makes one button per level of the world, levelsPerScreen a page (a clone of grid, named page1...) in the carousel.</summary>
    void IWorldBoundedScreenElement.init(WorldModel world) {
      init(world);
      foreach (var page in carousel.elements) Destroy(page);
      carousel.elements.Clear();
      buttons.Clear();
      for (var i = 0; i < world.binding.levels.Length; i++) {
        // A new page starts at level indexes 0, 12, 24 and so on when levelsPerScreen is 12, so 25
        // levels make 3 pages and the last one holds a single button.
        if (i % levelsPerScreen == 0) carousel.elements.Add(Instantiate(grid, carousel.transform));
        carousel.elements[totalPages - 1].name = "page" + totalPages;
        // Buttons are added in level order across all pages, so the index-based LevelIds from the
        // base refresh run on from one page to the next.
        add(Instantiate(button, carousel.elements[totalPages - 1].transform));
      }
      // With zero levels no page is created and the bar gets a maximum of 0.
      if (pagination) pagination.maxActions = (uint) totalPages;
      carousel.setPageAnimated(0);
    }

    void onPrevPageClicked(Unit _) => carousel.prevPage();
    void onNextPageClicked(Unit _) => carousel.nextPage();
    void onPageSelected(int number) => carousel.setPageAnimated(number - 1);
    void onPageChanged(int index) => pagination.activeActions = (uint)(index + 1);
  }
}
