using UnityEngine;

namespace PeakSentinel.Speedrun
{
    // Catches falls that should have hurt and did not: while the body is in the air it keeps the fall time, the speed, the
    // fall damage the game should add and the injury before the fall; a short while after landing, the injury must have
    // grown by at least half of the expected damage. Dead, invincible, locked, airport, bounced or capped bodies are skipped.
    public sealed class FallWatch
    {
        /// <summary>
        /// ExpectedShare 0.5 means a fall expected to add 0.3 injury must add at least 0.15.
        /// Expected damage below MinExpected is not checked.
        /// </summary>
        const float MinFactor = 0.05f, MinExpected = 0.1f, ExpectedShare = 0.5f, SettleSeconds = 0.6f, BounceSeconds = 2.5f;
        const string NoDamageFormat = "landed at {0:F0} m/s after {1:F1} s of falling without fall damage (the game should add about {2:P0} injury)";
        bool _airborne;
        float _expected;
        float _speed;
        float _fallTime;
        float _injuryBefore;
        float _checkAt = -1f;

        // Per frame: while the body falls it takes the snapshot — speed, the fall time and the injury before the fall; the
        // settle after the landing compares the growth to the snapshot and reports a hurt-less landing. Null when all is ok.
        public string Check(Character local)
        {
            if (local == null) { return null; }
            // Once the settle delay has passed, the comparison runs before anything else, whatever
            // the body is doing.
            if (_checkAt >= 0f && Time.time >= _checkAt) { return Settle(local); }
            // The snapshot is retaken on every airborne frame, so it holds the values from the
            // last frame before touching ground.
            if (!local.data.isGrounded) { Track(local); return null; }
            if (_airborne) { Land(local); }
            return null;
        }

        void Track(Character local)
        {
            CharacterMovement movement = local.refs.movement;
            _airborne = true;
            _fallTime = movement.FallTime();
            _speed = -local.data.avarageLastFrameVelocity.y;
            // No damage is expected unless the fall lasted longer than fallDamageTime. Example:
            // fall factor 0.3 with both ascent multipliers at 1 expects 0.3 injury. Factors below
            // 0.05 count as 0.05, and MaxVelDmg caps the value.
            _expected = _fallTime > movement.fallDamageTime
                ? Mathf.Min(Mathf.Max(movement.FallFactor(), MinFactor), movement.MaxVelDmg()) * Ascents.fallDamageMultiplier / Ascents.etcDamageMultiplier
                : 0f;
            _injuryBefore = local.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Injury);
        }

        void Land(Character local)
        {
            _airborne = false;
            // Landings are skipped when the injury could not visibly grow by half the expected
            // amount. Example: 0.8 before plus 0.25 reaches 1, so nothing is scheduled.
            if (_expected >= MinExpected && _injuryBefore + _expected * ExpectedShare < 1f && !IsShielded(local)) { _checkAt = Time.time + SettleSeconds; }
        }

        string Settle(Character local)
        {
            // Cleared first, so each landing is settled exactly once.
            _checkAt = -1f;
            float growth = local.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Injury) - _injuryBefore;
            if (growth >= _expected * ExpectedShare) { return null; }
            // Shielding is checked again, because a bounce or invincibility that started after the
            // landing also explains missing damage.
            return IsShielded(local) ? null : string.Format(NoDamageFormat, _speed, _fallTime, _expected);
        }

        bool IsShielded(Character local)
        {
            CharacterData data = local.data;
            return data.dead || data.isInvincible || local.statusesLocked || local.inAirport
                || data.lastBouncedTime + BounceSeconds > Time.time || Time.time < local.refs.movement.fallDamageCapEndTime;
        }
    }
}
