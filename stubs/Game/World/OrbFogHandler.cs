// Stand-in of the game's OrbFogHandler: the fog orb's size and whether it closes in, set by the host's RPCs.
using UnityEngine;

public class OrbFogHandler : MonoBehaviour
{
    public float currentSize = 900f;

    public bool isMoving;

    public void StartMovingRPC()
    {
        isMoving = true;
    }

    public void RPCA_SyncFog(float size, bool isMoving)
    {
        currentSize = size;
        this.isMoving = isMoving;
    }

    public void RPC_InitFog()
    {
    }
}
