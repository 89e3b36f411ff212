using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BRATAVIK.Stjarna;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The plug-in keeps static state, so every test runs alone, one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Stjarna.Tests;

/// <summary>
/// Does the game's part as the example host does: the plug-in loaded through the mod loader stand-in, a world, a console,
/// the inventory grid, the hotbar and the crafting list. What the plug-in and the game print is kept in <see cref="Out"/>.
/// </summary>
sealed class Host : IDisposable
{
    readonly TextWriter _console = Console.Out;
    public readonly StringWriter Out = new StringWriter();
    public readonly BaseUnityPlugin Plugin;
    public readonly GameObject World = new GameObject("ZNet", typeof(ZNet));
    public readonly Terminal Terminal;
    public readonly Player Player = new Player();
    public readonly InventoryGrid Grid;
    public readonly HotkeyBar Hotbar;
    public readonly InventoryGui Gui;

    public Host()
    {
        Console.SetOut(Out);
        Plugin = Chainloader.LoadPlugin(typeof(StjarnaPlugin));
        Terminal = new GameObject("Console").AddComponent<Terminal>();
        Terminal.InitTerminal();
        Grid = new GameObject("InventoryGrid").AddComponent<InventoryGrid>();
        Grid.m_inventory = Player.m_inventory;
        Hotbar = new GameObject("HotkeyBar").AddComponent<HotkeyBar>();
        Gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
    }

    public ItemDrop.ItemData Add(int quality, int maxQuality, int x, int y)
    {
        var item = Item(quality, maxQuality);
        Player.m_inventory.AddItem(item, x, y);
        return item;
    }

    public static ItemDrop.ItemData Item(int quality, int maxQuality)
    {
        var item = new ItemDrop.ItemData { m_quality = quality };
        item.m_shared.m_maxQuality = maxQuality;
        return item;
    }

    public Transform Slot(int x, int y) => Grid.transform.GetChild(y * Player.m_inventory.m_width + x);

    /// <summary>The star row's image on a slot, cell or row; null when it never drew one.</summary>
    public static Image StarRow(Transform holder) => holder.Find("StjarnaPips")?.GetComponent<Image>();

    /// <summary>The sprite the stars show, or null when none show.</summary>
    public static Sprite Stars(Transform holder)
    {
        Image row = StarRow(holder);
        return row != null && row.enabled ? row.sprite : null;
    }

    public static string Name(Sprite sprite) => sprite?.texture.name;

    /// <summary>The game methods that carry one of the plug-in's patches.</summary>
    public static string[] Patched() => Harmony.GetAllPatchedMethods()
        .Where(m => Harmony.GetPatchInfo(m).Owners.Contains(StjarnaPlugin.PluginGuid))
        .Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n).ToArray();

    public void Dispose()
    {
        if (Plugin) UnityEngine.Object.Destroy(Plugin.gameObject);
        foreach (Component c in new Component[] { Terminal, Grid, Hotbar, Gui })
            UnityEngine.Object.Destroy(c.gameObject);
        UnityEngine.Object.Destroy(World);
        Console.SetOut(_console);
    }
}
