using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace Code.Utils {
  /// <summary>Holds the audio source of the main scene.</summary>
  public partial class AudioBinding : MonoBehaviour {
    public AudioSource source;
  }

  /// <summary>The global sound player.</summary>
  public partial class AudioPlayer {
    public static Option<AudioPlayer> instance { get; private set; }
    readonly AudioBinding binding;

    public AudioPlayer(AudioBinding binding) { this.binding = binding; }

    public static void init(AudioPlayer player) => instance = F.some(player);

    public void play(AudioClip clip, float volume) {
      if (clip && binding && binding.source) binding.source.PlayOneShot(clip, volume);
    }
  }

  /// <summary>The water-splash and smoke prefabs; no water or crash effect uses them in this build.</summary>
  public static class WaterSplash {
    public static void init(GameObject splashGo, GameObject smokeGo) { }
  }

  /// <summary>A debug-console section about the screen size textures are made for.</summary>
  public static class TextureSize {
    public static void registerTextureConsole() {
      DConsole.instance.onShow += dc => {
        dc.registrarFor(nameof(TextureSize)).register("current resolution", () => Screen.currentResolution);
      };
    }
  }

  /// <summary>Geocoding on the device: the country of the device's locale.</summary>
  public static class LocalGeocoding {
    public static Future<Option<GeocodeResult>> geocode() {
      var country = F.none<GeocodeResult>();
      if (Application.platform == RuntimePlatform.Android) {
        try {
          using (var locale = new AndroidJavaClass("java.util.Locale").CallStatic<AndroidJavaObject>("getDefault")) {
            var code = locale.Call<string>("getCountry");
            if (!string.IsNullOrEmpty(code)) country = F.some(new GeocodeResult(code.ToUpperInvariant()));
          }
        }
        catch (AndroidJavaException e) { Log.d.error($"Local geocoding failed: {e.Message}"); }
      }
      return Future.successful(country);
    }
  }
}
