// Stand-in of the game's CharacterData: the plain state of a character's body (life, falls, climbing, stamina, motion).
using UnityEngine;

public class CharacterData : MonoBehaviour
{
    public bool dead;

    public bool passedOut;

    public bool fullyPassedOut;

    public bool fullyConscious = true;

    /// <summary>Time left lying on the ground after a knockdown.</summary>
    public float fallSeconds;

    public bool isCrouching;

    public int petrifyAmount;

    public bool zombified;

    public bool cannibalismPermitted;

    public bool isSkeleton;

    public bool isInvincible;

    public Item currentItem;

    /// <summary>When the character last ate something.</summary>
    public float lastConsumedItem;

    public Character carrier;

    public bool isCarried;

    public Component carrierCondor;

    public Character grabbingPlayer;

    public bool isClimbing;

    public bool isRopeClimbing;

    public bool isVineClimbing;

    public Component currentClimbHandle;

    public Vector3 climbPos;

    public bool isGrounded = true;

    public Vector3 groundPos;

    public bool isSprinting;

    public float currentStamina = 1f;

    public float extraStamina;

    public Vector3 avarageVelocity;

    public Vector3 avarageLastFrameVelocity;

    public float lastBouncedTime = -100f;
}
