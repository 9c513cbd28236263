// Stand-in for Unity's coroutine and async-operation types (not the real engine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  public partial class YieldInstruction { }

  // Steps once per frame: null = next frame, a yielded IEnumerator runs nested, YieldInstructions wait.
  public sealed partial class Coroutine : YieldInstruction {
    internal readonly MonoBehaviour owner;
    internal bool done;
    readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    object wait;
    float until;

    internal Coroutine(MonoBehaviour owner, IEnumerator root) { this.owner = owner; stack.Push(root); }

    internal bool waiting {
      get {
        if (!owner || !owner.gameObject.activeInHierarchy) { done = true; return true; }
        switch (wait) {
          case WaitForSeconds _: return Time.time < until;
          case AsyncOperation op: return !op.isDone;
          case Coroutine c: return !c.done;
          // Any other yielded value resumes next frame here; Unity resumes WaitForFixedUpdate
          // after the next FixedUpdate.
          default: return false;
        }
      }
    }

    internal void run() {
      wait = null;
      while (!done && stack.Count > 0) {
        var e = stack.Peek();
        bool more;
        try { more = e.MoveNext(); } catch (Exception ex) { Debug.LogException(ex); done = true; return; }
        if (!more) { stack.Pop(); continue; }
        var y = e.Current;
        if (y is IEnumerator n) { stack.Push(n); continue; }
        wait = y;
        if (y is WaitForSeconds w) until = Time.time + w.seconds;
        return;
      }
      done = true;
    }
  }

  public partial class AsyncOperation : YieldInstruction {
    public bool isDone { get; internal set; }
    public float progress { get; internal set; }
    internal void finish() { progress = 1; isDone = true; }
  }

  public partial class ResourceRequest : AsyncOperation {
    public Object asset { get; internal set; }
  }

  public sealed partial class WaitForSeconds : YieldInstruction {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }
}
