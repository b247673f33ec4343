using UnityEngine;

namespace PeakSentinel.Speedrun
{
    // Reads the movement constants (run force, sprint, jump, gravity, stand force, air turning) and the world gravity and
    // fingerprints them, so a change while playing shows in the report. The fingerprint mixes the hash codes of the floats.
    public sealed class ConstantsWatch
    {
        const string CodeFormat = "X8";
        const string Changed = "movement constants changed while playing (gravity, run, jump or air control)";
        /// <summary>
        /// FNV-1a 32-bit offset basis and prime. The same pair is used by IntegrityScan.
        /// </summary>
        const uint HashSeed = 2166136261;
        const uint HashPrime = 16777619;

        Character _character;
        string _first;

        // The report line when the constants changed since this character was first seen, null while they are the same.
        public string Check()
        {
            Character local = Character.localCharacter;
            if (local == null) { return null; }
            CharacterMovement movement = local.refs.movement;
            Vector3 gravity = Physics.gravity;
            // The order of the values is part of the fingerprint: swapping two of them gives a
            // different code.
            float[] values = { movement.movementForce, movement.sprintMultiplier, movement.jumpImpulse,
                movement.jumpGravity, movement.maxGravity, movement.standForce, movement.airMovementTurnSpeed,
                gravity.x, gravity.y, gravity.z };
            uint hash = HashSeed;
            // Unsigned multiplication wraps around, so the hash stays within 32 bits.
            foreach (float value in values) { hash = (hash ^ (uint)value.GetHashCode()) * HashPrime; }
            // Code is refreshed on every call, even when no comparison follows.
            Code = hash.ToString(CodeFormat);
            // A new local character takes the current code as its baseline. Only changes within
            // one character's lifetime are reported.
            if (local != _character) { _character = local; _first = Code; }
            return Code == _first ? null : Changed;
        }

        // Eight hex digits of the fingerprint, shown in the run report.
        public string Code { get; private set; } = string.Empty;
    }
}
