// Stand-in of Photon's Photon.Pun.ServerSettings: only the RPC shortcut list (an RPC's index in it travels instead of its name).
using System.Collections.Generic;

namespace Photon.Pun;

public class ServerSettings
{
    public List<string> RpcList = new List<string>();
}
