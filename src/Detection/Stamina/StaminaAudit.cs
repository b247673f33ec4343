using Peak.Afflictions;
using PeakSentinel.Compat;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using Photon.Pun;
using Photon.Realtime;
using Zorro.Core;
using UnityEngine;

namespace PeakSentinel.Detection.Stamina;

/// <summary>
/// Finds players whose stamina never goes down even though they keep running or climbing.
///
/// While someone sprints or climbs, their stamina should fall below its lowest value so far. A
/// lowest value that holds for too long, with nothing to explain it, is reported. Bonus stamina
/// that is handed out again restarts the count.
/// </summary>
public sealed class StaminaAudit : MonoBehaviour
{
    // How often the stamina of every player is read.
    private const float SampleSeconds = 0.25f;

    // How often a sample is traced when tracing is on.
    private const float TraceSeconds = 0.5f;

    // A fall smaller than this does not count as stamina spent.
    private const float HangingDrain = 0.001f;

    // How far a climbing surface around the hand is searched for, and how many are looked at.
    private const float SurfaceReach = 1f;
    private const int SurfaceBuffer = 8;

    // A surface whose stamina multiplier is at most this counts as a light one.
    private const float LightSurface = 0.34f;

    // At or below this the stamina is nearly empty, so the number stops telling us anything.
    private const float NearlyEmpty = 0.1f;

    // Names the states in the places they are set, and the log lines and reports it becomes.
    private const string Tag = "infinite stamina";
    private const string Sprint = "sprinting";
    private const string Climb = "climbing";
    private const string Dead = "dead or passed out";
    private const string Airport = "airport";
    private const string StaminaItem = "stamina item effect";
    private const string Empty = "stamina nearly empty";
    private const string Ladder = "ladder or light climbing surface";

    // When set, the local player is checked as well.
    public bool CheckLocal { get; set; }

    /// <summary>
    /// Keyed by actor number, so a player's track survives their Character object being replaced.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<int, StaminaTrack> _tracks = new();

    // Reused buffer for the surfaces found around a climbing hand.
    private readonly Collider[] _surfaces = new Collider[SurfaceBuffer];
    private SuspicionReport _report;
    private DebugTrace _trace;
    private DetectionSettings _detection;
    private StaminaSettings _settings;
    private TrueAscentState _ascent;
    private int _surfaceMask;
    private float _nextSample;

    public void Initialize(SuspicionReport report, DebugTrace trace, DetectionSettings detection, StaminaSettings settings, TrueAscentState ascent)
    {
        _surfaceMask = HelperFunctions.GetMask(HelperFunctions.LayerType.TerrainMap);
        _ascent = ascent;
        _report = report;
        _trace = trace;
        _detection = detection;
        _settings = settings;
    }

    private void Update()
    {
        // Samples are taken at most every SampleSeconds, and UnspentFor adds that same step per
        // sample, so the counter reads as seconds only while this throttle holds.
        if (!_detection.Stamina.Value || Time.time < _nextSample)
        {
            return;
        }
        _nextSample = Time.time + SampleSeconds;

        foreach (Character character in Character.AllCharacters)
        {
            // && binds tighter than ||, so the local player is skipped only when both CheckLocal
            // and CheckMyself are off.
            if (character == null || character.IsLocal && !CheckLocal && !_detection.CheckMyself.Value || character.isBot || character.photonView.Owner == null)
            {
                continue;
            }
            Sample(character, Time.time);
        }
    }

    private void Sample(Character character, float now)
    {
        StaminaTrack track = TrackOf(character.photonView.Owner.ActorNumber);
        string effort = EffortOf(character);
        // Regular and bonus stamina are summed, so spending either one counts as a drop.
        float stamina = character.data.currentStamina + character.data.extraStamina;
        // Exemptions are looked up only while someone is exerting; at rest there is nothing to
        // excuse.
        string exemption = effort == null ? null : ExemptionOf(character, stamina);

        if (effort == null || exemption != null)
        {
            if (exemption != null)
            {
                Trace(character, track, now, $"{effort}, stamina {stamina:F2}, not checked: {exemption}");
            }
            // Reset also clears Flagged, so a player who rests or is excused can be reported again
            // on a later stretch. Bonus and NextTrace are kept.
            track.Reset();
            return;
        }

        // Bonus stamina that rose by more than the minimum was handed out again.
        bool gained = character.data.extraStamina > track.Bonus + _settings.MinDrop.Value;
        track.Bonus = character.data.extraStamina;
        // Only a fall of more than HangingDrain below the lowest value counts. With lowest 0.500,
        // 0.4995 is not spent but 0.498 is. A rise above the lowest leaves it in place, so
        // regaining stamina while sprinting keeps the counter running.
        if (!track.Lowest.HasValue || gained || stamina < track.Lowest.Value - HangingDrain)
        {
            // Stamina was spent or granted: from here the counter runs again.
            track.Lowest = stamina;
            track.UnspentFor = 0f;
        }
        else
        {
            // With FlagSeconds at 3, a report needs 12 samples in a row without a drop.
            track.UnspentFor += SampleSeconds;
        }

        Trace(character, track, now,
            $"{effort}, stamina {stamina:F2} (regular {character.data.currentStamina:F2}, bonus {character.data.extraStamina:F2}), lowest {track.Lowest.Value:F2}, not spent for {track.UnspentFor:F2} s");
        // Flagged stays set until Reset, so a stretch is reported once.
        if (track.Flagged || track.UnspentFor < _settings.FlagSeconds.Value)
        {
            return;
        }
        track.Flagged = true;
        _report.Tag(character.photonView.Owner, Tag);
        _report.Suspect(character.photonView.Owner, FindingCategory.Cheats,
            $"stamina does not go down: {effort} for {track.UnspentFor:F1} s at stamina {stamina:F2}");
    }

    private string EffortOf(Character character)
    {
        CharacterData data = character.data;
        if (data.isClimbing || data.isRopeClimbing || data.isVineClimbing)
        {
            return Climb;
        }

        Vector3 speed = data.avarageVelocity;
        // Squared speeds are compared to avoid a square root. A MinSprintSpeed of 4 means more
        // than 16.
        bool fast = new Vector2(speed.x, speed.z).sqrMagnitude
            > _settings.MinSprintSpeed.Value * _settings.MinSprintSpeed.Value;
        // A sprint flag counts only on the ground and at speed. Standing still or being in the air
        // with it set is no effort.
        if (!data.isSprinting || !data.isGrounded || !fast)
        {
            return null;
        }
        return Sprint;
    }

    private string ExemptionOf(Character character, float stamina)
    {
        CharacterData data = character.data;
        if (data.dead || data.passedOut || data.fullyPassedOut)
        {
            return Dead;
        }
        if (character.inAirport)
        {
            return Airport;
        }

        // Item effects that keep stamina up.
        CharacterAfflictions afflictions = character.refs.afflictions;
        if (afflictions.HasAfflictionType(Affliction.AfflictionType.InfiniteStamina, out _)
            || afflictions.HasAfflictionType(Affliction.AfflictionType.FasterBoi, out _))
        {
            return StaminaItem;
        }

        // What another mod explains about this player's stamina.
        string ascended = _ascent.StaminaCause(character);
        if (ascended != null)
        {
            return ascended;
        }

        // Only wall climbing is checked against light surfaces. Rope and vine climbing never get
        // this exemption.
        if (data.isClimbing && OnLightSurface(data.climbPos))
        {
            return Ladder;
        }

        // Near zero the value cannot visibly fall any further, so holding there proves nothing.
        return stamina <= NearlyEmpty ? Empty : null;
    }

    // True when a climbing surface near the hand makes climbing cheaper than this factor.
    private bool OnLightSurface(Vector3 climbPos)
    {
        // At most SurfaceBuffer colliders are returned. Any beyond the eighth are not looked at.
        int found = Physics.OverlapSphereNonAlloc(climbPos, SurfaceReach, _surfaces, _surfaceMask);
        for (int i = 0; i < found; i++)
        {
            if (_surfaces[i].TryGetComponent<ClimbModifierSurface>(out ClimbModifierSurface modifier)
                && modifier.staminaUsageMultiplier <= LightSurface)
            {
                return true;
            }
        }
        return false;
    }

    private StaminaTrack TrackOf(int actor)
    {
        if (!_tracks.TryGetValue(actor, out StaminaTrack track))
        {
            track = new StaminaTrack();
            _tracks[actor] = track;
        }
        return track;
    }

    // Traces at most once per TraceSeconds per player, so the channel stays readable.
    private void Trace(Character character, StaminaTrack track, float now, string numbers)
    {
        if (!_settings.TraceSamples.Value || now < track.NextTrace)
        {
            return;
        }
        track.NextTrace = now + TraceSeconds;
        _trace.Stamina(character.photonView.Owner, numbers);
    }
}

/// <summary>What one player's stamina has been doing since it last went down.</summary>
public sealed class StaminaTrack
{
    // Lowest value not spent so far ("nothing spent down to here").
    public float? Lowest { get; set; }

    // How long the value has stayed above that low.
    public float UnspentFor { get; set; }

    // Already reported, so a player is flagged once.
    public bool Flagged { get; set; }

    // When the next trace line is allowed for this player.
    public float NextTrace { get; set; }

    // The bonus stamina seen at the last sample.
    public float Bonus { get; set; }

    // Starts the count over.
    public void Reset()
    {
        Lowest = null;
        UnspentFor = 0f;
        Flagged = false;
    }
}
