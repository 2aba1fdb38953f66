// Stand-in for the AsyncAwaitUtil asset: `await` on a coroutine's IEnumerator. The coroutine runs
// in the frame loop (UnityEngine.Engine) and the continuation follows there once it ends.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class IEnumeratorAwaitExtensions
{
    public static CoroutineAwaiter GetAwaiter(this IEnumerator coroutine)
    {
        return new CoroutineAwaiter(coroutine);
    }
}

public class CoroutineAwaiter : INotifyCompletion
{
    readonly IEnumerator coroutine;

    public CoroutineAwaiter(IEnumerator coroutine) { this.coroutine = coroutine; }

    public bool IsCompleted => false;

    public void GetResult() { }

    public void OnCompleted(Action continuation)
    {
        Engine.StartCoroutine(coroutine, continuation);
    }
}
