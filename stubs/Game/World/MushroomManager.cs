// Stand-in of the game's MushroomManager: the effect (and stamina) each mushroom type got this game.
using UnityEngine;

public class MushroomManager : MonoBehaviour
{
    /// <summary>The live manager, or null.</summary>
    public static MushroomManager instance;

    /// <summary>Per mushroom type, the effect number it has (0-9, see Action_RandomMushroomEffect.GoodEffects); null until rolled.</summary>
    public int[] mushroomEffects;

    /// <summary>Per mushroom type, the stamina points it gives; null until rolled.</summary>
    public int[] mushroomStamAmt;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
