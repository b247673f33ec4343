// Stand-in of the game's level as the host program and tests drive it (characters part): the room is opened or
// joined, players come and go with their characters, remote bodies move, and items are taken in hand. The world
// part is GameLevel.World.cs.
using ExitGames.Client.Photon;
using Photon.Pun;
using Steamworks;
using Unity.Mathematics;
using UnityEngine;

public static partial class GameLevel
{
    /// <summary>Slots of a player's inventory.</summary>
    private const int ItemSlotCount = 3;

    /// <summary>We open the room (actor 1, master): the world is built and our character spawned.</summary>
    public static void Open(string roomName, string localNick)
    {
        PhotonNetwork.OpenRoom(roomName, localNick);
        BuildWorld();
        BuildHud();
        Spawn(PhotonNetwork.LocalPlayer);
    }

    /// <summary>We join a remote host's room (the host with these properties): the world is built, the host's character and ours spawned.</summary>
    public static void Join(string roomName, string localNick, string hostNick, Hashtable hostProps = null)
    {
        PhotonNetwork.JoinRoom(roomName, localNick, hostNick, hostProps);
        BuildWorld();
        BuildHud();
        Spawn(PhotonNetwork.MasterClient);
        Spawn(PhotonNetwork.LocalPlayer);
    }

    /// <summary>A remote player joins and the game spawns their character.</summary>
    public static Character AddPlayer(string nick, Hashtable props)
    {
        return Spawn(PhotonNetwork.AddPlayer(nick, props));
    }

    /// <summary>The player leaves: their character is gone from the lists at once and destroyed with their views.</summary>
    public static void RemovePlayer(Photon.Realtime.Player player)
    {
        Character character = PlayerHandler.GetPlayerCharacter(player);
        if (character != null)
        {
            Character.AllCharacters.Remove(character);
        }
        PhotonNetwork.RemovePlayer(player);
    }

    /// <summary>The character of the player with that nick name, or null.</summary>
    public static Character Find(string nick)
    {
        foreach (Character character in Character.AllCharacters)
        {
            if (character != null && character.photonView.Owner != null && character.photonView.Owner.NickName == nick)
            {
                return character;
            }
        }
        return null;
    }

    /// <summary>
    /// The player's body moves there, standing 1 m above the ground: a remote one through its syncer, as its data
    /// arrives with that hold count; ours directly.
    /// </summary>
    public static void Move(string nick, Vector3 position, int holdCount = 0)
    {
        Character character = Find(nick);
        if (character == null)
        {
            return;
        }
        if (character.IsLocal)
        {
            character.transform.position = position;
            character.data.groundPos = position + Vector3.down;
            return;
        }
        character.GetComponent<CharacterSyncer>().Receive(new CharacterSyncData
        {
            hipLocation = new float3(position.x, position.y, position.z),
            climbPos = new float3(position.x, position.y, position.z),
            groundPos = new float3(position.x, position.y - 1f, position.z),
            holdCount = holdCount,
        });
    }

    /// <summary>The player takes the item in hand (or none): their current item, and the item's holder.</summary>
    public static void Hold(string nick, Item item)
    {
        Character character = Find(nick);
        if (character == null)
        {
            return;
        }
        character.data.currentItem = item;
        if (item != null)
        {
            item.holderCharacter = character;
        }
    }

    /// <summary>Clears the world, the characters, the Steam names, the room and every object, for the next run.</summary>
    public static void Reset()
    {
        ResetWorld();
        Character.AllCharacters.Clear();
        Character.localCharacter = null;
        AudioLevels.Clear();
        SteamFriends.ClearPersonaNames();
        PhotonNetwork.Reset();
        EngineLoop.Reset();
    }

    // The game's character of a player: its view, body (with a 1 × 2 × 1 m collider around it), inventory; the first
    // one of ours is the local character.
    private static Character Spawn(Photon.Realtime.Player owner)
    {
        Vector3 position = new Vector3(owner.ActorNumber, 1f, 0f);
        GameObject body = new GameObject("Character [" + owner.NickName + " : " + owner.ActorNumber + "]");
        body.transform.position = position;
        PhotonView view = body.AddComponent<PhotonView>();
        view.ViewID = PhotonNetwork.AllocateViewID(owner);
        Character character = body.AddComponent<Character>();
        character.photonView = view;
        character.data = body.AddComponent<CharacterData>();
        character.data.groundPos = position + Vector3.down;
        character.refs.afflictions = body.AddComponent<CharacterAfflictions>();
        character.refs.movement = body.AddComponent<CharacterMovement>();
        character.refs.hip.Rig = body.AddComponent<Rigidbody>();
        body.AddComponent<Collider>().bounds = new Bounds(position, new Vector3(1f, 2f, 1f));
        body.AddComponent<CharacterAnimations>();
        body.AddComponent<CharacterSyncer>();
        character.player = body.AddComponent<Player>();
        character.player.itemSlots = new ItemSlot[ItemSlotCount];
        for (int slot = 0; slot < ItemSlotCount; slot++)
        {
            character.player.itemSlots[slot] = new ItemSlot((byte)slot);
        }
        character.player.backpackSlot = new BackpackSlot((byte)ItemSlotCount);
        character.player.tempFullSlot = new ItemSlot((byte)(ItemSlotCount + 1));
        if (owner.IsLocal && Character.localCharacter == null)
        {
            Character.localCharacter = character;
        }
        return character;
    }

    // The game's screen furniture src hooks: the window manager and the connection feed.
    private static void BuildHud()
    {
        new GameObject("GUIManager").AddComponent<GUIManager>();
        new GameObject("PlayerConnectionLog").AddComponent<PlayerConnectionLog>();
    }
}
