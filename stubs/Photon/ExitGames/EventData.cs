// Stand-in of Photon's ExitGames.Client.Photon.EventData: one incoming event (code, sending actor, content).
namespace ExitGames.Client.Photon;

public class EventData
{
    public byte Code;

    /// <summary>The actor number of the player who sent the event (0 for the server).</summary>
    public int Sender { get; set; }

    /// <summary>The event's content: a Hashtable, an object[] or an int[] depending on the code.</summary>
    public object CustomData { get; set; }
}
