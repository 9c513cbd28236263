using Assets.Code.GameType;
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
  }

  /// <summary>The rate-us dialog; hidden until asked for.</summary>
  public partial class RateUsBinding : MonoBehaviour {
    public void init() => gameObject.SetActive(false);
  }
}
