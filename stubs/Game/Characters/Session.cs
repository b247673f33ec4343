// Stand-in of the game's Peak.Network.NetCode.Session: the kick of a player who is still joining.
using Photon.Pun;

namespace Peak.Network.NetCode;

public static class Session
{
    /// <summary>The host sends the player with that user id away: their client leaves the room.</summary>
    public static void Kick(string userId)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        foreach (Photon.Realtime.Player player in PhotonNetwork.PlayerList)
        {
            if (!player.IsLocal && player.UserId == userId)
            {
                PhotonNetwork.NetworkingClient.Record("Kick (session) " + player);
                GameLevel.RemovePlayer(player);
            }
        }
    }
}
