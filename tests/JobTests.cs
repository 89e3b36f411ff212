/*
 * xUnit tests that run the plug-in's jobs through a Host, which each test disposes with using. A
 * test fills the inventory grid, hotbar or crafting list, calls the game's refresh method, and
 * checks three things: the star sprite and row on each cell, the game's own quality label, and the
 * log captured in host.Out. Settings are read and changed through StjarnaPlugin's static config
 * entries. One test writes a config file before the Host is built, and one runs a separate dotnet
 * process for the dedicated-server path.
 */
using System;
using System.Diagnostics;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BRATAVIK.Stjarna;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Stjarna.Tests;

/// <summary>One test for each job of ../shared/jobs.md, through the plug-in as the mod loader and the game join it.</summary>
public class JobTests
{
    /// <summary>
    /// A plug-in with the GUID zenox.betterui and the name BetterUI. Loading it through Chainloader
    /// is what makes Stjarna log its BetterUI warning.
    /// </summary>
    [BepInPlugin("zenox.betterui", "BetterUI", "1.0.0")]
    public class OtherStarsPlugin : BaseUnityPlugin { }

    [Fact]
    public void Start_on_a_client_binds_the_settings_patches_the_hooks_and_warns_beside_the_other_star_plugin()
    {
        // The file sits under the current directory at BepInEx/config and is named after the
        // plug-in GUID. It must exist before the Host is built so that binding reads it, and the
        // finally block deletes it so later tests see the defaults.
        string cfg = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", StjarnaPlugin.PluginGuid + ".cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(cfg));
        // Only Hotbar, Scale and MaxPips are set here, so the asserts on Enabled (true) and
        // BindingClearance (28) check that absent keys take their defaults.
        File.WriteAllText(cfg, "[Where]\nHotbar = false\n\n[Look]\n# hand-edited\nScale = 1.5\nMaxPips = 4\n");
        try
        {
            using var host = new Host();
            Assert.False(StjarnaPlugin.Hotbar.Value);
            Assert.Equal(1.5f, StjarnaPlugin.Scale.Value);
            Assert.Equal(4, StjarnaPlugin.MaxPips.Value);
            Assert.True(StjarnaPlugin.Enabled.Value);
            Assert.Equal(28f, StjarnaPlugin.BindingClearance.Value);
            // Host.Patched must list exactly these five methods in this order, so adding or
            // dropping a patch changes this assert.
            Assert.Equal(new[] { "HotkeyBar.UpdateIcons", "InventoryGrid.UpdateGui", "InventoryGui.AddRecipeToList",
                "Terminal.InitTerminal", "ZNet.OnDestroy" }, Host.Patched());
            Assert.Contains("[Info:Stjarna] Stjarna 0.1.0 loaded.", host.Out.ToString());
            // With no BetterUI plug-in registered, nothing about it may appear in the log.
            Assert.DoesNotContain("BetterUI", host.Out.ToString());
        }
        finally { File.Delete(cfg); }

        // The other plug-in is registered before the second Host is built so that start-up finds
        // it. The finally block destroys it and removes its PluginInfos entry, or every later Host
        // would log the warning too.
        BaseUnityPlugin other = Chainloader.LoadPlugin(typeof(OtherStarsPlugin));
        try
        {
            using var host = new Host();
            Assert.Contains("[Warning:Stjarna] Stjarna: BetterUI is installed", host.Out.ToString());
        }
        finally
        {
            Object.Destroy(other.gameObject);
            Chainloader.PluginInfos.Remove("zenox.betterui");
        }
    }

    [Fact]
    public void Start_on_a_dedicated_server_stands_down_and_patches_nothing()
    {
        // The dotnet process runs Example.dll with -nographics and an item written as 3/4, from
        // the temp directory.
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            WorkingDirectory = Path.GetTempPath()
        };
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "-nographics", "3/4" })
            start.ArgumentList.Add(arg);
        using Process server = Process.Start(start);
        // Closing stdin after the single command ends the input. Reading all output before
        // WaitForExit keeps a full pipe from blocking the child.
        server.StandardInput.WriteLine("stjarna");
        server.StandardInput.Close();
        string output = server.StandardOutput.ReadToEnd();
        server.WaitForExit();

        Assert.Contains("no graphics device, so this is a dedicated server", output);
        Assert.DoesNotContain("loaded.", output);
        // With the plug-in stood down, the game's own number 3 is what shows for the 3/4 item, and
        // the stjarna console command is unknown.
        Assert.Contains("inventory (0,0) 3/4: number 3", output);
        Assert.Contains("Unknown command: stjarna", output);
    }

    [Fact]
    public void Inventory_slots_show_stars_gold_when_maxed_pushed_right_on_the_top_row_and_the_number_once_they_go()
    {
        using var host = new Host();
        // Host.Add takes quality, maximum quality and then the same two coordinates Host.Slot
        // takes, so this 3-of-4 sword lands in Slot(0, 0).
        ItemDrop.ItemData sword = host.Add(3, 4, 0, 0);
        host.Add(4, 4, 0, 1);
        host.Add(1, 4, 1, 1);
        host.Grid.UpdateGui(host.Player, null);

        var top = host.Slot(0, 0).GetComponent<InventoryElement>();
        Assert.Equal("StjarnaPips3of4", Host.Name(Host.Stars(host.Slot(0, 0))));
        Assert.False(top.m_quality.enabled);
        // Top-row slot (0, 0) anchors its row at x = 1, pushed right. Slot (0, 1) on the next row
        // anchors at 0.5, centred.
        Assert.Equal(1f, ((RectTransform)Host.StarRow(host.Slot(0, 0)).transform).anchorMin.x);
        Assert.Equal("StjarnaPips4of4max", Host.Name(Host.Stars(host.Slot(0, 1))));
        Assert.Equal(0.5f, ((RectTransform)Host.StarRow(host.Slot(0, 1)).transform).anchorMin.x);
        // A quality-1 item gets no row under default settings and keeps the game's label.
        Assert.Null(Host.StarRow(host.Slot(1, 1)));
        Assert.True(host.Slot(1, 1).GetComponent<InventoryElement>().m_quality.enabled);

        // After the sword is removed, the same InventoryElement is checked again: its sprite must
        // be gone and its game label back on.
        host.Player.m_inventory.RemoveItem(sword);
        host.Grid.UpdateGui(host.Player, null);
        Assert.Null(Host.Stars(host.Slot(0, 0)));
        Assert.True(top.m_quality.enabled);
    }

    [Fact]
    public void Hotbar_cells_show_stars_for_upgradable_items_and_lose_them_when_emptied()
    {
        using var host = new Host();
        // The axe at (2, 3) gets a 2-of-3 row in hotbar cell 0. The item with maximum quality 1 in
        // cell 1 cannot be upgraded and gets none.
        ItemDrop.ItemData axe = host.Add(2, 3, 0, 0);
        host.Add(2, 1, 1, 0);
        host.Hotbar.UpdateIcons(host.Player);

        Assert.Equal("StjarnaPips2of3", Host.Name(Host.Stars(host.Hotbar.transform.GetChild(0))));
        Assert.Null(Host.StarRow(host.Hotbar.transform.GetChild(1)));

        host.Player.m_inventory.RemoveItem(axe);
        host.Hotbar.UpdateIcons(host.Player);
        Assert.Null(Host.Stars(host.Hotbar.transform.GetChild(0)));
    }

    [Fact]
    public void A_new_crafting_row_hides_its_quality_label_under_stars()
    {
        using var host = new Host();
        // Rows are appended in call order, so child 0 is the 3-of-4 recipe and child 1 is the
        // 1-of-1 one, which keeps its QualityLevel label.
        host.Gui.AddRecipeToList(host.Player, new Recipe(), Host.Item(3, 4), true);
        host.Gui.AddRecipeToList(host.Player, new Recipe(), Host.Item(1, 1), true);

        Transform row = host.Gui.m_recipeListRoot.GetChild(0);
        Assert.False(row.Find("QualityLevel").gameObject.activeSelf);
        Assert.Equal("StjarnaPips3of4", Host.Name(Host.Stars(row)));
        Transform plain = host.Gui.m_recipeListRoot.GetChild(1);
        Assert.True(plain.Find("QualityLevel").gameObject.activeSelf);
        Assert.Null(Host.StarRow(plain));
    }

    [Fact]
    public void World_unload_destroys_the_sprites_and_every_row_shown_or_hidden_forgets_them()
    {
        using var host = new Host();
        host.Add(3, 4, 0, 1);
        host.Grid.UpdateGui(host.Player, null);
        host.Gui.AddRecipeToList(host.Player, new Recipe(), Host.Item(3, 4), true);
        Transform hidden = host.Gui.m_recipeListRoot.GetChild(0);
        // The row is hidden on purpose, to show that clearing on unload reaches inactive rows as
        // well as visible ones.
        hidden.gameObject.SetActive(false);
        Sprite before = Host.Stars(host.Slot(0, 1));

        Object.Destroy(host.World);

        // Unity's overloaded == reports a destroyed object as null, whereas Assert.Null checks the
        // C# reference, so the check is written this way.
        Assert.True(before == null);
        Assert.Null(Host.StarRow(host.Slot(0, 1)).sprite);
        Assert.Null(Host.StarRow(hidden).sprite);
        // The next refresh must build a fresh sprite rather than hand back the destroyed one.
        host.Grid.UpdateGui(host.Player, null);
        Sprite after = Host.Stars(host.Slot(0, 1));
        Assert.True(after != null);
        Assert.NotSame(before, after);
    }

    [Fact]
    public void Console_stjarna_reports_the_settings()
    {
        using var host = new Host();
        // The settings are changed after the Host is built, so the report reads their current
        // values. With Hotbar off only the other two surfaces are listed, and the star limit shows
        // MaxPips, left untouched at 6.
        StjarnaPlugin.Hotbar.Value = false;
        StjarnaPlugin.Scale.Value = 1.25f;
        StjarnaPlugin.VerticalOffset.Value = -12.5f;

        host.Terminal.TryRunCommand("stjarna");

        string report = host.Out.ToString();
        Assert.Contains("Stjarna 0.1.0", report);
        Assert.Contains("  Drawing on: inventory, crafting list", report);
        Assert.Contains("  Size: 1.25x, offset -12.5%", report);
        Assert.Contains("  Giving up above 6 stars", report);
    }

    [Fact]
    public void Console_stjarna_reload_rebuilds_the_sprites_and_says_so()
    {
        using var host = new Host();
        host.Add(3, 4, 0, 1);
        host.Grid.UpdateGui(host.Player, null);
        Sprite before = Host.Stars(host.Slot(0, 1));

        // The reload command destroys the cached sprites at once (before becomes Unity-null). The
        // next refresh draws a new sprite with the same name.
        host.Terminal.TryRunCommand("stjarna_reload");

        Assert.Contains("Stjarna: redrawn.", host.Out.ToString());
        Assert.True(before == null);
        host.Grid.UpdateGui(host.Player, null);
        Assert.NotSame(before, Host.Stars(host.Slot(0, 1)));
        Assert.Equal("StjarnaPips3of4", Host.Name(Host.Stars(host.Slot(0, 1))));
    }

    [Fact]
    public void Unloading_the_plugin_resets_the_rows_and_removes_every_patch()
    {
        using var host = new Host();
        host.Add(3, 4, 0, 1);
        host.Grid.UpdateGui(host.Player, null);

        // Destroying the plug-in's GameObject must clear every drawn row and unpatch all five
        // methods. After that, a refresh draws nothing.
        Object.Destroy(host.Plugin.gameObject);

        Assert.Null(Host.StarRow(host.Slot(0, 1)).sprite);
        Assert.Empty(Host.Patched());
        host.Grid.UpdateGui(host.Player, null);
        Assert.Null(Host.Stars(host.Slot(0, 1)));
    }
}
