// Stand-in of the game's creatures and host events src looks for: Skelleton, Mob, TumbleWeed, Tornado and BeeSwarm.
using UnityEngine;

/// <summary>The skeleton a dead character leaves.</summary>
public class Skelleton : MonoBehaviour
{
    private Character spawnedFromCharacter;

    /// <summary>The skeleton is the remains of this character.</summary>
    public void SpawnFrom(Character character)
    {
        spawnedFromCharacter = character;
    }
}

/// <summary>A creature that moves on its own.</summary>
public class Mob : MonoBehaviour
{
}

public class TumbleWeed : MonoBehaviour
{
}

public class Tornado : MonoBehaviour
{
}

public class BeeSwarm : MonoBehaviour
{
    public void DisperseRPC()
    {
    }

    public void SetBeesAngryRPC(bool angry)
    {
    }
}
