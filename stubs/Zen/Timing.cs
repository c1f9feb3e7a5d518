// Replacement for the Zen helper library, written from the mod's calls: run an action later, by frames or seconds.
using System;
using System.Collections;
using UnityEngine;

namespace Zen.Lib;

public static class Timing
{
    // Called by its plain name (using static), so it is no extension method.
    public static Coroutine Delay(MonoBehaviour owner, float seconds, Action action) =>
        Run(owner, new WaitForSecondsRealtime(seconds), action);

    public static Coroutine NextFrame(this MonoBehaviour owner, Action action) => Run(owner, null, action);

    // Runs on the current mod's object when it is live, else on the owner; skipped if the owner is gone by then.
    static Coroutine Run(MonoBehaviour owner, object wait, Action action)
    {
        MonoBehaviour host = ZenMod.Current && ZenMod.Current.isActiveAndEnabled ? ZenMod.Current : owner;
        return host.StartCoroutine(Wait(owner, wait, action));
    }

    static IEnumerator Wait(MonoBehaviour owner, object wait, Action action)
    {
        yield return wait;
        if (owner) action();
    }
}
