/*
 * Wraps a named undo step that can be applied to a chosen RPC target, or turned into a Repair that
 * always sends it to everyone. MirrorsOnMe is stored as given for callers to read.
 */
using System;
using Photon.Pun;
using PeakSentinel.Reporting;

namespace PeakSentinel.Detection;
public sealed class Recovery
{
    private readonly Action<RpcTarget> _apply;

    public Recovery(string action, Action<RpcTarget> apply, bool mirrorsOnMe = false)
    {
        Action = action;
        MirrorsOnMe = mirrorsOnMe;
        _apply = apply;
    }

    public string Action { get; }
    public bool MirrorsOnMe { get; }

    public void Apply(RpcTarget target) => _apply(target);

    public Repair AsRepair()
    {
        return new Repair(Action, () => _apply(RpcTarget.All));
    }
}
