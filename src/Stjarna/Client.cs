/*
 * Reports whether this process can draw, and adds two console commands. HasUi asks Unity for the
 * graphics device type once and caches the answer in two static flags. Commands hooks
 * Terminal.InitTerminal with a Harmony postfix and registers the commands on the first call only.
 * "stjarna" builds a multi-line settings report from the plugin's config values, and
 * "stjarna_reload" calls PipSprites.Rebuild. Every entry point catches exceptions and hands them
 * to Safety.Failed, so a failure is never thrown into the game's own call.
 */
using System;
using System.Globalization;
using System.Text;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace BRATAVIK.Stjarna;

/// <summary>
/// Whether this process can draw at all. A headless dedicated server has no graphics device, so texture builds check this
/// first. The answer is worked out once and remembered.
/// </summary>
internal static class Client
{
    static bool _checked;
    static bool _hasUi;

    internal static bool HasUi
    {
        get
        {
            // The cached answer comes back even when the first check threw, so one failure leaves
            // HasUi false for the life of the process.
            if (_checked) return _hasUi;
            _checked = true;
            try
            {
                // A Null device type means Unity has no graphics device to draw with.
                _hasUi = SystemInfo.graphicsDeviceType != GraphicsDeviceType.Null;
            }
            catch (Exception e)
            {
                _hasUi = false;
                Safety.Failed("Client.HasUi", e);
            }
            return _hasUi;
        }
    }
}

/// <summary>
/// The console commands. On client and dedicated server alike, and both harmless: they only report and redraw local settings,
/// so there is nothing worth gating behind an admin.
/// </summary>
[HarmonyPatch(typeof(Terminal), "InitTerminal")]
public static class Commands
{
    static bool _registered;

    [HarmonyPostfix]
    public static void Postfix()
    {
        try
        {
            // The flag is set before Register runs, so a registration that throws is not retried
            // on later InitTerminal calls.
            if (_registered) return;
            _registered = true;
            Register();
        }
        catch (Exception e)
        {
            Safety.Failed("Terminal.InitTerminal command registration", e);
        }
    }

    static void Register()
    {
        new Terminal.ConsoleCommand(
            "stjarna",
            "stjarna - say whether the quality stars are working, and what they are set to.",
            args =>
            {
                // When Context is null the report is built but goes nowhere.
                try { args.Context?.AddString(Report()); }
                catch (Exception e) { Safety.Failed("stjarna", e); }
            });

        new Terminal.ConsoleCommand(
            "stjarna_reload",
            "stjarna_reload - redraw the stars from the current settings. Use after editing the config file by hand.",
            args =>
            {
                try
                {
                    PipSprites.Rebuild();
                    args.Context?.AddString("Stjarna: redrawn. Open your inventory to see the new settings.");
                }
                catch (Exception e) { Safety.Failed("stjarna_reload", e); }
            });
    }

    static string Report()
    {
        var sb = new StringBuilder();
        sb.Append("Stjarna ").Append(StjarnaPlugin.PluginVersion).AppendLine();

        // When disabled, the report stops after the version line.
        if (!StjarnaPlugin.Enabled.Value)
        {
            sb.AppendLine("  Off. The game is showing its own quality number.");
            return sb.ToString().TrimEnd();
        }

        sb.Append("  Drawing on: ");
        bool any = false;
        // Threading any through keeps commas between names only: with inventory off and the other
        // two on, this prints "hotbar, crafting list".
        any |= Append(sb, StjarnaPlugin.Inventory.Value, "inventory", any);
        any |= Append(sb, StjarnaPlugin.Hotbar.Value, "hotbar", any);
        any |= Append(sb, StjarnaPlugin.CraftingList.Value, "crafting list", any);
        if (!any) sb.Append("nothing - every Where setting is off");
        sb.AppendLine();

        sb.Append("  Headroom: ").AppendLine(StjarnaPlugin.ShowHeadroom.Value
            ? "hollow stars for the upgrades still to come"
            : "off, only the stars you have");
        sb.Append("  Quality 1: ")
            .AppendLine(StjarnaPlugin.ShowQualityOne.Value ? "shown" : "not shown");
        sb.Append("  Maxed items: ")
            .AppendLine(StjarnaPlugin.MaxedTint.Value ? "turn gold" : "look the same as any other");
        // Invariant culture keeps "." as the decimal mark on any locale; a scale of 1.25 prints
        // "1.25x", and an offset of 5 prints "5" while 2.5 prints "2.5".
        sb.Append("  Size: ").Append(StjarnaPlugin.ClampedScale().ToString("0.00", CultureInfo.InvariantCulture)).Append("x, offset ")
            .Append(StjarnaPlugin.VerticalOffset.Value.ToString("0.#", CultureInfo.InvariantCulture)).AppendLine("%");
        sb.Append("  Giving up above ").Append(StjarnaPlugin.ClampedMaxPips())
            .AppendLine(" stars, where the number reads better.");
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// The return value says whether a name was written, which the caller ORs into any.
    /// </summary>
    static bool Append(StringBuilder sb, bool on, string name, bool any)
    {
        if (!on) return false;
        if (any) sb.Append(", ");
        sb.Append(name);
        return true;
    }
}
