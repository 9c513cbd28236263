/*
 * Loads the Android permission explanation texts from Resources, and returns a failed Try instead
 * of throwing when the asset cannot be found.
 */
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Android {
  /// <summary>Texts that explain the Android permissions the game asks for; a Resources asset.</summary>
  public partial class AndroidPermissionAskerExplanations : ScriptableObject {
    public const string RESOURCE_PATH = nameof(AndroidPermissionAskerExplanations);

    public static Try<AndroidPermissionAskerExplanations> loadFromResource() => F.doTry(() => {
      var loaded = Resources.Load<AndroidPermissionAskerExplanations>(RESOURCE_PATH);
      // Resources.Load gives null rather than throwing when nothing of this type is at the path,
      // so this throw is what makes the Try fail.
      if (loaded == null) throw new Exception($"No {nameof(AndroidPermissionAskerExplanations)} at Resources/{RESOURCE_PATH}");
      return loaded;
    });
  }
}
