using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zorro.Core;

namespace PeakSentinel.Speedrun
{
    // The mushroom effects this game handed out, and a short code for the table so that
    // two runs can be compared.
    public sealed class MushroomTable
    {
        public IReadOnlyList<MushroomEntry> Entries => _entries;
        public String Code { get; private set; } = String.Empty;
        public Int32 Version { get; private set; }

        // Rebuilt only when the mushroom manager changes; the item catalogue is walked to name
        // each mushroom type.
        public void Refresh()
        {
            var manager = MushroomManager.instance;
            // The same manager means the same table, so nothing is rebuilt. A new or vanished
            // manager always bumps Version.
            if (manager == _source) return;
            _source = manager;

            _entries.Clear();
            Code = String.Empty;
            Version++;
            // With no manager or no effects, the table stays empty and so does Code.
            if (manager == null || manager.mushroomEffects == null) return;

            var names = NamesByType(manager.mushroomEffects.Length);
            for (Int32 type = 0; type < manager.mushroomEffects.Length; type++)
            {
                var effect = manager.mushroomEffects[type];
                // Stamina points are scaled by five, so 3 points show as 15%. A type with no
                // stamina entry shows 0.
                var stamina = type < manager.mushroomStamAmt.Length ? manager.mushroomStamAmt[type] * StaminaPercentPerPoint : 0;
                // An effect number outside the name table is shown as the bare number.
                var effectName = effect >= 0 && effect < EffectNames.Length ? EffectNames[effect] : effect.ToString();
                _entries.Add(new MushroomEntry(
                    names.TryGetValue(type, out var name) ? name : NoItem,
                    effectName,
                    Action_RandomMushroomEffect.GoodEffects.Contains(effect),
                    stamina));
            }
            // X8 gives eight upper-case hex digits with leading zeros, so two codes can be
            // compared as text.
            Code = Fingerprint(manager).ToString(CodeFormat);
        }

        // Every mushroom item, grouped by its type index taken modulo the number of types the
        // manager rolled, so that items sharing a type are listed together.
        private Dictionary<Int32, String> NamesByType(Int32 types)
        {
            var names = new Dictionary<Int32, List<String>>();
            foreach (Item item in SingletonAsset<ItemDatabase>.Instance.itemLookup.Values)
            {
                if (item == null || !item.TryGetComponent(out Action_RandomMushroomEffect effect)) continue;
                // For example, with 4 types, index 6 lands in type 2.
                var type = effect.mushroomTypeIndex % types;
                if (!names.TryGetValue(type, out var list)) names[type] = list = new List<String>();
                // Each name is listed once per type, however many items carry it.
                if (!list.Contains(item.GetName())) list.Add(item.GetName());
            }
            return names.ToDictionary(entry => entry.Key, entry => string.Join(NameSeparator, entry.Value));
        }

        // FNV-1a over what was handed out, which says whether two runs had the same table; it
        // cannot say which table a seed offers before the game has rolled it.
        private UInt32 Fingerprint(MushroomManager manager)
        {
            var hash = HashSeed;
            // Effects are hashed before stamina amounts. Swapping that order would change every
            // code.
            foreach (var value in manager.mushroomEffects.Concat(manager.mushroomStamAmt))
            {
                // unchecked lets the multiply wrap at 32 bits, as the hash needs. A negative value
                // is hashed by its bit pattern.
                unchecked { hash = (hash ^ (UInt32)value) * HashPrime; }
            }
            return hash;
        }

        // Indexed by the effect number the manager stores.
        private static readonly String[] EffectNames = { "infinite stamina 4 s", "climbs faster 5 s", "low gravity 15 s", "invincible 10 s", "heals hunger, injury, poison 15%",
            "spore blast (knockback)", "blind 60 s", "falls over 8 s", "spores +25%", "numb 60 s" };
        private const String CodeFormat = "X8";
        private const String NoItem = "no mushroom item";
        private const String NameSeparator = ", ";
        /// <summary>
        /// Must stay in step with the "%" in the report's mushroom line.
        /// </summary>
        private const Int32 StaminaPercentPerPoint = 5;
        private const UInt32 HashSeed = 2166136261;
        private const UInt32 HashPrime = 16777619;

        private readonly List<MushroomEntry> _entries = new List<MushroomEntry>();
        private MushroomManager _source;
    }

    public sealed class MushroomEntry
    {
        public MushroomEntry(String mushrooms, String effect, Boolean good, Int32 stamina)
        {
            Mushrooms = mushrooms;
            Effect = effect;
            Good = good;
            Stamina = stamina;
        }

        public String Mushrooms { get; }
        public String Effect { get; }
        public Boolean Good { get; }
        public Int32 Stamina { get; }
    }
}
