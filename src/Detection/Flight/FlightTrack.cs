using System.Collections.Generic;

namespace PeakSentinel.Detection.Flight;

/// <summary>What one player's flight suspicion has been doing since it was last standing.</summary>
public sealed class FlightTrack
{
    private readonly List<(float Time, float Height)> _samples = new();

    // How long gravity has been missing so far.
    public float MissingFor { get; set; }

    // Already reported, so a player is flagged once, not once per sample.
    public bool Flagged { get; set; }

    // When the next trace line is allowed for this player.
    public float NextTrace { get; set; }

    // Where this player stood last time on the ground, for the snap-back. Null until they have
    // been seen on the ground.
    public UnityEngine.Vector3? LastGround { get; set; }

    // Horizontal speed measured over the speed window at the last sample.
    public float FlatSpeed { get; set; }

    // How long the horizontal speed has been above the run limit.
    public float FastFor { get; set; }

    // Already reported for this stretch, so the notice fires on the edge, not every sample.
    public bool SpeedFlagged { get; set; }

    public void Add(float time, float height, float keep)
    {
        _samples.Add((time, height));
        // Samples arrive in time order, so trimming from the front leaves exactly the last keep
        // seconds.
        while (_samples.Count > 0 && time - _samples[0].Time > keep)
        {
            _samples.RemoveAt(0);
        }
    }

    public void Reset()
    {
        _samples.Clear();
        MissingFor = 0f;
        // LastGround, FlatSpeed, FastFor, SpeedFlagged and NextTrace survive a reset. Only the
        // vertical state starts over.
        Flagged = false;
    }

    // Vertical speed over a span ending now, and over the same span one window earlier, so the
    // difference is the speed change over the window.
    public bool TrySpeeds(float now, float window, float span, out float speedNow, out float speedThen)
    {
        speedNow = 0f;
        speedThen = 0f;
        // The earlier span ends window seconds ago and needs span more before that. With window 1
        // and span 0.3, 1.3 s of samples are needed.
        if (_samples.Count < 2 || now - _samples[0].Time < window + span)
        {
            return false;
        }
        speedNow = SpeedAt(now, span);
        speedThen = SpeedAt(now - window, span);
        return true;
    }

    // Speed over the span ending at time:
    // height then minus height span seconds earlier, over span.
    private float SpeedAt(float time, float span)
    {
        return (HeightAt(time) - HeightAt(time - span)) / span;
    }

    // The height measured at or just before the time asked for, or the oldest one kept.
    private float HeightAt(float time)
    {
        // Searches from the newest sample, so the height is at most one sample step older than
        // asked for.
        for (int i = _samples.Count - 1; i >= 0; i--)
        {
            if (_samples[i].Time <= time)
            {
                return _samples[i].Height;
            }
        }
        // Reached only when every sample is newer than the time asked for.
        return _samples[0].Height;
    }
}
