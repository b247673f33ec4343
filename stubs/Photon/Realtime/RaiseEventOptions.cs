// Stand-in of Photon's Photon.Realtime.RaiseEventOptions, ReceiverGroup and EventCaching: who receives a raised event and how the room caches it.
namespace Photon.Realtime;

public class RaiseEventOptions
{
    public EventCaching CachingOption;

    public ReceiverGroup Receivers;

    /// <summary>When set, only these actors receive the event (Receivers is then ignored).</summary>
    public int[] TargetActors;
}

public enum ReceiverGroup
{
    Others = 0
}

public enum EventCaching
{
    DoNotCache = 0,
    RemoveFromRoomCache = 6
}
