// Stand-in of the game's CharacterSyncer and CharacterSyncData: a remote body's position and state as they arrive.
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;
using Zorro.Core;

public class CharacterSyncer : MonoBehaviour
{
    public Character m_character;

    /// <summary>The last data received; what the body is set to.</summary>
    public Optionable<CharacterSyncData> RemoteValue;

    private void Awake()
    {
        m_character = GetComponent<Character>();
    }

    /// <summary>Data from the owner arrives (host program: how a remote body moves).</summary>
    public void Receive(CharacterSyncData data)
    {
        RemoteValue = Optionable<CharacterSyncData>.Some(data);
        OnDataReceived(data);
    }

    /// <summary>Applies what RemoteValue holds now, not the argument.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDataReceived(CharacterSyncData data)
    {
        if (!RemoteValue.IsSome || m_character == null)
        {
            return;
        }
        CharacterSyncData value = RemoteValue.Value;
        m_character.transform.position = ToVector(value.hipLocation);
        m_character.data.isClimbing = value.isClimbing;
        m_character.data.climbPos = ToVector(value.climbPos);
        m_character.data.groundPos = ToVector(value.groundPos);
    }

    private static Vector3 ToVector(float3 value) => new Vector3(value.x, value.y, value.z);
}

public struct CharacterSyncData
{
    public float3 hipLocation;

    public float3 climbPos;

    public float3 groundPos;

    public bool isClimbing;

    /// <summary>How many hands hold something.</summary>
    public int holdCount;
}
