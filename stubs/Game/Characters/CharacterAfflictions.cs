// Stand-in of the game's CharacterAfflictions: a character's statuses and afflictions, and their resync to the others.
using System.Collections.Generic;
using Peak.Afflictions;
using Photon.Pun;
using UnityEngine;
using Zorro.Core.Serizalization;

public class CharacterAfflictions : MonoBehaviour
{
    public enum STATUSTYPE
    {
        Injury,
        Hunger,
        Cold,
        Poison,
        Spores,
        Hot,
    }

    public Character character;

    /// <summary>One value per STATUSTYPE, 0 (none) to 1 (full).</summary>
    public float[] currentStatuses = new float[System.Enum.GetValues(typeof(STATUSTYPE)).Length];

    /// <summary>The afflictions the character has now.</summary>
    public List<Affliction> afflictionList = new List<Affliction>();

    public bool canGetHungry = true;

    public float statusSum
    {
        get
        {
            float sum = 0f;
            foreach (float status in currentStatuses)
            {
                sum += status;
            }
            return sum;
        }
    }

    private void Awake()
    {
        character = GetComponent<Character>();
    }

    public float GetCurrentStatus(STATUSTYPE statusType) => currentStatuses[(int)statusType];

    public bool HasAfflictionType(Affliction.AfflictionType afflictionType, out Affliction affliction)
    {
        affliction = afflictionList.Find(candidate => candidate != null && candidate.GetAfflictionType() == afflictionType);
        return affliction != null;
    }

    /// <summary>Sends the statuses to one player, or to all the others when null.</summary>
    public void PushStatuses(Photon.Realtime.Player sendTo = null)
    {
        StatusSyncData synced = new StatusSyncData { statusList = new List<float>(currentStatuses) };
        Send(nameof(Character.SyncStatusesRPC), sendTo, IBinarySerializable.ToManagedArray(synced));
    }

    /// <summary>Sends the afflictions to one player, or to all the others when null; added is the type just added, or -1.</summary>
    public void PushAfflictions(Photon.Realtime.Player sendTo = null, int added = -1)
    {
        AfflictionSyncData synced = new AfflictionSyncData { afflictions = afflictionList.ConvertAll(affliction => affliction.GetAfflictionType()) };
        Send(nameof(Character.SyncAfflictionsRPC), sendTo, IBinarySerializable.ToManagedArray(synced), added);
    }

    private void Send(string method, Photon.Realtime.Player sendTo, params object[] arguments)
    {
        if (sendTo == null)
        {
            character.photonView.RPC(method, RpcTarget.Others, arguments);
        }
        else
        {
            character.photonView.RPC(method, sendTo, arguments);
        }
    }
}
