// Replacement of the UnityMainThreadDispatcher script: queues work from SDK callbacks to run on the main
// thread at the start of the next frame.
using System;
using UnityEngine;

public class UnityMainThreadDispatcher
{
    private static readonly UnityMainThreadDispatcher Shared = new UnityMainThreadDispatcher();

    public static UnityMainThreadDispatcher Instance()
    {
        return Shared;
    }

    public void Enqueue(Action action)
    {
        if (action != null)
        {
            UnityPlayer.NextFrame(action);
        }
    }
}
