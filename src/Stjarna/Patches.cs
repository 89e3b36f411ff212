using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace BRATAVIK.Stjarna
{
    /// <summary>
    /// Three surfaces draw their own quality text:
    ///   - InventoryGrid.UpdateGui : the inventory and the chests.
    ///   - HotkeyBar.UpdateIcons   : the hotbar. Shows no quality at all by default.
    ///   - InventoryGui.AddRecipeToList : the crafting list and the upgrade list.
    ///
    /// The member names are decompiled, not documented, so a game build can move one and a
    /// named lookup will come back empty. <see cref="Apply"/> warns once and patches nothing
    /// rather than throwing every frame.
    /// </summary>
    internal static class Patches
    {
        /// <summary>
        /// Resolved once from the first hotbar element's runtime type and reused for every later
        /// frame.
        /// </summary>
        private static FieldInfo _elementGo;
        /// <summary>
        /// Set before the lookup is tried, so a failed lookup is not retried and its warning is not
        /// repeated.
        /// </summary>
        private static bool _elementFieldsChecked;

        public static void Apply(Harmony harmony)
        {
            Hook(harmony, "the inventory and chest grids",
                AccessTools.Method(typeof(InventoryGrid), "UpdateGui",
                    new[] { typeof(Player), typeof(ItemDrop.ItemData) }),
                nameof(GridPostfix), 0, "quality will keep showing as a number in the inventory");

            Hook(harmony, "the hotbar",
                AccessTools.Method(typeof(HotkeyBar), "UpdateIcons", new[] { typeof(Player) }),
                nameof(HotbarPostfix), 400,
                "the hotbar will show no quality at all, which is what the game does on its own");

            Hook(harmony, "the crafting list",
                AccessTools.Method(typeof(InventoryGui), "AddRecipeToList",
                    new[] { typeof(Player), typeof(Recipe), typeof(ItemDrop.ItemData), typeof(bool) }),
                nameof(RecipePostfix), 400,
                "the crafting and upgrade rows will keep showing a number");

            // Resets the cached star sprites when a world is unloaded.
            Hook(harmony, "the world unload cleanup",
                AccessTools.Method(typeof(ZNet), "OnDestroy"),
                nameof(ZNetOnDestroyPostfix), 400,
                "a few small textures will be held until the game is closed");
        }

        /// <summary>
        /// Every failure here is logged and swallowed, so one missing hook never stops the others
        /// from being applied.
        /// </summary>
        private static void Hook(Harmony harmony, string what, MethodInfo target,
            string postfixName, int priority, string consequence)
        {
            try
            {
                if (target == null)
                {
                    Safety.Warn("hook:" + what,
                        "the game's code for " + what + " is not where Stjarna expects it, " +
                        "so " + consequence + ". Everything else still works. This needs a " +
                        "new version of Stjarna.");
                    return;
                }

                MethodInfo postfix = AccessTools.DeclaredMethod(typeof(Patches), postfixName);
                if (postfix == null)
                {
                    Safety.Warn("hook:" + what,
                        "Stjarna is built wrong: " + postfixName + " is missing. " +
                        consequence + ".");
                    return;
                }

                // Priority 400 on the hotbar, crafting and unload hooks makes them run ahead of
                // lower-priority postfixes on the same method; the grid hook uses 0.
                harmony.Patch(target, postfix: new HarmonyMethod(postfix) { priority = priority });
            }
            catch (Exception ex) { Safety.Failed("Patches.Hook(" + what + ")", ex); }
        }

        /// <summary>
        /// Reads the quality values the game is about to draw and puts stars over the text.
        /// </summary>
        private static void GridPostfix(InventoryGrid __instance, List<InventoryElement> ___m_elements,
            Inventory ___m_inventory)
        {
            try
            {
                // Deliberately keeps going when Stjarna is switched off or the item has no
                // room for stars: the pass has to run anyway so that a slot that WAS drawing
                // them gets them taken away. Returning here would leave stars standing.
                if (___m_elements == null) return;

                // Computed once for the whole pass; when false every slot gets total 0 and any
                // stars it had are cleared below.
                bool enabled = StjarnaPlugin.Enabled.Value && StjarnaPlugin.Inventory.Value;

                foreach (InventoryElement el in ___m_elements)
                {
                    if (el == null) continue;

                    int filled = 0, total = 0;
                    ItemDrop.ItemData item = null;
                    // An unused element still goes through the clear path, so an emptied slot
                    // loses stars it drew before.
                    if (enabled && ___m_inventory != null && el.m_used)
                        StjarnaPlugin.PipsFor(
                            item = ___m_inventory.GetItemAt(el.Position.x, el.Position.y),
                            out filled, out total);

                    StjarnaPips pips = el.GetComponent<StjarnaPips>();
                    if (pips == null)
                    {
                        // Slots that never drew stars get no component, so most slots carry
                        // nothing extra.
                        if (total < 1) continue; // nothing drawn and nothing to remove: stay out of it
                        pips = el.gameObject.AddComponent<StjarnaPips>();
                    }

                    if (total < 1)
                    {
                        pips.Clear();
                        // Restores the game's number, which was hidden only while stars were
                        // drawn.
                        if (el.m_quality != null) el.m_quality.enabled = true;
                        continue;
                    }

                    // Only a true result hides the number, so a missing sprite leaves the game's
                    // text showing.
                    bool drawn = pips.Apply(filled, total,
                        filled >= item.m_shared.m_maxQuality && StjarnaPlugin.MaxedTint.Value,
                        SlotWidth(el.transform, __instance != null ? __instance.m_elementSpace : 0f),
                        StjarnaPlugin.ClearanceFor(pips));

                    // Hidden by disabling the text component, not by deactivating its GameObject.
                    if (drawn && el.m_quality != null) el.m_quality.enabled = false;
                }
            }
            catch (Exception ex) { Safety.Failed("InventoryGrid.UpdateGui pip pass", ex); }
        }

        private static void HotbarPostfix(HotkeyBar __instance, IList ___m_elements,
            List<ItemDrop.ItemData> ___m_items)
        {
            try
            {
                // Element 0 is checked on the first call and not again.
                if (___m_elements == null || ___m_elements.Count == 0) return;
                // A failed lookup makes every later call return here too, so the hotbar is left
                // alone for the session.
                if (!ResolveElementFields(___m_elements[0])) return;

                bool enabled = StjarnaPlugin.Enabled.Value && StjarnaPlugin.Hotbar.Value;

                // m_items holds only cells that currently contain something, so an empty key
                // slot cannot be told apart any other way. Gathered in a member buffer
                // rather than a LINQ ToDictionary each frame.
                int count = ___m_elements.Count;
                // The buffer only grows; it is cleared up to count each call so a cell emptied
                // since the last frame reads null.
                if (_byPosition.Length < count) _byPosition = new ItemDrop.ItemData[count];
                Array.Clear(_byPosition, 0, count);
                if (enabled && ___m_items != null)
                {
                    foreach (ItemDrop.ItemData item in ___m_items)
                    {
                        if (item == null) continue;
                        int pos = item.m_gridPos.x;
                        // Positions outside the element range are dropped rather than indexed.
                        if (pos >= 0 && pos < count) _byPosition[pos] = item;
                    }
                }

                for (int i = 0; i < count; i++)
                {
                    GameObject go = _elementGo.GetValue(___m_elements[i]) as GameObject;
                    if (go == null) continue;

                    // A null item gives total 0, which clears that slot's stars.
                    StjarnaPlugin.PipsFor(_byPosition[i], out int filled, out int total);

                    StjarnaPips pips = go.GetComponent<StjarnaPips>();
                    if (pips == null)
                    {
                        if (total < 1) continue;
                        pips = go.AddComponent<StjarnaPips>();
                    }

                    // Clear sets counts to 0, so a later item with stars counts as a change and
                    // gets its sprite and layout back.
                    if (total < 1) { pips.Clear(); continue; }

                    pips.Apply(filled, total,
                        filled >= _byPosition[i].m_shared.m_maxQuality && StjarnaPlugin.MaxedTint.Value,
                        SlotWidth(go.transform, __instance != null ? __instance.m_elementSpace : 0f),
                        StjarnaPlugin.ClearanceFor(pips));
                }
            }
            catch (Exception ex) { Safety.Failed("HotkeyBar.UpdateIcons pip pass", ex); }
        }

        private static bool ResolveElementFields(object sample)
        {
            if (_elementFieldsChecked) return _elementGo != null;
            _elementFieldsChecked = true;

            if (sample == null) return false;
            _elementGo = AccessTools.Field(sample.GetType(), "m_go");

            if (_elementGo == null)
            {
                Safety.Warn("hotbar fields",
                    "the hotbar's slots are not shaped the way Stjarna expects, so the " +
                    "hotbar will show no quality stars. The inventory is unaffected. This " +
                    "needs a new version of Stjarna.");
                return false;
            }

            return true;
        }

        private static void RecipePostfix(InventoryGui __instance, ItemDrop.ItemData item)
        {
            try
            {
                if (__instance == null) return;

                RectTransform root = __instance.m_recipeListRoot;
                if (root == null) return;

                // Unlike the grid pass this one can return early, since each call only touches the
                // row it has just added.
                if (!StjarnaPlugin.Enabled.Value || !StjarnaPlugin.CraftingList.Value) return;

                if (!StjarnaPlugin.PipsFor(item, out int filled, out int total)) return;
                if (root.childCount == 0) return;

                // The row just added is the last child.
                Transform row = root.GetChild(root.childCount - 1);
                if (row == null) return;

                // The label is found by name; if the row has no such child it keeps the game's own
                // text.
                Transform label = row.Find("QualityLevel");
                if (label == null) return;

                StjarnaPips pips = row.gameObject.GetComponent<StjarnaPips>();
                if (pips == null) pips = row.gameObject.AddComponent<StjarnaPips>();

                // The label is hidden by deactivating its GameObject, unlike the grid, where only
                // the text component is disabled.
                if (pips.ApplyOverLabel(label as RectTransform, filled, total,
                        filled >= item.m_shared.m_maxQuality && StjarnaPlugin.MaxedTint.Value))
                    label.gameObject.SetActive(false);
            }
            catch (Exception ex) { Safety.Failed("InventoryGui.AddRecipeToList pip pass", ex); }
        }

        private static void ZNetOnDestroyPostfix()
        {
            // Sprites are dropped and every row is told to rebuild, since the textures are
            // destroyed here.
            try { PipSprites.Rebuild(); }
            catch (Exception ex) { Safety.Failed("ZNet.OnDestroy pip cache reset", ex); }
        }

        /// <summary>
        /// The width an icon's stars are laid across.
        ///
        /// Prefers the slot's own width, then the element spacing it was given, and falls
        /// back to 70 pixels when neither reports a usable width.
        /// </summary>
        private static float SlotWidth(Transform slot, float elementSpace)
        {
            if (slot is RectTransform r)
            {
                float w = r.rect.width;
                // Widths of 1 or less are taken as not yet laid out. A 64-wide slot uses 64; a
                // zero-width slot with no spacing uses 70.
                if (w > 1f) return w;
            }
            if (elementSpace > 1f) return elementSpace;
            return Layout.FallbackSlotWidth;
        }

        // Per element, indexed by m_gridPos.x.
        private static ItemDrop.ItemData[] _byPosition = new ItemDrop.ItemData[8];
    }
}
