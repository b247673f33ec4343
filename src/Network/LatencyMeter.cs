using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Network;

// Estimates each player's ping from the server time their messages were sent at.
public sealed class LatencyMeter
{
    private const float Smoothing = 0.15f;
    private const float StaleSeconds = 5f;
    private const int MaxDelay = 10000; // clock drift or a dropped packet, not a delay worth smoothing

    private readonly Dictionary<int, (float Delay, float At)> _delays = new();

    public void Note(int actor, int sentServerTime)
    {
        // Both values are server milliseconds. A negative result or one above 10000 is dropped and
        // does not disturb the average.
        var delay = PhotonNetwork.ServerTimestamp - sentServerTime;
        if (delay < 0 || delay > MaxDelay) return;
        // The first sample is taken as it is. After that each sample moves the average 15%: from
        // 100 ms, a 200 ms sample gives 115 ms.
        var smoothed = _delays.TryGetValue(actor, out var entry) ? Mathf.Lerp(entry.Delay, delay, Smoothing) : delay;
        _delays[actor] = (smoothed, Time.unscaledTime);
    }

    // The measured delay includes our own half round trip, which is taken off before doubling.
    public int? PingOf(int actor)
    {
        // With no sample in the last five seconds, no ping is given.
        if (!_delays.TryGetValue(actor, out var entry) || Time.unscaledTime - entry.At > StaleSeconds) return null;
        var halfRoundTrip = PhotonNetwork.GetPing() / 2f;
        // For example, a 120 ms delay with our own ping at 80 gives (120 - 40) * 2 = 160. Results
        // are clamped at 0.
        return Mathf.Max(0, Mathf.RoundToInt((entry.Delay - halfRoundTrip) * 2f));
    }
}
