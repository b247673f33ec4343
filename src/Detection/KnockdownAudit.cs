/*
 * Judges fall RPCs one player sends onto another's character. Local falls are recorded first, so a
 * remote copy with the same duration within 1 s counts as an echo. Calls pass when they come from
 * the owner or host, follow a recent kick, or arrive within 15 s of this client's spawn, and so do
 * falls explained by legitimate forces or the environment. Falls of up to 3 s without spawn blame
 * only raise suspicion, while longer or blamed falls go to VictimGuard with a recovery that sends
 * an unfall RPC.
 */
using System.Collections.Generic;
using UnityEngine;
using PeakSentinel.Detection.Flight;
using PeakSentinel.Network;
using PeakSentinel.Protection;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;

namespace PeakSentinel.Detection;
public sealed class KnockdownAudit : IRpcAudit
{
    private const float LongFallSeconds = 3f;
    private const float EchoSeconds = 1f;
    private const float JoinSyncSeconds = 15f;
    private const string Tag = "knocks other players down";
    private const string NoCause = "no kick, nothing they threw hit them";
    private const string SpawnedCause = "with an item they spawned out of nowhere";

    private readonly SuspicionReport _report;
    private readonly VictimGuard _guard;
    private readonly DetectionSettings _detection;
    private readonly LegitForces _forces;
    private readonly EnvironmentMarks _environment;
    private readonly KickClock _kicks;
    private readonly SpawnBlame _blame;
    private readonly SpawnClock _spawns;
    private readonly Dictionary<Character, (float at, float seconds)> _ownFalls = new();

    public KnockdownAudit(SuspicionReport report, VictimGuard guard, DetectionSettings detection, LegitForces forces, EnvironmentMarks environment, KickClock kicks, SpawnBlame blame, SpawnClock spawns)
    {
        _spawns = spawns;
        _guard = guard;
        _blame = blame;
        _kicks = kicks;
        _report = report;
        _detection = detection;
        _forces = forces;
        _environment = environment;
    }

    public bool Watches(string method) => method == "RPCA_Fall";

    public bool Inspect(RpcCall call)
    {
        // Own falls are stored before the SelfCheck return, so the echo record exists for any
        // copies.
        if (call.FromLocal) { NoteOwnFall(call); return true; }
        if (call.SelfCheck) return true;
        if (!_detection.HarmToOthers.Value || call.Sender == null || call.Owner == null ||
            call.FromOwner || call.FromHost || _kicks.JustKicked(call.Sender) || JustLoaded()) return true;
        Character victim = call.Component<Character>();
        float seconds = SecondsOf(call);
        if (victim == null || _forces.Explains(call.Sender, victim) || _environment.CauseOf(victim) != null || EchoesOwnFall(victim, seconds)) return true;
        string player = PlayerNames.Name(call.Owner);
        // A 2.5 s fall with no blame is only suspected and allowed; a 4 s fall, or any blamed one,
        // is refused.
        if (seconds <= LongFallSeconds && !_blame.Blames(call.Sender))
        {
            _report.Suspect(call.Sender, FindingCategory.Cheats, $"knocked {player} down for {seconds:F1} s ({NoCause})");
            return true;
        }
        string action = $"knocked {player} down for {seconds:F1} s ({(_blame.Blames(call.Sender) ? SpawnedCause : NoCause)})";
        // The caller of Apply picks the RPC target; mirrorsOnMe is set to true.
        Recovery recovery = new Recovery("stood " + player + " back up", target => victim.photonView.RPC("RPCA_UnFall", target), mirrorsOnMe: true);
        return _guard.Refuse(call.Sender, victim, FindingCategory.Cheats, Tag, action, _detection.BlockHarmToOthers.Value, recovery);
    }

    private void NoteOwnFall(RpcCall call)
    {
        Character victim = call.Component<Character>();
        if (victim != null) _ownFalls[victim] = (Time.time, SecondsOf(call));
    }

    private bool EchoesOwnFall(Character victim, float seconds)
    {
        return _ownFalls.TryGetValue(victim, out var echo)
            && Time.time - echo.at <= EchoSeconds && Mathf.Approximately(echo.seconds, seconds);
    }

    private bool JustLoaded()
    {
        Character me = Character.localCharacter;
        // Having no local character yet counts as just loaded.
        return me == null || _spawns.SpawnedWithin(me, JoinSyncSeconds);
    }

    private float SecondsOf(RpcCall call)
    {
        // A missing or non-float argument gives 0 s.
        return call.Argument(0) is float fallTime ? fallTime : 0f;
    }
}
