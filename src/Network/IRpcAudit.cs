namespace PeakSentinel.Network;

// One check on incoming RPCs, run by the RpcRouter before the game executes the call.
public interface IRpcAudit
{
    // Asked for every RPC, so it must be cheap.
    bool Watches(string method);

    // Returning false drops the call.
    bool Inspect(RpcCall call);
}
