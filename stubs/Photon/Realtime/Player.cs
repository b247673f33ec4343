// Stand-in of Photon's Photon.Realtime.Player: one player of the room (actor number, names, custom properties).
using ExitGames.Client.Photon;

namespace Photon.Realtime;

public class Player
{
    internal Player(string nickName, int actorNumber, bool isLocal, Hashtable properties)
    {
        NickName = nickName;
        ActorNumber = actorNumber;
        IsLocal = isLocal;
        if (properties != null)
            foreach (System.Collections.DictionaryEntry entry in properties)
                CustomProperties[entry.Key] = entry.Value;
        // Without authentication data the id follows the "UserID" property the game publishes, else the name.
        UserId = CustomProperties["UserID"] as string ?? nickName;
    }

    /// <summary>The room the player is in; null once the player has left (or the room was left).</summary>
    internal Room RoomReference { get; set; }

    public int ActorNumber { get; }

    public string NickName { get; set; }

    public string UserId { get; set; }

    public bool IsLocal { get; }

    public bool IsMasterClient => RoomReference != null && RoomReference.MasterClientId == ActorNumber;

    public Hashtable CustomProperties { get; } = new Hashtable();

    /// <summary>Merges the properties in (a null value removes its key); for the local player in a room this is a send.</summary>
    public bool SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return false;
        foreach (System.Collections.DictionaryEntry entry in propertiesToSet)
        {
            if (entry.Value == null) CustomProperties.Remove(entry.Key);
            else CustomProperties[entry.Key] = entry.Value;
        }
        if (IsLocal && RoomReference != null)
            RoomReference.LoadBalancingClient.Record("SetCustomProperties of " + this + ": " + LoadBalancingClient.Describe(propertiesToSet));
        return true;
    }

    public override string ToString() => "#" + ActorNumber.ToString("00") + " '" + NickName + "'";
}
