using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace PeakSentinel.Speedrun
{
    // The game code and loot tables fingerprinted — the assembly that holds the game's items and the spawn weights — plus
    // the foreign patches on the game's randomness and the code loaded from outside the game and BepInEx.
    public sealed class IntegrityScan
    {
        /// <summary>
        /// Scans are at least five seconds apart.
        /// </summary>
        const float ScanSeconds = 5f;
        const string CodeFormat = "X8";
        const string PatchFormat = "{0}.{1} — {2}";
        const uint HashSeed = 2166136261;
        const uint HashPrime = 16777619;
        readonly FileHash _hash = new FileHash(); readonly string _ownId;
        string _firstTables; float _nextScan;
        readonly List<string> _patches = new List<string>(); readonly List<string> _assemblies = new List<string>();

        public IntegrityScan(string ownId) { _ownId = ownId; }

        public string GameVersion { get { return Application.version; } }
        public string GameHash { get; private set; }
        public string TablesCode { get; private set; } = string.Empty;
        // The loot tables differ from what they were at the first scan.
        public bool TablesChanged { get; private set; }
        public IReadOnlyList<string> Patches { get { return _patches; } }
        public IReadOnlyList<string> Assemblies { get { return _assemblies; } }
        public int Version { get; private set; }

        // At most every five seconds the loot tables are hashed and the foreign patches and assemblies are listed again;
        // Version marks a change to the report.
        public void Refresh()
        {
            // Unscaled time keeps the scan interval independent of Time.timeScale.
            if (Time.unscaledTime < _nextScan) { return; }
            _nextScan = Time.unscaledTime + ScanSeconds;
            // The game assembly is hashed only on the first scan.
            if (GameHash == null) { GameHash = _hash.Short(typeof(Item).Assembly.Location); }
            string tables = TablesFingerprint();
            // The first fingerprint seen becomes the baseline for TablesChanged.
            _firstTables = _firstTables ?? tables;
            List<string> patches = ForeignPatches(), assemblies = ForeignAssemblies();
            // Version is bumped only when something differs. The last term reads as (tables !=
            // _firstTables) == TablesChanged.
            if (tables == TablesCode && patches.SequenceEqual(_patches) && assemblies.SequenceEqual(_assemblies)
                && tables != _firstTables == TablesChanged) { return; }
            TablesCode = tables;
            TablesChanged = tables != _firstTables;
            _patches.Clear(); _patches.AddRange(patches);
            _assemblies.Clear(); _assemblies.AddRange(assemblies);
            Version++;
        }

        // Every spawn pool and its item weights, folded into one number.
        string TablesFingerprint()
        {
            if (LootData.AllSpawnWeightData == null) { return string.Empty; }
            uint hash = HashSeed;
            // Pools and items are ordered by key, so dictionary enumeration order cannot change
            // the code. The pool key is mixed in too.
            foreach (KeyValuePair<SpawnPool, Dictionary<ushort, int>> table in LootData.AllSpawnWeightData.OrderBy(entry => entry.Key))
            {
                hash = Mix(hash, (int)table.Key);
                foreach (KeyValuePair<ushort, int> entry in table.Value.OrderBy(entry => entry.Key)) { hash = Mix(Mix(hash, entry.Key), entry.Value); }
            }
            return hash.ToString(CodeFormat);
        }

        // Foreign patches on the game's randomness types; our own patches are not listed.
        List<string> ForeignPatches()
        {
            List<string> lines = new List<string>();
            foreach (MethodBase method in Harmony.GetAllPatchedMethods())
            {
                // Only methods declared on the randomness types are considered. Patches elsewhere
                // are not listed.
                if (method.DeclaringType == null || !RandomnessTypes.Contains(method.DeclaringType)) { continue; }
                foreach (string owner in Harmony.GetPatchInfo(method).Owners.Where(owner => owner != _ownId))
                { lines.Add(string.Format(PatchFormat, method.DeclaringType.Name, method.Name, owner)); }
            }
            // The sort keeps the later SequenceEqual independent of the order Harmony returns
            // methods in.
            lines.Sort(StringComparer.Ordinal);
            return lines;
        }

        // Every loaded assembly outside the game and BepInEx; dynamic assemblies have no location.
        List<string> ForeignAssemblies()
        {
            // Full paths with a case-insensitive prefix test, so differently written paths into
            // the game or BepInEx folders still match.
            string managed = Path.GetFullPath(Paths.ManagedPath), root = Path.GetFullPath(Paths.BepInExRootPath);
            List<string> lines = new List<string>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                string location = LocationOf(assembly);
                if (location.Length != 0 && !location.StartsWith(managed, StringComparison.OrdinalIgnoreCase)
                    && !location.StartsWith(root, StringComparison.OrdinalIgnoreCase)) { lines.Add(location); }
            }
            lines.Sort(StringComparer.OrdinalIgnoreCase);
            return lines;
        }

        string LocationOf(Assembly assembly)
        {
            if (assembly.IsDynamic) { return string.Empty; }
            // An assembly loaded from memory has an empty location and is skipped by the caller.
            try { return string.IsNullOrEmpty(assembly.Location) ? string.Empty : Path.GetFullPath(assembly.Location); }
            catch (NotSupportedException) { return string.Empty; }
        }

        /// <summary>
        /// One FNV-1a step over a 32-bit value.
        /// </summary>
        uint Mix(uint hash, int value) { return (hash ^ (uint)value) * HashPrime; }
        static readonly HashSet<Type> RandomnessTypes = new HashSet<Type>
        { typeof(LootData), typeof(Spawner), typeof(Luggage), typeof(BerryBush), typeof(BerryVine),
          typeof(GroundPlaceSpawner), typeof(MushroomManager), typeof(Action_RandomMushroomEffect),
          typeof(HelperFunctions), typeof(UnityEngine.Random) };
    }
}
