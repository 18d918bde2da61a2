/*
 * Lets the local player repair worn items by holding the use key on a crafting station. When the
 * inventory GUI opens with no container while use is still held, the station is stored as pending.
 * A per-frame postfix on the GUI's container update then adds up hold time, repairs once after the
 * game's hold-place delay, and hides the GUI after the extra exit delay. The pending station, hold
 * timer and repaired flag are static state shared by the patches: Show resets them, and Hide or
 * any failed check clears the station. Stations on the configured list are skipped everywhere,
 * including the hover hint.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace QuickRepair;

[BepInPlugin(PluginId, "Quick Repair", "1.0.1")]
public sealed class Plugin : BaseUnityPlugin
{
    public const string PluginId = "local.quickrepair";
    private static ConfigEntry<string> excludedStations;
    /// <summary>
    /// Names parsed from the config value; IsExcluded rebuilds this set only when the raw string
    /// differs from parsedExclusions.
    /// </summary>
    private static readonly HashSet<string> exclusionNames = new(StringComparer.OrdinalIgnoreCase);
    private static string parsedExclusions;
    private Harmony harmony;
    /// <summary>
    /// Non-null only while a hold-to-repair is in progress; the hold and wait patches check it
    /// first.
    /// </summary>
    private static CraftingStation pendingStation;
    private static float holdTime;
    /// <summary>
    /// Set on the first frame past the hold delay, so the repair runs at most once per Show, even
    /// when the usability check then fails.
    /// </summary>
    private static bool repaired;

    /// <summary>
    /// Private game methods bound once as delegates; CanRepair and RepairOne take the GUI instance
    /// as their first argument.
    /// </summary>
    private static readonly Func<bool> UseHeld = AccessTools.MethodDelegate<Func<bool>>(
        AccessTools.Method(typeof(InventoryGui), "UseButtonHeld"));
    private static readonly Func<InventoryGui, ItemDrop.ItemData, bool> CanRepair = AccessTools.MethodDelegate<Func<InventoryGui, ItemDrop.ItemData, bool>>(
        AccessTools.Method(typeof(InventoryGui), "CanRepair"));
    private static readonly Action<InventoryGui> RepairOne = AccessTools.MethodDelegate<Action<InventoryGui>>(
        AccessTools.Method(typeof(InventoryGui), "RepairOneItem"));

    private void Awake()
    {
        excludedStations = Config.Bind(
            "General",
            "ExcludedStations",
            "piece_cauldron,piece_preptable,piece_MeadCauldron,piece_cookingstation,piece_cookingstation_iron,piece_oven",
            "Comma-separated station prefab names or internal localization keys. Case-insensitive; whitespace is ignored. Excluded stations keep normal interaction and show no repair hint. Clear the list to allow all stations. Restart after editing the config file.");
        this.harmony = new Harmony(PluginId);
        // Applies every Harmony patch class in this assembly, including the nested classes below.
        this.harmony.PatchAll(typeof(Plugin).Assembly);
    }

    private void OnDestroy()
    {
        pendingStation = null;
        // Removes the patches applied under this id; pendingStation is cleared first so no hold
        // stays active.
        this.harmony?.UnpatchSelf();
    }

    private static bool IsExcluded(CraftingStation station)
    {
        // A null station counts as excluded, so callers never keep or hint a missing station.
        if (station == null)
            return true;
        var current = excludedStations.Value;
        // Reparse only when the config text changed; empty entries from doubled or trailing commas
        // are dropped.
        if (parsedExclusions != current)
        {
            exclusionNames.Clear();
            foreach (var part in current.Split(','))
            {
                var name = part.Trim();
                if (name.Length > 0)
                    exclusionNames.Add(name);
            }
            parsedExclusions = current;
        }

        var prefab = station.gameObject.name;
        // Spawned objects carry a clone suffix, so piece_oven(Clone) becomes piece_oven before
        // lookup; m_name is checked too, so localization keys also match.
        const string cloneSuffix = "(Clone)";
        if (prefab.EndsWith(cloneSuffix, StringComparison.Ordinal))
            prefab = prefab.Substring(0, prefab.Length - cloneSuffix.Length).TrimEnd();
        return exclusionNames.Contains(prefab) || exclusionNames.Contains(station.m_name);
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    private static class StartHold
    {
        private static void Postfix(Container? __0)
        {
            pendingStation = null;
            holdTime = 0f;
            repaired = false;

            var player = Player.m_localPlayer;
            // A null container means no chest was opened; use must still be held from the
            // interaction that opened the GUI.
            if (__0 == null && player != null && UseHeld())
            {
                var station = player.GetCurrentCraftingStation();
                if (!IsExcluded(station))
                    pendingStation = station;
            }
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "WaitForStack")]
    private static class WaitForRepair
    {
        private static void Postfix(ref bool __result)
        {
            // Report waiting while a repair hold is pending, in addition to the game's own result.
            __result = __result || pendingStation != null;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
    private static class StopHold
    {
        private static void Postfix()
        {
            pendingStation = null;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "UpdateContainer")]
    private static class UpdateHold
    {
        private static void Postfix(InventoryGui __instance, Player? __0, Container? ___m_currentContainer, Animator ___m_animator, float ___m_containerHoldPlaceStackDelay, float ___m_containerHoldExitDelay)
        {
            if (pendingStation == null)
                return;

            // Abort on any change: a different player, an opened container, a hidden GUI, another
            // station, the station newly excluded, out of range, or the key released.
            if (__0 == null || __0 != Player.m_localPlayer || ___m_currentContainer != null ||
                !___m_animator.GetBool("visible") || __0.GetCurrentCraftingStation() != pendingStation ||
                IsExcluded(pendingStation) || !pendingStation.InUseDistance(__0) || !UseHeld())
            {
                pendingStation = null;
                return;
            }

            holdTime += Time.deltaTime;
            // With, say, a 0.5 s hold delay and a 0.3 s exit delay, the repair fires on the first
            // frame past 0.5 s and the GUI hides on the first frame past 0.8 s.
            if (!repaired && holdTime > ___m_containerHoldPlaceStackDelay)
            {
                repaired = true;
                // If the station is not usable by the player, drop the hold without repairing.
                if (!pendingStation.CheckUsable(__0, true))
                {
                    pendingStation = null;
                    return;
                }
                RepairAll(__instance, __0);
            }
            else if (repaired && holdTime > ___m_containerHoldPlaceStackDelay + ___m_containerHoldExitDelay)
            {
                __instance.Hide();
            }
        }
    }

    private static void RepairAll(InventoryGui gui, Player player)
    {
        var worn = new List<ItemDrop.ItemData>();
        player.GetInventory().GetWornItems(worn);
        int count = 0;
        // At most one pass per worn item; each pass looks for the first still-damaged item the GUI
        // allows before calling RepairOne.
        for (int i = 0; i < worn.Count; i++)
        {
            ItemDrop.ItemData item = null;
            foreach (var candidate in worn)
            {
                if (candidate.m_durability < candidate.GetMaxDurability() && CanRepair(gui, candidate))
                {
                    item = candidate;
                    break;
                }
            }
            if (item is null)
                break;
            var last = item.m_durability;
            RepairOne(gui);
            // Stop when that item's durability did not rise, so a repair that did nothing is never
            // counted and the loop cannot spin.
            if (item.m_durability <= last)
                break;
            count++;
        }
        // A count of 1 gives "Repaired 1 item" and 3 gives "Repaired 3 items".
        player.Message(MessageHud.MessageType.Center, count == 0 ? "No items to repair at this station" : $"Repaired {count} item{(count == 1 ? "" : "s")}");
    }

    [HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.GetHoverText))]
    private static class HoldHint
    {
        private static void Postfix(CraftingStation __instance, ref string __result)
        {
            var player = Player.m_localPlayer;
            // Hint only within use distance of a non-excluded station; trailing whitespace is
            // trimmed so the suffix joins cleanly.
            if (player != null && !IsExcluded(__instance) && __instance.InUseDistance(player))
                __result = __result.TrimEnd() + " (Hold to repair)";
        }
    }
}
