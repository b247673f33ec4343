// Stand-in of the game's Peak namespace components: PeakGatePortal (its Update is patched), WarpOnThrow,
// HealingAmulet, GhostBall and Action_SacrificeFriend, each only a marker src looks for.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Peak;

/// <summary>The gate at the peak; the game ends beside it.</summary>
public class PeakGatePortal : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
    }
}

/// <summary>A thrown item that warps its thrower to where it lands.</summary>
public class WarpOnThrow : MonoBehaviour
{
}

/// <summary>An amulet that keeps its carrier's statuses from rising.</summary>
public class HealingAmulet : MonoBehaviour
{
}

/// <summary>A host event's ghost ball.</summary>
public class GhostBall : MonoBehaviour
{
}

/// <summary>The ritual dagger's action: feeding a friend to it.</summary>
public class Action_SacrificeFriend : ItemAction
{
}
