using System.Collections.Generic;
using Peak;
using Peak.Afflictions;
using PeakSentinel.Game;
using PeakSentinel.Network;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Detection
{
    /// <summary>what an area effect that reached a character traces back to.
    ///
    /// Mass afflictions, the ritual dagger's buff and area items are remembered for a few
    /// seconds with where they came from and how far they reach; players radiating stamina
    /// or carrying an infinite stamina amulet count as a source while they are near.
    /// The reach is padded because a character's Center varies by size.</summary>
    public sealed class AreaEffects : IRpcAudit
    {
        private const string MassAffliction = "AddMassAffliction";
        private const string ItemAreaAffliction = "TryAddAfflictionToLocalCharacter";
        private const string DaggerBuff = "RPC_RitualDaggerBuff";

        private const string DaggerSource = "a ritual dagger sacrifice (buffs everyone)";
        private const string RadiatingSource = "a player radiating stamina nearby";
        private const string AmuletSource = "a stamina amulet nearby";
        private const string MassSource = "a mass affliction nearby";

        /// <summary>the dagger's buff reaches everyone</summary>
        private const float Everywhere = float.PositiveInfinity;

        /// <summary>how long an area effect is remembered</summary>
        private const float MemorySeconds = 4f;

        /// <summary>the area assumed when the item can't say, and the least one</summary>
        private const float DefaultRadius = 20f;

        /// <summary>generous on purpose — see the note about Character.Center above</summary>
        private const float ReachMargin = 5f;

        /// <summary>how near a radiating player or amulet carrier has to be</summary>
        private const float BuffReach = 25f;

        private readonly ItemLocator _locator;
        private readonly List<(float when, Vector3 origin, float radius, string source)> _recent =
            new List<(float when, Vector3 origin, float radius, string source)>();

        public AreaEffects(ItemLocator locator)
        {
            _locator = locator;
        }

        public bool Watches(string method) =>
            method == MassAffliction || method == ItemAreaAffliction || method == DaggerBuff;

        public bool Inspect(RpcCall call)
        {
            if (call.Method == MassAffliction)
            {
                // (Vector3 position, float radius, ...)
                if (call.Argument(0) is Vector3 origin && call.Argument(1) is float radius)
                {
                    Remember(origin, radius, MassSource);
                }
            }
            else if (call.Method == DaggerBuff && call.Component<RitualDaggerFeedBehavior>() != null)
            {
                // An infinite radius stays infinite after the margin and squaring, so every
                // distance is within reach.
                Remember(call.View.transform.position, Everywhere, DaggerSource);
            }
            else if (call.Method == ItemAreaAffliction && call.View != null)
            {
                Remember(call.View.transform.position, RadiusOf(call), "an area item nearby");
            }
            // This audit never blocks; it only records where effects came from.
            return true;
        }

        /// <summary>what an area effect near this character traces back to, if it does</summary>
        public string SourceNear(Character character)
        {
            if (character == null)
            {
                return null;
            }

            float now = Time.time;
            // Prune first. An effect remembered at t = 10 s no longer counts after t = 14 s.
            _recent.RemoveAll(effect => now - effect.when > MemorySeconds);

            // A nearby aura wins over any remembered effect.
            string buffing = BuffNear(character);
            if (buffing != null)
            {
                return buffing;
            }

            foreach ((float _, Vector3 origin, float radius, string source) in _recent)
            {
                // For example, the default radius of 20 gives a reach of 25, compared squared as
                // 625.
                float reach = radius + ReachMargin;
                if ((character.Center - origin).sqrMagnitude <= reach * reach)
                {
                    return source;
                }
            }
            return null;
        }

        /// <summary>who near this character is radiating stamina or carrying an infinite
        /// stamina amulet, if anyone</summary>
        private string BuffNear(Character character)
        {
            // The character itself is included at distance zero, so one radiating stamina counts
            // as its own source.
            foreach (Character source in Character.AllCharacters)
            {
                if (source == null || (source.Center - character.Center).sqrMagnitude > BuffReach * BuffReach)
                {
                    continue;
                }

                if (source.refs.afflictions.HasAfflictionType(Affliction.AfflictionType.StaminaAura, out _))
                {
                    return RememberAura(source, RadiatingSource);
                }
                if (_locator.Holds<InfiniteStamAmulet>(source))
                {
                    return RememberAura(source, AmuletSource);
                }
            }
            return null;
        }

        private string RememberAura(Character source, string description)
        {
            // Remembered with BuffReach as its radius, so the aura keeps covering characters
            // within 30 (with the margin) for the next four seconds.
            Remember(source.Center, BuffReach, description);
            return description;
        }

        /// <summary>the area of the item's mass affliction, never less than the default</summary>
        private float RadiusOf(RpcCall call)
        {
            Action_ApplyMassAffliction applier = call.Component<Action_ApplyMassAffliction>();
            // For example, an applier radius of 12 gives 20, while 35 stays 35.
            return applier == null ? DefaultRadius : Mathf.Max(applier.radius, DefaultRadius);
        }

        private void Remember(Vector3 origin, float radius, string source)
        {
            _recent.Add((when: Time.time, origin: origin, radius: radius, source: source));
        }
    }
}
