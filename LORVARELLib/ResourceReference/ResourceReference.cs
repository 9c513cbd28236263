/*
 * Starts an asynchronous Resources load and pairs the request with a future that a coroutine on
 * the library's loop completes once loading ends.
 */
using System.Collections;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.ResourceReference {
  public static partial class ResourceReference {
    /// <summary>Starts loading from Resources; the future gives Left when nothing of type A is at the path.</summary>
    public static Tpl<ResourceRequest, Future<Either<string, A>>> loadAsync<A>(PathStr path) where A : UnityEngine.Object {
      var request = Resources.LoadAsync<A>(path.unityPath);
      return F.t(request, Future<Either<string, A>>.async(p => ASync.StartCoroutine(wait(path, request, p))));
    }

    static IEnumerator wait<A>(PathStr path, ResourceRequest request, Promise<Either<string, A>> p) where A : UnityEngine.Object {
      // Yielding the request resumes the coroutine only after Unity has finished loading.
      yield return request;
      // A missing asset and an asset of another type both give null here, and so the Left message.
      var a = request.asset as A;
      p.complete(a ? new Either<string, A>(a) : new Either<string, A>($"Resource of type {typeof(A).Name} not found at '{path.unityPath}'"));
    }
  }
}
