/*
 * After a level failure, counts the player's own deaths and sends a DeathLink each time the count
 * reaches the amnesty setting. A failure caused by a received DeathLink is not counted; its flag
 * is cleared so the next failure counts.
 */
using Archipelago.MultiClient.Net.BounceFeatures.DeathLink;
using HarmonyLib;
using IAmYourBeastArchipelago.Archipelago;
using IAmYourBeastArchipelago.Core;

namespace IAmYourBeastArchipelago.Patches;

[HarmonyPatch]
[HarmonyPatch(typeof(LevelController))]
[HarmonyPatch(nameof(LevelController.FailLevel))]
public static class SendDeathPatch
{
    private static void Postfix()
    {
        Plugin.Log.LogInfo("Send Death Start!");
        if(SlotData.DeathLinkEnabled && !HealthManager.isDeathLinkDeath)
        {
            HealthManager.deathCount++;
            // With amnesty 5, deaths one to four return here, and the fifth sends and resets the
            // count.
            if(HealthManager.deathCount < SlotData.DeathlinkAmnesty) return;
            
            var deathLink = new DeathLink(ArchipelagoManager.Session.Players.GetPlayerAlias(ArchipelagoManager.SlotNumber), cause:null);
            ArchipelagoManager.DeathLinkService.SendDeathLink(deathLink);
            HealthManager.deathCount = 0;
        }

        if (HealthManager.isDeathLinkDeath)
        {
            HealthManager.isDeathLinkDeath = false;
        }
    }
}
