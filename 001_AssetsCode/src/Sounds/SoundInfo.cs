using System;
using Code.Utils;
using com.beltelor.LORVARELLib.unity_serialization;
using UnityEngine;

namespace Assets.Code.Sounds {
  /// <summary>A sound clip with its volume, played through the global AudioPlayer.</summary>
  [Serializable]
  public partial class SoundInfo {
    public AudioClip clip;
    [Range(0, 1)] public float volume = 1;

    public void play() {
      foreach (var player in AudioPlayer.instance) player.play(clip, volume);
    }

    /// <summary>Plays only when a clip is assigned.</summary>
    public void playIfSet() { if (clip) play(); }
  }

  [Serializable] public class SoundInfoOption : UnityOption<SoundInfo> { }
}
