using Assets.Code.GameType;
using Assets.Code.Screens;
using Assets.Code.Screens.Dialog;
using Code.Utils;
using UnityEngine;

namespace Assets.Code {
  /// <summary>The main scene's root binding.</summary>
  public partial class Main : MonoBehaviour {
    public GameObject splashGo, smokeGo;
    public AudioBinding audioBinding;
    public RateUsBinding rateUs;
    public Shader optimizedUIDefaultShader;
    public DataForGameType gameData;
    public Canvas canvas;
    public Camera canvasCamera;
    // Screen bindings: a screen joins with a field here and one line in InitializationController.init.
    public LoadingCoverBinding loadingCover;
    public ModalDialog shortInfoDialog;
    public StartScreenBinding startScreen;
    /// <summary>The level-finished screen; its variant (NoCoins, RC) is scene data.</summary>
    public Screens.Forwarded.LevelFinishedScreenBase levelFinished;
    public Sounds.SoundInfoOption watchAdToGetMoreCoinsSound;
    public PlayScreen play;
    public MiniGames.MiniGamesScreen miniGames;
    /// <summary>The game's cars (prefabs).</summary>
    public Cars.CarBinding[] cars;
    public WorldBinding[] worlds;
    public WorldSelectBinding worldSelect;
    public LevelSelectBinding levelSelect;
    public Screens.Unlock.WorldUnlockScreen worldUnlock;
  }
}
