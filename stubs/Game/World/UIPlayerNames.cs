// Stand-in of the game's UIPlayerNames: the hunger from which a starving player may eat another.
using UnityEngine;

public class UIPlayerNames : MonoBehaviour
{
    public static float CANNIBAL_HUNGER_THRESHOLD = 0.7f;
}
