/*
 * Plugin entry point for BepInEx. On a client with a UI it binds the settings and installs the
 * postfixes, then warns if a plugin known to draw the same stars is loaded. On teardown it frees
 * the sprites, gives every slot its number back and removes its patches. The static settings and
 * helpers are read by the Patches postfixes and StjarnaPips on every pass. PipsFor decides for
 * each item whether stars replace the game's number and how many there are. ClearanceFor and the
 * two clamps turn settings into layout inputs.
 */
using System;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace BRATAVIK.Stjarna
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class StjarnaPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// This is also the Harmony id, so UnpatchAll in OnDestroy removes only the patches made
        /// under it.
        /// </summary>
        public const string PluginGuid = "bratavik.valheim.stjarna";
        public const string PluginName = "Stjarna";
        public const string PluginVersion = "0.1.0";

        /// <summary>
        /// Stays null until Awake runs, and Safety checks for that before logging.
        /// </summary>
        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> Inventory;
        internal static ConfigEntry<bool> Hotbar;
        internal static ConfigEntry<bool> CraftingList;
        internal static ConfigEntry<bool> ShowHeadroom;
        internal static ConfigEntry<bool> ShowQualityOne;
        internal static ConfigEntry<bool> MaxedTint;
        internal static ConfigEntry<float> Scale;
        internal static ConfigEntry<float> VerticalOffset;
        internal static ConfigEntry<int> MaxPips;
        internal static ConfigEntry<float> BindingClearance;

        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;

            // On a server Bind never runs, so every ConfigEntry stays null. The helpers below
            // check for that before reading values.
            if (!Client.HasUi)
            {
                Log.LogInfo("Stjarna " + PluginVersion + ": no graphics device, so this is a dedicated server. " +
                    "Stjarna only ever draws on inventory slots, so it is standing down and patching nothing.");
                return;
            }

            // Settings are bound before any patch goes in, because the postfixes read them on
            // their first call.
            Bind();
            _harmony = new Harmony(PluginGuid);
            Patches.Apply(_harmony);
            // Applies the Harmony attributes declared on Commands as a separate class patch.
            _harmony.CreateClassProcessor(typeof(Commands)).Patch();
            WarnAboutDuplicates();
            Log.LogInfo("Stjarna " + PluginVersion + " loaded.");
        }

        private void Bind()
        {
            Enabled = Config.Bind("General", "Enabled", true,
                "Draw quality as stars. Turn this off and the game goes straight back to its own small number, with nothing left behind.");

            Inventory = Config.Bind("Where", "Inventory", true,
                "Stars on inventory and chest slots.");
            Hotbar = Config.Bind("Where", "Hotbar", true,
                "Stars on the hotbar. The game shows no quality at all there, so this adds something rather than replacing it.");
            CraftingList = Config.Bind("Where", "CraftingList", true,
                "Stars on the rows of the crafting and upgrade list.");

            ShowHeadroom = Config.Bind("Look", "ShowHeadroom", true,
                "Draw a hollow star for every upgrade an item can still take, as well as a filled one for each it already has. Turn this off to show only the stars you have.");
            ShowQualityOne = Config.Bind("Look", "ShowQualityOne", false,
                "Draw a row on items still at quality 1. Off by default: everything you craft starts at 1, so a star on every item is clutter rather than news.");
            MaxedTint = Config.Bind("Look", "MaxedTint", true,
                "Turn the row gold when an item is fully upgraded, so a finished piece is recognisable without counting stars.");
            Scale = Config.Bind("Look", "Scale", 1f,
                new ConfigDescription("Size of the stars, as a multiple of the normal size.",
                    new AcceptableValueRange<float>(0.5f, 2f)));
            VerticalOffset = Config.Bind("Look", "VerticalOffset", 0f,
                new ConfigDescription("Nudge the row up or down, as a percentage of the slot's width. Positive moves it down. Useful if another mod draws something along the top edge of the slot.",
                    new AcceptableValueRange<float>(-25f, 25f)));
            BindingClearance = Config.Bind("Look", "BindingClearance", Layout.DefaultBindingClearance,
                new ConfigDescription("How much of the left of a slot to keep clear of stars, as a percentage of its width, on the slots that show a keybind number in the corner - the hotbar, and the top row of your inventory. The row is pushed right and shrinks to fit what is left. Set it to 0 to spread the stars across the whole slot; the number will be harder to read.",
                    new AcceptableValueRange<float>(0f, 60f)));
            MaxPips = Config.Bind("Look", "MaxPips", Layout.DefaultMaxPips,
                new ConfigDescription("Most stars to draw on one item. Above this, Stjarna leaves the slot alone and the game's own number is shown instead - past six or so, a row of little stars stops being countable at a glance, which was the whole point.",
                    new AcceptableValueRange<int>(2, 10)));
        }

        private void WarnAboutDuplicates()
        {
            try
            {
                // Only the presence of that plugin id is checked; none of its settings are read or
                // changed.
                if (!Chainloader.PluginInfos.ContainsKey("zenox.betterui")) return;

                Log.LogWarning("Stjarna: BetterUI is installed, and it draws quality stars too. Stjarna's will be the ones you see. " +
                    "If you would rather have BetterUI's, either turn off Stjarna's Enabled setting, or set Enabled and HotbarEnabled " +
                    "to false under [ItemLevelStars] in zenox.betterui.cfg.");
            }
            catch (Exception ex) { Safety.Failed("StjarnaPlugin.WarnAboutDuplicates", ex); }
        }

        private void OnDestroy()
        {
            // A server patched nothing and created no sprites, so there is nothing to undo.
            if (!Client.HasUi) return;

            try
            {
                PipSprites.Reset();
                // Inactive objects are included, so slots in closed panels also get their numbers
                // back.
                foreach (StjarnaPips pips in FindObjectsByType<StjarnaPips>(
                             FindObjectsInactive.Include, FindObjectsSortMode.None))
                    pips.Restore();
            }
            catch (Exception ex) { Safety.Failed("StjarnaPlugin.OnDestroy", ex); }

            // This sits outside the try, so the patches are removed even when the restore pass
            // throws.
            _harmony?.UnpatchAll(PluginGuid);
        }

        internal static float ClampedScale()
        {
            if (Scale == null) return 1f;
            // Falls back to 1 when the setting is unbound, and keeps the value within the same 0.5
            // to 2 range the setting declares.
            return Mathf.Clamp(Scale.Value, 0.5f, 2f);
        }

        internal static int ClampedMaxPips()
        {
            if (MaxPips == null) return Layout.DefaultMaxPips;
            return Mathf.Clamp(MaxPips.Value, 2, 10);
        }

        /// <summary>
        /// The fraction of a slot's width, from the left, kept clear for its keybind number.
        /// </summary>
        internal static float ClearanceFor(StjarnaPips pips)
        {
            if (pips == null || !pips.HasVisibleBinding()) return 0f;
            // A setting of 25 gives 0.25. A slot with no visible keybind gets 0 and keeps the
            // centred layout.
            return Mathf.Clamp(BindingClearance != null ? BindingClearance.Value : Layout.DefaultBindingClearance, 0f, 60f) / 100f;
        }

        /// <summary>
        /// How many stars an item gets and how many of them are filled. False, with both
        /// counts at zero, when the item should keep the game's own display.
        /// </summary>
        internal static bool PipsFor(ItemDrop.ItemData item, out int filled, out int total)
        {
            filled = 0;
            total = 0;
            if (item == null || item.m_shared == null) return false;
            if (Enabled == null || !Enabled.Value) return false;

            int quality = item.m_quality;
            int maxQuality = item.m_shared.m_maxQuality;
            // Items that cannot be upgraded never get stars, whatever ShowQualityOne says.
            if (maxQuality <= 1) return false;
            // A quality below 1 counts as 1, and a maximum below the quality is raised to match
            // it, so filled never exceeds total.
            if (quality < 1) quality = 1;
            if (maxQuality < quality) maxQuality = quality;

            if (!ShowQualityOne.Value && quality <= 1) return false;

            // For quality 3 of a maximum of 4, ShowHeadroom gives a total of 4 with 3 filled.
            // Without it the total is 3, all filled.
            total = ShowHeadroom.Value ? maxQuality : quality;
            filled = quality;
            // With MaxPips at 6 and headroom shown, an item whose maximum is 8 gets no stars, so
            // the game's number stays.
            if (total > ClampedMaxPips())
            {
                filled = 0;
                total = 0;
                return false;
            }
            return total >= 1;
        }
    }
}
