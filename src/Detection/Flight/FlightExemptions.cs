using Peak.Afflictions;
using PeakSentinel.Compat;
using PeakSentinel.Network;
using UnityEngine;

namespace PeakSentinel.Detection.Flight;

/// <summary>
/// Why a player's movement is not to be counted, checked in a fixed order: what the game itself
/// is doing to them (spawning, airport, held in place, climbing, carried, passed out, knocked
/// down, balloons, glider, afflictions), the environment marks, another mod's state, a rope link,
/// or standing on another player.
/// </summary>
public sealed class FlightExemptions
{
    // Height and horizontal radius within which a player counts as standing on another one.
    private const float StandOnPlayerHeight = 2.5f;
    private const float StandOnPlayerRadius = 1.2f;

    // How long after spawning a player is not checked.
    private const float SpawnGraceSeconds = 15f;

    // Names the reason strings and the log lines that borrow them.
    private const string Spawning = "just spawned";
    private const string Airport = "in the airport";
    private const string Frozen = "held in place by the game";
    private const string Climbing = "climbing";
    private const string Carried = "carried";
    private const string PassedOut = "passed out";
    private const string Fallen = "knocked down (ragdoll)";
    private const string Balloons = "balloons";
    private const string Glider = "glider or parasol";
    private const string LowGravity = "low gravity effect";
    private const string Boosted = "speed or jump boost (energy drink, jump amulet)";
    private const string RopeCarabiner = "rope carabiner";
    private const string OnPlayer = "on a player";

    private readonly RopeLinks _ropes;
    private readonly EnvironmentMarks _environment;
    private readonly SpawnClock _spawns;
    private readonly TrueAscentState _ascent;

    public FlightExemptions(RopeLinks ropes, EnvironmentMarks environment, SpawnClock spawns, TrueAscentState ascent)
    {
        _ascent = ascent;
        _spawns = spawns;
        _ropes = ropes;
        _environment = environment;
    }

    /// <summary>
    /// The reason a player's track is not counted, or null.
    /// </summary>
    public string ReasonFor(Character character, int actor)
    {
        CharacterData data = character.data;
        // The first matching reason wins and is what the trace shows, so cheaper and more specific
        // game states come first.
        if (_spawns.SpawnedWithin(character, SpawnGraceSeconds))
        {
            return Spawning;
        }
        if (character.inAirport)
        {
            return Airport;
        }
        // A kinematic hip rig is moved by the game, not by physics, so gravity does not apply to
        // it.
        if (character.refs.hip.Rig.isKinematic)
        {
            return Frozen;
        }
        // A climb handle counts even when none of the climbing flags is set.
        if (data.isClimbing || data.isRopeClimbing || data.isVineClimbing || data.currentClimbHandle != null)
        {
            return Climbing;
        }
        if (data.isCarried || data.carrier != null || data.carrierCondor != null || data.grabbingPlayer != null)
        {
            return Carried;
        }
        if (data.passedOut || data.fullyPassedOut)
        {
            return PassedOut;
        }
        if (data.fallSeconds > 0f)
        {
            return Fallen;
        }
        // Balloons count whether they are held or already attached.
        if (character.refs.balloons != null && (character.refs.balloons.heldBalloonCount > 0 || character.refs.balloons.currentBalloonCount > 0))
        {
            return Balloons;
        }
        if (data.currentItem != null && (data.currentItem.gliderHold || IsOpenParasol(data.currentItem)))
        {
            return Glider;
        }
        if (character.refs.afflictions.HasAfflictionType(Affliction.AfflictionType.LowGravOn, out _))
        {
            return LowGravity;
        }
        if (HasAny(character, Affliction.AfflictionType.FasterBoi, Affliction.AfflictionType.AddedJump, Affliction.AfflictionType.AddedMaxJump))
        {
            return Boosted;
        }
        // Marks from the environment come after the game's own states, so those states keep their
        // own names in the trace.
        string cause = _environment.CauseOf(character);
        if (cause != null)
        {
            return cause;
        }
        // What another mod explains about this player's movement.
        string ascended = _ascent.MovementCause(character);
        if (ascended != null)
        {
            return ascended;
        }
        // Scans every room property on each call, once per sample for each player who got this
        // far.
        if (_ropes.IsTied(actor))
        {
            return RopeCarabiner;
        }
        if (IsOnAnotherPlayer(character))
        {
            return OnPlayer;
        }
        return null;
    }

    private bool HasAny(Character character, params Affliction.AfflictionType[] types)
    {
        foreach (Affliction.AfflictionType type in types)
        {
            if (character.refs.afflictions.HasAfflictionType(type, out _))
            {
                return true;
            }
        }
        return false;
    }

    // A parasol held open carries its holder down slowly.
    private bool IsOpenParasol(Item item)
    {
        return item.TryGetComponent<Parasol>(out Parasol parasol) && parasol.isOpen;
    }

    private bool IsOnAnotherPlayer(Character character)
    {
        Vector3 feet = character.Center;
        foreach (Character other in Character.AllCharacters)
        {
            if (other == null || other == character)
            {
                continue;
            }
            // Only players above the other one count: higher by 0 to 2.5 m and within 1.2 m
            // sideways (compared squared, 1.44). The check covers every character, bots included.
            Vector3 offset = feet - other.Center;
            Vector2 flat = new Vector2(offset.x, offset.z);
            if (offset.y > 0f && offset.y < StandOnPlayerHeight && flat.sqrMagnitude < StandOnPlayerRadius * StandOnPlayerRadius)
            {
                return true;
            }
        }
        return false;
    }
}
