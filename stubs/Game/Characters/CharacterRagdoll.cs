// Stand-in of the game's CharacterRagdoll: finds the character a collider belongs to.
using UnityEngine;

public class CharacterRagdoll
{
    /// <summary>The character on the collider's object or one of its parents.</summary>
    public static bool TryGetCharacterFromCollider(Collider collider, out Character character)
    {
        character = collider == null ? null : collider.GetComponentInParent<Character>();
        return character != null;
    }
}
