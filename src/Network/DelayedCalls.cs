using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeakSentinel.Network;

// Holds back a decision that needs extra context, then runs it.
public sealed class DelayedCalls : MonoBehaviour
{
    private readonly Dictionary<int, (float Due, Action Call)> _calls = new();
    private readonly List<int> _due = new();

    private void Update()
    {
        if (_calls.Count == 0) return;
        // Due keys are collected first, because removing from a dictionary while enumerating it
        // throws. The list is cleared before, not after, so a call that throws leaves no key
        // behind that is already gone.
        _due.Clear();
        foreach (var entry in _calls)
            if (Time.unscaledTime >= entry.Value.Due) _due.Add(entry.Key);
        foreach (var key in _due)
        {
            var call = _calls[key].Call;
            _calls.Remove(key);
            // The entry is removed before the call runs, so the call can schedule the same key
            // again.
            call();
        }
    }

    /// <summary>
    /// A second call under the same key replaces the pending one and its due time. Unscaled time
    /// keeps pauses and time scale from delaying it.
    /// </summary>
    public void After(int key, float seconds, Action call) => _calls[key] = (Time.unscaledTime + seconds, call);
    public bool Pending(int key) => _calls.ContainsKey(key);
}
