/*
 * Polls the current room name each frame. On a change it restarts the join time and forgets every
 * character, then stamps each newly listed character with the current time, which the Within
 * queries compare against.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Network;
using Photon.Realtime;

// When each character was first seen, and when the room was joined.
public sealed class SpawnClock : MonoBehaviour
{
    private readonly Dictionary<Character, float> _firstSeen = new();
    private string _room;
    private float _joinedAt;

    private void Update()
    {
        // Polled, so no room callback is needed.
        var room = PhotonNetwork.CurrentRoom?.Name;
        if (room != _room)
        {
            _room = room;
            _joinedAt = Time.time;
            _firstSeen.Clear();
        }
        foreach (var character in Character.AllCharacters)
            if (character != null && !_firstSeen.ContainsKey(character)) _firstSeen[character] = Time.time;
    }

    public bool JoinedRoomWithin(float seconds) => Time.time - _joinedAt < seconds;
    /// <summary>
    /// A character not yet stamped counts as just spawned, so one created after this frame's Update
    /// is not judged early. A null character is false here, but a player with no character is true
    /// below.
    /// </summary>
    public bool SpawnedWithin(Character character, float seconds) =>
        character != null && (!_firstSeen.TryGetValue(character, out var at) || Time.time - at < seconds);
    public bool SpawnedWithin(Player player, float seconds)
    {
        var character = PlayerHandler.GetPlayerCharacter(player);
        return character == null || SpawnedWithin(character, seconds);
    }
}
