// Stand-in for Unity's UnityEngine.Audio mixer group asset.
namespace UnityEngine.Audio {
  public partial class AudioMixerGroup : Object { }
}
