/*
 * Adds coroutines that can pause on one-shot flags. A coroutine run through
 * StartSignalledCoroutine may yield a WaitOnSignal and is held, frame by frame, until that flag's
 * Fire is called; other yields pass through to Unity. Named flags live in a lazily created shared
 * dictionary and are fired with Signal(id). The overloads with an out parameter also hand back a
 * flag that fires when the routine runs to its end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaitOnSignal
{
    /// <summary>
    /// Set once by Fire and never cleared, so a fired signal lets every later wait pass at once.
    /// </summary>
    public bool IsReady { get; private set; }

    public WaitOnSignal()
    {
        IsReady = false;
    }
    public void Fire()
    {
        IsReady = true;
    }
}

public class SignallingExtensions
{
    static SignallingExtensions _instance;
    /// <summary>
    /// Entries are created on first request and kept, so a Signal sent before anyone waits is still
    /// seen by later waiters.
    /// </summary>
    Dictionary<string, WaitOnSignal> namedSignals;

    public SignallingExtensions()
    {
        namedSignals = new Dictionary<string, WaitOnSignal>();
    }

    public static SignallingExtensions Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SignallingExtensions();
            }
            return _instance;
        }
    }

    public WaitOnSignal GetNamedSignal(string name)
    {
        if (!namedSignals.ContainsKey(name))
            namedSignals[name] = new WaitOnSignal();

        return namedSignals[name];
    }
}


// Informs the caller when the coroutine is about to wait on a signal to change
// Fires the completion signal when coroutine completes
public static class MonoBehaviourExtensions
{
    static IEnumerator EnumerateWithSignals(IEnumerator subCoroutine)
    {
        while (subCoroutine.MoveNext())
        {
            // Only a WaitOnSignal yielded directly by this routine is intercepted; objects yielded
            // inside nested enumerators reach Unity unchanged.
            if (subCoroutine.Current is WaitOnSignal)
            {
                WaitOnSignal wos = subCoroutine.Current as WaitOnSignal;

                while (!wos.IsReady)
                {
                    yield return null;
                }
            }
            else
            {
                yield return subCoroutine.Current;
            }
        }
    }

    static IEnumerator EnumerateWithCompletion(IEnumerator subCoroutine, WaitOnSignal completion)
    {
        while (subCoroutine.MoveNext())
        {
            yield return subCoroutine.Current;
        }
        // Reached only when the routine finishes normally; stopping the coroutine leaves the
        // completion signal unfired.
        completion.Fire();
    }
    
    public static Coroutine StartSignalledCoroutine(this MonoBehaviour behav, IEnumerator signalledCoroutine)
    {
        return behav.StartCoroutine(EnumerateWithSignals(signalledCoroutine));
    }

    public static Coroutine StartSignalledCoroutine(this MonoBehaviour behav, IEnumerator signalledCoroutine, out WaitOnSignal completionSignal)
    {
        completionSignal = new WaitOnSignal();

        // Completion wraps the signal-aware enumerator, so it fires only after all waits inside
        // the routine have passed.
        return behav.StartCoroutine(EnumerateWithCompletion(EnumerateWithSignals(signalledCoroutine), completionSignal));
    }

    public static Coroutine StartCoroutine(this MonoBehaviour behav, IEnumerator routine, out WaitOnSignal completionSignal)
    {
        completionSignal = new WaitOnSignal();

        return behav.StartCoroutine(EnumerateWithCompletion(routine, completionSignal));
    }

    public static void Signal(this MonoBehaviour behav, string id)
    {
        SignallingExtensions.Instance.GetNamedSignal(id).Fire();
    }
}
