/*
 * Unity helpers for copying colours and vectors with one component replaced, getting or adding
 * components, cloning prefabs with optional placement, and sending a UnityWebRequest as a Future.
 * toFuture starts the send coroutine through ASync.StartCoroutine, and the coroutine completes the
 * promise when the request finishes, with a failure turned into a Left holding an error message.
 */
using System.Collections;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace com.beltelor.LORVARELLib.Extensions {
  public static partial class UnityExts {
    public static Color withAlpha(this Color c, float alpha) => new Color(c.r, c.g, c.b, alpha);
    public static void applyAlpha(this Graphic g, float alpha) => g.color = g.color.withAlpha(alpha);
    public static Vector3 withZ(this Vector3 v, float z) => new Vector3(v.x, v.y, z);

    public static A EnsureComponent<A>(this GameObject go) where A : Component {
      var c = go.GetComponent<A>();
      // Unity overloads the bool conversion, so a missing or destroyed component counts as false
      // and a new one is added.
      return c ? c : go.AddComponent<A>();
    }

    /// <summary>
    /// F.opt maps a destroyed Unity object to None as well as a C# null.
    /// </summary>
    public static Option<A> GetComponentSafe<A>(this GameObject go) where A : Component => F.opt(go.GetComponent<A>());

    /// <summary>Instantiates the prefab and applies the given transform and active settings.</summary>
    public static A clone<A>(
      this A prefab, Vector3? position = null, Quaternion? rotation = null, Transform parent = null, bool? active = null
    ) where A : UnityEngine.Object {
      A a;
      if (position.HasValue || rotation.HasValue) {
        // The prefab's own transform is needed only when a rotation but no position is given;
        // assets that are neither GameObject nor Component fall back to Vector3.zero.
        var t = (prefab as GameObject ?? (prefab as Component)?.gameObject)?.transform;
        var pos = position ?? (t ? t.position : Vector3.zero);
        // A missing rotation becomes identity, not the prefab's rotation.
        var rot = rotation ?? Quaternion.identity;
        a = parent ? UnityEngine.Object.Instantiate(prefab, pos, rot, parent) : UnityEngine.Object.Instantiate(prefab, pos, rot);
      }
      else a = parent ? UnityEngine.Object.Instantiate(prefab, parent) : UnityEngine.Object.Instantiate(prefab);
      // Active state is set after instantiation, and only on GameObject or Component results.
      if (active.HasValue) (a as GameObject ?? (a as Component)?.gameObject)?.SetActive(active.Value);
      return a;
    }

    /// <summary>Sends the request; Left(error text) on a network or HTTP error, else Right(request).</summary>
    public static Future<Either<string, UnityWebRequest>> toFuture(this UnityWebRequest req) =>
      Future<Either<string, UnityWebRequest>>.async(p => ASync.StartCoroutine(send(req, p)));

    static IEnumerator send(UnityWebRequest req, Promise<Either<string, UnityWebRequest>> p) {
      yield return req.SendWebRequest();
      // When req.error is null the message falls back to the status code, so a 404 gives "HTTP
      // 404".
      p.complete(req.isNetworkError || req.isHttpError
        ? new Either<string, UnityWebRequest>(req.error ?? $"HTTP {req.responseCode}")
        : new Either<string, UnityWebRequest>(req));
    }
  }
}
