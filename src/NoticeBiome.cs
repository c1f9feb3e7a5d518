/*
 * Controls when the biome-found banner appears after spawning, after a teleport and on discovering
 * a new biome, each gated by a flag in the NoticeShowBiome setting. Spawn and teleport schedule a
 * delayed check that reads the biome at the player's position and shows the banner unless it
 * matches the biome before the teleport, another banner is already queued, or the cooldown has not
 * passed. A prefix on ShowBiomeFoundMsg records when a banner was last requested and suppresses it
 * during the teleport animation. A transpiler gates the discovery banner raised by AddKnownBiome.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using Zen.Lib;
using static Zen.Lib.Timing;
using static Zen.Logging<SyleMex.Plugin>;
using MessageType = MessageHud.MessageType;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class NoticeBiome
{
    // this is 3.5 seconds after player's reticle dot line up with the glowing dot in mini map
    private const float BiomeMessageDelay = 3.5f;

    private const double BiomeMessageCooldown = 0;
    /// <summary>
    /// Set by the ShowBiomeFoundMsg prefix, and only while the Teleport flag is on; compared
    /// against the cooldown in the delayed check.
    /// </summary>
    private static double _lastBiomeMessageTime;

    /// <summary>
    /// A null prevBiome, as on spawn, means no biome counts as unchanged. The biome is read when
    /// the delay ends, not at call time, so it reflects where the player stands by then.
    /// </summary>
    private static void ShowBiomeMessage(this Player player, BiomeSector? prevBiome = null)
    {
        if (!player)
        {
            return;
        }

        Delay(player, BiomeMessageDelay, () =>
        {
            BiomeSector sector = WorldGenerator.instance.GetBiomeSector(player.transform.position);
            string name = sector.GetName(false);

            if (name == prevBiome?.GetName())
            {
                Info($"Biome unchanged, skipping {name}");
                return;
            }

            if (MessageHud.instance.m_biomeFoundQueue.Count > 0)
            {
                Info($"Biome message already queued, skipping {sector}");
                return;
            }

            if (Time.timeAsDouble < _lastBiomeMessageTime + BiomeMessageCooldown)
            {
                Info($"Biome message recently displayed, cooldown: {BiomeMessageCooldown} skipping {sector}");
                return;
            }

            Info($"Show biome messsage: {name}");
            // This call passes through the ShowBiomeFoundMsg prefix below, so it is still dropped
            // while the teleport animation shows.
            MessageHud.instance.ShowBiomeFoundMsg(name, true);
        });
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Game), nameof(Game.SpawnPlayer))]
    private static void Game_SpawnPlayer(Game __instance, Player __result, bool spawnValkyrie)
    {
        // Spawns with the valkyrie intro get no banner from here.
        if (spawnValkyrie)
        {
            return;
        }

        if (Configs.NoticeShowBiome.Value.HasFlag(BiomeNoticeType.PlayerSpawn))
        {
            ShowBiomeMessage(__result);
        }
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Player), nameof(Player.TeleportTo))]
    private static void Player_TeleportTo(Player __instance, bool __result)
    {
        // The player has not moved yet: its position gives the biome from before the teleport.
        if (__result && Configs.NoticeShowBiome.Value.HasFlag(BiomeNoticeType.Teleport))
        {
            // Passing the pre-teleport sector lets the delayed check skip the banner when the
            // destination is in the same biome.
            __instance.ShowBiomeMessage(WorldGenerator.instance.GetBiomeSector(__instance.transform.position));
        }
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(MessageHud), nameof(MessageHud.ShowBiomeFoundMsg))]
    private static void MessageHud_ShowBiomeFoundMsg(ref bool __runOriginal)
    {
        // Time recording and suppression apply only with the Teleport flag; otherwise the banner
        // passes through unchanged.
        if (!Configs.NoticeShowBiome.Value.HasFlag(BiomeNoticeType.Teleport))
        {
            return;
        }

        _lastBiomeMessageTime = Time.timeAsDouble;
        // This also drops discovery banners raised during the animation, not only the ones
        // scheduled above.
        if (Player.m_localPlayer.ShowTeleportAnimation())
        {
            __runOriginal = false;
        }
    }

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(Player), nameof(Player.AddKnownBiome))]
    [HarmonyPriority(Priority.VeryLow)]
    private static IEnumerable<CodeInstruction> Player_AddKnownBiome_Transpiler(
        IEnumerable<CodeInstruction> codes)
    {
        // The call inside AddKnownBiome is rerouted to a local function that forwards it only when
        // the Discovery flag is set; VeryLow priority runs this transpiler after higher-priority
        // ones.
        MethodInfo targetMethod = AccessTools.Method(typeof(MessageHud), nameof(MessageHud.ShowBiomeFoundMsg));
        void ShowBiomeFoundMsgIntercept(MessageHud self, string text, bool playStinger)
        {
            if (Configs.NoticeShowBiome.Value.HasFlag(BiomeNoticeType.Discovery))
            {
                self.ShowBiomeFoundMsg(text, playStinger);
            }
        }

        Action<MessageHud, string, bool> intercept = ShowBiomeFoundMsgIntercept;
        return codes.MethodReplacer(targetMethod, intercept.Method);
    }
}
