// Stand-in of Photon's Photon.Pun.RpcTarget: who an RPC goes to (All also runs it here at once).
namespace Photon.Pun;

public enum RpcTarget
{
    All,
    Others
}
