// Stand-in of the game's CharacterMovement: the movement constants, the fall clock and the jetpack/rocket RPCs.
using System.Runtime.CompilerServices;
using UnityEngine;

public class CharacterMovement : MonoBehaviour
{
    private Character character;

    public float movementForce = 10f;

    public float sprintMultiplier = 2f;

    public float jumpImpulse = 800f;

    public float jumpGravity = 20f;

    public float maxGravity = -30f;

    public float standForce = 100f;

    public float airMovementTurnSpeed = 0.2f;

    public bool hasJetpack;

    /// <summary>A fall shorter than this does no damage.</summary>
    public float fallDamageTime = 1.5f;

    /// <summary>Until this time falls do no damage.</summary>
    public float fallDamageCapEndTime;

    /// <summary>The injury the current fall would add (the host program or a test sets it).</summary>
    public float fallFactor;

    /// <summary>The most injury one landing may add.</summary>
    public float maxVelDmg = 1f;

    // When the body last stood on the ground.
    private float _groundedAt;

    /// <summary>How long the body has been in the air.</summary>
    public float FallTime() => character == null || character.data.isGrounded ? 0f : Time.time - _groundedAt;

    public float FallFactor() => fallFactor;

    public float MaxVelDmg() => maxVelDmg;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void JetpackRPC(float fuel)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RocketRPC()
    {
    }

    private void Awake()
    {
        character = GetComponent<Character>();
    }

    private void Update()
    {
        if (character != null && character.data.isGrounded)
        {
            _groundedAt = Time.time;
        }
    }
}
