using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Patches
{
    /// <summary>
    /// Lighting a campfire requires the whole team inside its radius; a muted player is kept out of that count.
    /// </summary>
    [HarmonyPatch]
    public static class CampfirePatches
    {
        /// <summary>The localization key of the prompt shown when the fire can't be lit.</summary>
        private const string CantLightKey = "CANTLIGHT";

        /// <summary>Per missing player after the prompt line: name and distance from the fire.</summary>
        private const string MissingFormat = "\n{0} {1}m";

        /// <summary>A failed check is redone with muted players left out.</summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Campfire), nameof(Campfire.EveryoneInRange), typeof(float))]
        public static void IgnoreMutedPlayers(Campfire __instance, float range, ref bool __result)
        {
            // Only a failed check is redone, so a true result is never overturned. Without a mute
            // list, the game's answer stands.
            if (!__result && SentinelHooks.Mutes != null)
            {
                __result = Missing(__instance, range).Count == 0;
            }
        }

        /// <summary>The prompt's printout mirrors the check, but names only the players still in the way.</summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Campfire), nameof(Campfire.EveryoneInRange),
            new[] { typeof(string), typeof(float) }, new[] { ArgumentType.Out, ArgumentType.Normal })]
        public static void IgnoreMutedPlayersInPrompt(Campfire __instance, ref string printout, float range, ref bool __result)
        {
            // As above, a success or a missing mute list keeps the game's result and printout.
            if (__result || SentinelHooks.Mutes == null)
            {
                return;
            }

            List<Character> missing = Missing(__instance, range);
            __result = missing.Count == 0;
            // The printout is emptied on success. Otherwise it is rebuilt naming only the players
            // still missing.
            printout = __result ? string.Empty : Prompt(__instance, missing);
        }

        private static List<Character> Missing(Campfire campfire, float range)
        {
            List<Character> inRange = campfire.PlayerCharactersInRadius(range);
            List<Character> missing = new List<Character>();
            foreach (Character character in PlayerHandler.GetAllPlayerCharacters())
            {
                // Dead characters never block lighting, and muted owners are skipped.
                if (!character.data.dead && !inRange.Contains(character) && !SentinelHooks.Mutes.IsMuted(character.photonView.Owner))
                {
                    missing.Add(character);
                }
            }

            return missing;
        }

        private static string Prompt(Campfire campfire, List<Character> missing)
        {
            // MissingFormat begins with its own newline, so a blank line separates the prompt from
            // the list of names.
            StringBuilder text = new StringBuilder(LocalizedText.GetText(CantLightKey, true)).Append('\n');
            foreach (Character character in missing)
            {
                float distance = (campfire.transform.position - character.Center).magnitude;
                text.AppendFormat(MissingFormat,
                    character.photonView.Owner.NickName,
                    Mathf.RoundToInt(distance * CharacterStats.unitsToMeters));
            }

            return text.ToString();
        }
    }
}
