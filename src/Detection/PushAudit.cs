/*
 * Judges force RPCs aimed at another player's character. Pushes are timed in two sliding windows:
 * per attacker over 0.15 s to spot blasts, and per attacker and victim over 3 s to spot repeats.
 * Forces senders put on their own characters only feed the first window. Every unexplained push is
 * refused through VictimGuard with a repair that warps the victim back to the spot recorded at the
 * first push of the window. While blocking is on, an attacker stays held, each further push
 * extending the hold by 3 s.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using PeakSentinel.Network;
using PeakSentinel.Protection;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;

namespace PeakSentinel.Detection;
public sealed class PushAudit : IRpcAudit
{
    private const float BurstSeconds = 0.15f;
    private const int BurstPushes = 2;
    private const float PulseSeconds = 3f;
    private const int PulsePushes = 4;
    private const float BlockSeconds = 3f;
    private const string PulseTag = "pushes other players again and again";
    private const string ExplosionTag = "blasts players with no explosive";
    private const string PushTag = "pushes other players";

    private readonly LegitForces _forces;
    private readonly KickClock _kicks;
    private readonly VictimGuard _guard;
    private readonly DetectionSettings _detection;
    private readonly Dictionary<int, float> _blockedUntil = new();
    private readonly Dictionary<int, Queue<float>> _bursts = new();
    private readonly Dictionary<(int attacker, int victim), Queue<float>> _pulses = new();
    private readonly Dictionary<(int attacker, int victim), Vector3> _standing = new();

    public PushAudit(VictimGuard guard, DetectionSettings detection, LegitForces forces, KickClock kicks)
    {
        _guard = guard;
        _kicks = kicks;
        _forces = forces;
        _detection = detection;
    }

    public bool Watches(string method) => method == "RPCA_AddForceAtPosition" || method == "RPCA_AddForceToBodyPart";

    public bool Inspect(RpcCall call)
    {
        if (call.Sender == null) return true;
        float now = Time.time;
        if (!_detection.HarmToOthers.Value || call.Owner == null || call.FromHost || call.FromLocal || _kicks.JustKicked(call.Sender)) return true;
        // Counting own pushes lets an own launch plus a push on someone else within 0.15 s read as
        // a blast.
        if (call.FromOwner) { Record(_bursts, call.Sender.ActorNumber, now, BurstSeconds); return true; }
        Character victim = call.Component<Character>();
        if (victim == null) return true;
        if (_forces.Explains(call.Sender, victim)) return true;
        int attacker = call.Sender.ActorNumber;
        int victimActor = call.Owner.ActorNumber;
        (int, int) pair = (attacker, victimActor);
        int recent = Record(_bursts, attacker, now, BurstSeconds);
        int hits = Record(_pulses, pair, now, PulseSeconds);
        // The spot is taken only at the first hit of a 3 s run, so the repair returns the victim
        // to before the pushes.
        if (hits == 1) _standing[pair] = victim.Center;
        // A held attacker is refused with no new finding, and the hold restarts.
        if (_blockedUntil.TryGetValue(attacker, out float held) && now < held) { _blockedUntil[attacker] = now + BlockSeconds; return false; }
        // Severity order: two pushes within 0.15 s, then four on one victim within 3 s, then any
        // single push.
        if (recent >= BurstPushes) return Refuse(call, ExplosionTag, "blasted " + PlayerNames.Name(call.Owner) + " away with no explosive", victim, pair);
        if (hits >= PulsePushes) return Refuse(call, PulseTag, "pushed " + PlayerNames.Name(call.Owner) + " again and again (not a kick)", victim, pair);
        return Refuse(call, PushTag, "pushed " + PlayerNames.Name(call.Owner) + " (no kick, nothing they threw hit them)", victim, pair);
    }

    private int Record<TKey>(Dictionary<TKey, Queue<float>> windows, TKey key, float now, float seconds)
    {
        if (!windows.TryGetValue(key, out Queue<float> times)) { times = new Queue<float>(); windows[key] = times; }
        times.Enqueue(now);
        while (now - times.Peek() > seconds) times.Dequeue();
        return times.Count;
    }

    private bool Refuse(RpcCall call, string tag, string action, Character victim, (int attacker, int victim) pair)
    {
        bool blocked = _detection.BlockHarmToOthers.Value;
        if (blocked) _blockedUntil[call.Sender.ActorNumber] = Time.time + BlockSeconds;
        Vector3 place = _standing[pair];
        string player = PlayerNames.Name(call.Owner);
        // The warp is sent to all clients.
        Repair repair = new Repair("returned " + player + " to where they stood", () => victim.photonView.RPC("WarpPlayerRPC", RpcTarget.All, place, true));
        return _guard.Refuse(call.Sender, victim, FindingCategory.Cheats, tag, action, blocked, null, repair);
    }
}
