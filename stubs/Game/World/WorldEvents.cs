// Stand-in of the game's objects whose RPCs only the host (or the object's owner) may send, as src's WorldAudit
// rules name them: BananaPeel, PlayerGhost, EruptionSpawner, MagicBeanVine, AirportCheckInKiosk, GameOverHandler,
// BreakableBridge, Rope, ShakyIcicleIce, ShakyRock, ShittyPiton, LavaRising, FakeItemManager and
// SpawnableVillageSettings. Their RPCs exist with the arguments src reads; only the banana changes anything here.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using Zorro.Core.Serizalization;

public class BananaPeel : MonoBehaviour
{
    /// <summary>How long a slip knocks its victim down.</summary>
    public float fallSeconds = 2f;

    /// <summary>The character of that view slips and falls.</summary>
    public void RPCA_TriggerBanana(int viewID)
    {
        PhotonView view = PhotonView.Find(viewID);
        Character victim = view == null ? null : view.GetComponent<Character>();
        if (victim != null)
        {
            victim.RPCA_Fall(fallSeconds);
        }
    }
}

/// <summary>A dead player's ghost.</summary>
public class PlayerGhost : MonoBehaviour
{
    public void RPCA_InitGhost()
    {
    }

    public void RPCA_SetTarget()
    {
    }
}

public class EruptionSpawner : MonoBehaviour
{
    public void RPCA_SpawnEruption()
    {
    }
}

public class MagicBeanVine : MonoBehaviour
{
    public void RPC_GrowVine()
    {
    }
}

/// <summary>The airport's check-in: it starts the run on the island.</summary>
public class AirportCheckInKiosk : MonoBehaviour
{
    public void BeginIslandLoadRPC(string sceneName, int ascent, byte[] runSettings)
    {
    }
}

public class GameOverHandler : MonoBehaviour
{
    public void BeginAirportLoadRPC()
    {
    }
}

public class BreakableBridge : MonoBehaviour
{
    public void ShakeBridge_Rpc()
    {
    }

    public void Fall_Rpc()
    {
    }
}

public class Rope : MonoBehaviour
{
    public void Detach_Rpc()
    {
    }
}

public class ShakyIcicleIce : MonoBehaviour
{
    public void ShakeRock()
    {
    }
}

public class ShakyRock : MonoBehaviour
{
    public void ShakeRock()
    {
    }
}

public class ShittyPiton : MonoBehaviour
{
    public void RPCA_StartBreaking()
    {
    }

    public void RPCA_Break()
    {
    }
}

public class LavaRising : MonoBehaviour
{
    public void RPC_SyncLava()
    {
    }
}

/// <summary>Hides map items from players (as fakes) and syncs which.</summary>
public class FakeItemManager : MonoBehaviour
{
    /// <summary>The payload of RPC_SyncFakeItems: the indices of the hidden items.</summary>
    public class FakeItemData : IBinarySerializable
    {
        public List<int> hiddenItems;
    }

    public void RPC_SyncFakeItems(byte[] fakeItemData)
    {
    }
}

/// <summary>The village's island settings, sent when the run is loaded.</summary>
public class SpawnableVillageSettings : MonoBehaviour
{
    public void BeginIslandLoadRPC(string sceneName, int ascent, byte[] runSettings)
    {
    }

    public void LoadIslandMaster(string sceneName, byte[] runSettings)
    {
    }
}
