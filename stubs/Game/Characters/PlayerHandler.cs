// Stand-in of the game's PlayerHandler: the characters and players of the room's players, and the host's kick.
using System.Collections.Generic;
using Photon.Pun;

public static class PlayerHandler
{
    /// <summary>The character that player owns, or null.</summary>
    public static Character GetPlayerCharacter(Photon.Realtime.Player player)
    {
        if (player == null)
        {
            return null;
        }
        foreach (Character character in Character.AllCharacters)
        {
            if (character != null && !character.isBot && character.photonView != null && character.photonView.OwnerActorNr == player.ActorNumber)
            {
                return character;
            }
        }
        return null;
    }

    /// <summary>The characters of the room's players (bots left out).</summary>
    public static List<Character> GetAllPlayerCharacters()
    {
        List<Character> characters = new List<Character>();
        foreach (Photon.Realtime.Player player in PhotonNetwork.PlayerList)
        {
            Character character = GetPlayerCharacter(player);
            if (character != null)
            {
                characters.Add(character);
            }
        }
        return characters;
    }

    /// <summary>The game's player of that actor, once the game knows them.</summary>
    public static bool TryGetPlayer(int actorNumber, out Player player)
    {
        Character character = PhotonNetwork.CurrentRoom == null ? null : GetPlayerCharacter(PhotonNetwork.CurrentRoom.GetPlayer(actorNumber));
        player = character == null ? null : character.player;
        return player != null;
    }

    /// <summary>The host sends the player away: their client leaves the room.</summary>
    public static void Kick(int actorNumber)
    {
        Photon.Realtime.Player player = PhotonNetwork.CurrentRoom == null ? null : PhotonNetwork.CurrentRoom.GetPlayer(actorNumber);
        if (!PhotonNetwork.IsMasterClient || player == null || player.IsLocal)
        {
            return;
        }
        PhotonNetwork.NetworkingClient.Record("Kick " + player);
        GameLevel.RemovePlayer(player);
    }
}
