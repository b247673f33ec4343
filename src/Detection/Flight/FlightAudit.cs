using System.Collections.Generic;
using Peak.Afflictions;
using Photon.Pun;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using UnityEngine;

namespace PeakSentinel.Detection.Flight;

/// <summary>
/// Finds players whose vertical speed does not follow gravity in mid-air and players who hold
/// horizontal speed no run reaches. Whatever the game itself explains is left out (see
/// FlightExemptions); only what nothing explains is reported.
/// </summary>
public sealed class FlightAudit : MonoBehaviour
{
    // How often every player is sampled.
    private const float SampleSeconds = 0.1f;

    // The span a vertical speed is measured over.
    private const float SpeedSpan = 0.3f;

    // How often a sample is traced when tracing is on.
    private const float TraceSeconds = 0.5f;

    // Longest ground distance still searched for.
    private const float MaxProbe = 80f;

    // A little longer than the span must be measured: speed needs the edges of the span too.
    private const float HistorySlack = 0.5f;

    // Above this ground distance a landed sample is still traced.
    private const float TraceFloor = 1.3f;

    // The ground position is kept this far above the body, for the snap-back.
    private const float GroundLift = 0.3f;

    // How long a snapped-back player is knocked down.
    private const float SnapFallSeconds = 1.5f;

    // A ground position this close to the body can count as contact.
    private const float ContactReach = 2.5f;

    // The radius of the contact overlap.
    private const float ContactProbe = 0.15f;

    private const string FliesTag = "flies or speeds";

    private readonly Dictionary<int, FlightTrack> _tracks = new();
    private readonly HorizontalSpeed _horizontal = new HorizontalSpeed();
    private SuspicionReport _report;
    private DebugTrace _trace;
    private DetectionSettings _detection;
    private FlightSettings _settings;
    private FlightExemptions _exemptions;
    private int _groundMask;
    private float _nextSample;

    // When set, the local player is checked as well.
    public bool CheckLocal { get; set; }

    public void Initialize(SuspicionReport report, DebugTrace trace, DetectionSettings detection, FlightSettings settings, FlightExemptions exemptions)
    {
        _report = report;
        _trace = trace;
        _detection = detection;
        _settings = settings;
        _exemptions = exemptions;
        _groundMask = HelperFunctions.GetMask(HelperFunctions.LayerType.TerrainMap);
    }

    private void Update()
    {
        if (!_detection.Flight.Value || Time.time < _nextSample)
        {
            return;
        }
        _nextSample = Time.time + SampleSeconds;

        foreach (Character character in Character.AllCharacters)
        {
            if (character == null || character.IsLocal && !CheckLocal && !_detection.CheckMyself.Value || character.isBot || character.photonView.Owner == null)
            {
                continue;
            }
            Sample(character, Time.time);
        }
    }

    private void Sample(Character character, float now)
    {
        int actor = character.photonView.Owner.ActorNumber;
        FlightTrack track = TrackOf(actor);
        // The sphere cast runs only when the game's grounded flag fails the contact test. A
        // grounded player reads as 0 m.
        float ground = Grounded(character) ? 0f : GroundDistance(character);
        // One exemption serves both checks, so anything that excuses a player's height also
        // excuses their speed.
        string exemption = _exemptions.ReasonFor(character, actor);

        // Horizontal speed is measured on every sample, on the ground and in the air.
        track.FlatSpeed = _horizontal.Measure(actor, now, character.Center, _settings.SpeedWindowSeconds.Value);
        CheckSpeed(character, track, exemption);

        // Dead, excused or low players go through Land, which clears the vertical history, so the
        // air window starts over after every landing.
        if (character.data.dead || exemption != null || ground <= _settings.MinGroundDistance.Value)
        {
            Land(character, track, now, ground, exemption);
            return;
        }

        // History is kept for window + span + slack. With a 1 s window that is 1.8 s, enough for
        // TrySpeeds to reach the far edge of the earlier span.
        track.Add(now, character.Center.y, _settings.WindowSeconds.Value + SpeedSpan + HistorySlack);
        if (!track.TrySpeeds(now, _settings.WindowSeconds.Value, SpeedSpan, out float speedNow, out float speedThen))
        {
            TraceSkip(character, track, now, ground, "airborne, collecting the window");
            return;
        }
        // Under gravity, vertical speed falls over the window, so drop is negative. A drop above
        // MaxGravityDrop means the speed held or rose. Example: 0 m/s then 0 m/s gives 0, while -2
        // then -12 gives -10.
        float drop = speedNow - speedThen;
        bool gravityMissing = speedNow > _settings.FastFallSpeed.Value && drop > _settings.MaxGravityDrop.Value;

        // Counted up while the pair of conditions holds, and down again while it does not.
        track.MissingFor = gravityMissing ? track.MissingFor + SampleSeconds : Mathf.Max(track.MissingFor - SampleSeconds, 0f);
        TraceSample(character, track, now, ground, speedNow, drop);
        if (track.Flagged || track.MissingFor < _settings.FlagSeconds.Value)
        {
            return;
        }

        track.Flagged = true;
        Punish(character, track,
            $"is flying: {track.MissingFor:F1} s without gravity, {ground:F1} m above the ground, vertical speed {speedNow:F1} m/s");
    }

    private void Land(Character character, FlightTrack track, float now, float ground, string exemption)
    {
        // Recomputed here because Sample also calls Land for dead or excused players who are still
        // airborne.
        bool landed = ground <= _settings.MinGroundDistance.Value;
        if (exemption != null && !landed)
        {
            TraceSkip(character, track, now, ground, $"not checked: {exemption}");
        }
        else if (ground > TraceFloor)
        {
            TraceSkip(character, track, now, ground, $"below the airborne height {_settings.MinGroundDistance.Value:F1} m");
        }

        // The ground position is kept only while the player stands on it with nothing explaining
        // their movement, so it is where a snap-back returns them to.
        if (exemption == null && !character.data.dead && landed)
        {
            track.LastGround = character.Center + Vector3.up * GroundLift;
        }
        track.Reset();
    }

    // Horizontal speed above the run limit, held long enough and with nothing explaining it.
    private void CheckSpeed(Character character, FlightTrack track, string exemption)
    {
        // Knocked-down players (fallSeconds > 0) are not counted, because a ragdoll can slide
        // fast.
        bool fast = track.FlatSpeed > _settings.MaxRunSpeed.Value
            && exemption == null
            && !character.data.dead
            && character.data.fallSeconds <= 0f;
        track.FastFor = fast ? track.FastFor + SampleSeconds : Mathf.Max(track.FastFor - SampleSeconds, 0f);

        // Once the count is back at zero, the next stretch may be reported again.
        if (track.FastFor <= 0f)
        {
            track.SpeedFlagged = false;
        }
        if (track.SpeedFlagged || track.FastFor < _settings.SpeedFlagSeconds.Value)
        {
            return;
        }

        track.SpeedFlagged = true;
        Punish(character, track,
            $"moves too fast: {track.FlatSpeed:F1} m/s horizontally for {track.FastFor:F1} s (limit {_settings.MaxRunSpeed.Value:F0} m/s)");
    }

    private void Punish(Character character, FlightTrack track, string action)
    {
        // A player is warped back only when BlockFlight is on, this client is host, a ground
        // position is known, the player is not local and the report does not spare them. Otherwise
        // they are only reported as suspect.
        bool warpBack = _detection.BlockFlight.Value
            && PhotonNetwork.IsMasterClient
            && track.LastGround != null
            && !character.IsLocal
            && !_report.Spares(character.photonView.Owner);
        _report.Tag(character.photonView.Owner, FliesTag);
        if (warpBack)
        {
            _report.Recover(character.photonView.Owner, FindingCategory.Cheats, action + ", returned to the ground", true);
            SnapBack(character, track);
        }
        else
        {
            _report.Suspect(character.photonView.Owner, FindingCategory.Cheats, action);
        }
    }

    // The warp goes to the whole room, so the position lands everywhere at once.
    private void SnapBack(Character character, FlightTrack track)
    {
        // LastGround.Value is present because Punish checks it before calling SnapBack.
        character.photonView.RPC("WarpPlayerRPC", RpcTarget.All, track.LastGround.Value, true);
        character.Fall(SnapFallSeconds);
        // The reported stretch is gone; the next report is based on its own movement.
        _horizontal.Forget(character.photonView.Owner.ActorNumber);
        track.FastFor = 0f;
        // LastGround survives Reset, so a second snap-back returns the player to the same place.
        track.Reset();
    }

    private FlightTrack TrackOf(int actor)
    {
        if (!_tracks.TryGetValue(actor, out FlightTrack track))
        {
            track = new FlightTrack();
            _tracks[actor] = track;
        }
        return track;
    }

    // Traces at most once per TraceSeconds per player, so the channel stays readable.
    private void TraceSample(Character character, FlightTrack track, float now, float ground, float speedNow, float drop)
    {
        if (!_settings.TraceSamples.Value || now < track.NextTrace)
        {
            return;
        }
        track.NextTrace = now + TraceSeconds;
        _trace.Flight(character.photonView.Owner,
            $"ground {ground:F1} m, h-speed {track.FlatSpeed:F1}, vy {speedNow:F1}, vy change over {_settings.WindowSeconds.Value:F1} s {drop:F1}, gravity missing {track.MissingFor:F1} s");
    }

    private void TraceSkip(Character character, FlightTrack track, float now, float ground, string reason)
    {
        if (!_settings.TraceSamples.Value || now < track.NextTrace)
        {
            return;
        }
        track.NextTrace = now + TraceSeconds;
        _trace.Flight(character.photonView.Owner,
            $"ground {ground:F1} m, h-speed {track.FlatSpeed:F1} (too fast {track.FastFor:F1} s), {reason}");
    }

    // The game's own grounded flag counts only when its ground position is close to the body and
    // actually touches the terrain.
    private bool Grounded(Character character)
    {
        CharacterData data = character.data;
        // Squared distances are compared: the ground position must be within 6.25, that is within
        // 2.5 m.
        return data.isGrounded && (data.groundPos - character.Center).sqrMagnitude < ContactReach * ContactReach
            && Physics.CheckSphere(data.groundPos, ContactProbe, _groundMask);
    }

    // Distance to the ground below, measured with a sphere cast; MaxProbe when nothing is found.
    private float GroundDistance(Character character)
    {
        float radius = _settings.GroundProbeRadius.Value;
        // hit.distance is how far the sphere's centre travelled, so the radius is added to reach
        // the surface. A hit is never closer than the radius. As with any Unity sphere cast,
        // colliders the sphere already overlaps at the start are not hit.
        return Physics.SphereCast(character.Center, radius, Vector3.down, out RaycastHit hit, MaxProbe, _groundMask)
            ? hit.distance + radius
            : MaxProbe;
    }
}
