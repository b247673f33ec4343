using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Game
{
    /// <summary>the handful of fields and internal members this mod needs that have no
    /// public equivalent.</summary>
    public static class GameInternals
    {
        /// <summary>
        /// All lookups run once, when the class is first used. The names must match the game's
        /// private members exactly.
        /// </summary>
        private static readonly FieldInfo CampfireList = AccessTools.Field(typeof(Campfire), "ALL_CAMPFIRES");
        private static readonly AccessTools.FieldRef<RescueHook, bool> HookPulling = AccessTools.FieldRefAccess<RescueHook, bool>("isPulling");
        private static readonly AccessTools.FieldRef<RescueHook, Character> HookTarget = AccessTools.FieldRefAccess<RescueHook, Character>("targetPlayer");
        private static readonly AccessTools.FieldRef<FrogTongue, Character> TongueTarget = AccessTools.FieldRefAccess<FrogTongue, Character>("_targetCharacter");
        private static readonly AccessTools.FieldRef<VenusFlyTrap, Character> FlyTrapTarget = AccessTools.FieldRefAccess<VenusFlyTrap, Character>("_targetPlayer");
        private static readonly AccessTools.FieldRef<Skelleton, Character> SkeletonOwner = AccessTools.FieldRefAccess<Skelleton, Character>("spawnedFromCharacter");
        private static readonly AccessTools.FieldRef<RunManager, bool> TimerActive = AccessTools.FieldRefAccess<RunManager, bool>("timerActive");
        private static readonly AccessTools.FieldRef<AdditionalCookingBehavior, ItemCooking> CookingSource = AccessTools.FieldRefAccess<AdditionalCookingBehavior, ItemCooking>("itemCooking");
        private static readonly MethodInfo RemoveInstantiated = AccessTools.Method(
            typeof(PhotonNetwork), "RemoveInstantiatedGO", new[] { typeof(GameObject), typeof(bool) });

        /// <summary>
        /// A static field, hence the null target. The cast fails if the field isn't a
        /// List&lt;Campfire&gt;.
        /// </summary>
        public static IEnumerable<Campfire> Campfires() => (List<Campfire>)CampfireList.GetValue(null);

        /// <summary>whether the hook is currently pulling this victim</summary>
        public static bool IsPulling(RescueHook hook, Character victim) =>
            HookPulling(hook) && HookTarget(hook) == victim;

        /// <summary>the character an airborne tongue is headed for, if any</summary>
        public static Character TargetOf(FrogTongue tongue) => TongueTarget(tongue);

        /// <summary>the flytrap's own notion of which character it's currently holding</summary>
        public static Character TargetOf(VenusFlyTrap trap) => FlyTrapTarget(trap);

        public static Character OwnerOf(Skelleton skeleton) => SkeletonOwner(skeleton);

        /// <summary>whether the run's clock is running</summary>
        public static bool IsTimerActive(RunManager manager) => TimerActive(manager);

        public static Character HolderOf(AdditionalCookingBehavior behavior)
        {
            // Null when there is no cooking source, no item, or nobody holding it.
            ItemCooking cooking = CookingSource(behavior);
            return cooking == null || cooking.item == null ? null : cooking.item.holderCharacter;
        }

        /// <summary>removes an instantiated object through Photon's internal route, locally
        /// only: nothing is sent to anyone else.</summary>
        public static void RemoveLocal(GameObject target)
        {
            // The true argument selects the local-only route described above.
            RemoveInstantiated.Invoke(null, new object[] { target, true });
        }
    }
}
