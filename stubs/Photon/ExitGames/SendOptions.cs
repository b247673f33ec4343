// Stand-in of Photon's ExitGames.Client.Photon.SendOptions: how an event is sent (only reliable sending is used).
namespace ExitGames.Client.Photon;

public struct SendOptions
{
    public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };

    public bool Reliability;
}
