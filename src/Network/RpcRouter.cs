using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using PeakSentinel.Reporting;
using UnityEngine;

namespace PeakSentinel.Network;
using Photon.Realtime;

// One decoded RPC, shared by every audit.
public readonly struct RpcCall
{
    public RpcCall(string method, Player sender, PhotonView view, object[] arguments, bool selfCheck = false)
    {
        SelfCheck = selfCheck;
        Method = method;
        Sender = sender;
        View = view;
        Arguments = arguments;
    }

    public string Method { get; }
    public Player Sender { get; }
    public PhotonView View { get; }
    public object[] Arguments { get; }

    // Our own outgoing call, being read back before it is delivered.
    public bool SelfCheck { get; }
    /// <summary>
    /// This is null whenever the view id did not resolve.
    /// </summary>
    public Player Owner => View == null ? null : View.Owner;
    public bool FromHost => Sender != null && Sender.IsMasterClient;
    /// <summary>
    /// A self-check call is never FromLocal, even though its sender is the local player.
    /// </summary>
    public bool FromLocal => !SelfCheck && Sender != null && Sender.IsLocal;
    public bool FromOwner => IsSame(Sender, Owner);

    /// <summary>
    /// A missing or short argument array yields null rather than throwing. MagnitudeAt yields 0 for
    /// anything that is not a Vector3.
    /// </summary>
    public object Argument(int index) => Arguments != null && Arguments.Length > index ? Arguments[index] : null;
    public string StringAt(int index) => Argument(index) as string;
    public float MagnitudeAt(int index) => Argument(index) is Vector3 v ? v.magnitude : 0f;

    // Covers both an already-resolved view and a raw viewID, which the game allows.
    public PhotonView ViewAt(int index)
    {
        return Argument(index) switch
        {
            PhotonView view => view,
            int viewId => PhotonView.Find(viewId),
            _ => null
        };
    }

    public bool SentBy(Player player) => IsSame(Sender, player);

    public T Component<T>() where T : Component =>
        View != null && View.TryGetComponent(out T component) ? component : null;

    // Compared by actor number rather than by reference.
    private static bool IsSame(Player first, Player second) =>
        first != null && second != null && first.ActorNumber == second.ActorNumber;
}

// Sees every RPC before the game, so nothing the game does with it can hide the raw values.
public sealed class RpcRouter
{
    private const string AuditErrorLevel = "AUDIT ERROR";

    private readonly List<IRpcAudit> _audits;
    private readonly DebugTrace _trace;
    private readonly StateLedger _ledger;
    private readonly TrustList _trust;
    private readonly Func<bool> _checksMe;

    public RpcRouter(DebugTrace trace, StateLedger ledger, TrustList trust, Func<bool> checksMe, params IRpcAudit[] audits)
    {
        _checksMe = checksMe;
        _trust = trust;
        _ledger = ledger;
        _trace = trace;
        _audits = new List<IRpcAudit>(audits);
    }

    // Over the wire it is an index into PhotonServerSettings.RpcList, not a string.
    public static string MethodOf(Hashtable rpc)
    {
        // An index beyond the RpcList yields null, and Inspect then lets the call through
        // unchecked.
        return rpc[(byte)5] is byte index ? PhotonNetwork.PhotonServerSettings.RpcList.ElementAtOrDefault(index) : rpc[(byte)3] as string; // (byte)3 carries the name as a string
    }

    // Runs before the game executes the RPC: returning false drops it.
    public bool Inspect(Hashtable rpc, Player sender)
    {
        // A call with no int view id or an unresolved method name passes without any audit.
        if (rpc == null || rpc[(byte)0] is not int viewId) return true;
        var method = MethodOf(rpc);
        if (method == null) return true;
        // View is null when no view with that id exists, so audits must handle a missing view.
        var call = new RpcCall(method, sender, PhotonView.Find(viewId), rpc[(byte)4] as object[]);

        // The trace is written before the audits run, so it holds the call even when an audit
        // throws or drops it.
        if (_trace.TracesAllRpcs || _audits.Exists(audit => audit.Watches(method)))
            _trace.Rpc(method, sender, viewId, call.Owner, call.Arguments);

        var allowed = true;
        foreach (var audit in _audits)
            if (audit.Watches(method)) allowed &= InspectSafely(audit, call);

        // Recorded after, so an audit reading the ledger for one player sees that player's
        // state from before this call. A trusted player's call is still inspected but never dropped.
        allowed |= _trust.Trusts(sender);
        // Only calls that go through update the ledger.
        if (allowed) _ledger.Note(sender, rpc);
        return allowed;
    }

    // Our own outgoing RPCs are applied by remote copies the same way anyone else's are, so
    // the same plausibility limits apply to us before the send, not only to what arrived.
    public void InspectOwn(PhotonView view, string method, object[] arguments)
    {
        // Nothing is checked outside a room, or when the caller's switch says our own calls are
        // not to be checked.
        if (view == null || method == null || !PhotonNetwork.InRoom || !_checksMe()) return;
        var call = new RpcCall(method, PhotonNetwork.LocalPlayer, view, arguments, selfCheck: true);
        foreach (var audit in _audits)
            if (audit.Watches(method)) InspectSafely(audit, call);
    }

    // A defect in one audit treats the call as implausible rather than letting it through.
    private bool InspectSafely(IRpcAudit audit, RpcCall call)
    {
        try { return audit.Inspect(call); }
        catch (Exception error)
        {
            _trace.Finding(AuditErrorLevel, call.Sender, audit.GetType().Name + " failed on " + call.Method + " (" + error.GetType().Name + "), the call was dropped");
            return false;
        }
    }
}
