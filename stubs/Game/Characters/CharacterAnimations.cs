// Stand-in of the game's CharacterAnimations: the emote RPC.
using System.Runtime.CompilerServices;
using UnityEngine;

public class CharacterAnimations : MonoBehaviour
{
    private Character character;

    private void Awake()
    {
        character = GetComponent<Character>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_PlayRemove(string emoteName)
    {
    }
}
