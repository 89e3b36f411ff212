// The example host: does the game's part, as a player would see it, so the plug-in can be started and used.
//   dotnet run --project example -- [-nographics] 3/4 4/4 1/4 ...   (each item as quality/maximum quality)
// Loads the plug-in through the mod loader, readies the console, draws one frame of the inventory, hotbar and crafting
// list, runs each console line typed, and at the end of input unloads the world and quits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BRATAVIK.Stjarna;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

BaseUnityPlugin plugin = Chainloader.LoadPlugin(typeof(StjarnaPlugin));
var world = new GameObject("ZNet", typeof(ZNet));
Terminal terminal = new GameObject("Console").AddComponent<Terminal>();
terminal.InitTerminal();

// The items go into the 8 by 4 inventory from the top-left cell, so the first eight are on the hotbar too.
var player = new Player();
var items = new List<ItemDrop.ItemData>();
foreach (string arg in args.Where(a => !a.StartsWith("-")))
{
    string[] parts = arg.Split('/');
    var item = new ItemDrop.ItemData { m_quality = int.Parse(parts[0]) };
    item.m_shared.m_maxQuality = int.Parse(parts[1]);
    player.m_inventory.AddItem(item, items.Count % 8, items.Count / 8);
    items.Add(item);
}

// One frame, drawn as the game draws it.
InventoryGrid grid = new GameObject("InventoryGrid").AddComponent<InventoryGrid>();
grid.m_inventory = player.m_inventory;
HotkeyBar hotbar = new GameObject("HotkeyBar").AddComponent<HotkeyBar>();
InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
grid.UpdateGui(player, null);
hotbar.UpdateIcons(player);
foreach (ItemDrop.ItemData item in items) gui.AddRecipeToList(player, new Recipe(), item, true);

for (int i = 0; i < grid.transform.childCount; i++)
{
    Transform slot = grid.transform.GetChild(i);
    var element = slot.GetComponent<InventoryElement>();
    ItemDrop.ItemData item = player.m_inventory.GetItemAt(element.Position.x, element.Position.y);
    if (item != null) Console.WriteLine($"inventory ({element.Position.x},{element.Position.y}) {Of(item)}: {Shows(slot, element.m_quality)}");
}
for (int i = 0; i < hotbar.transform.childCount; i++)
{
    ItemDrop.ItemData item = player.m_inventory.GetItemAt(i, 0);
    if (item != null) Console.WriteLine($"hotbar {i + 1} {Of(item)}: {Shows(hotbar.transform.GetChild(i), null)}");
}
for (int i = 0; i < items.Count; i++)
{
    Transform row = gui.m_recipeListRoot.GetChild(i);
    Console.WriteLine($"crafting row {i + 1} {Of(items[i])}: {Shows(row, row.Find("QualityLevel").GetComponent<TMP_Text>())}");
}

string line;
while ((line = Console.ReadLine()) != null)
    if (line.Trim().Length > 0) terminal.TryRunCommand(line);

Object.Destroy(world);
int holding = Object.FindObjectsByType<Image>(FindObjectsInactive.Include, FindObjectsSortMode.None)
    .Count(image => image.name == "StjarnaPips" && image.sprite != null);
Console.WriteLine($"World unloaded: {holding} star rows still hold a sprite.");
Object.Destroy(plugin.gameObject);
int hidden = Object.FindObjectsByType<TMP_Text>(FindObjectsInactive.Include, FindObjectsSortMode.None)
    .Count(number => number.name is "quality" or "QualityLevel" && !(number.enabled && number.gameObject.activeSelf));
Console.WriteLine($"Quit: {Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Count > 0)} game methods still patched, " +
    $"{hidden} of the game's quality numbers still hidden.");

static string Of(ItemDrop.ItemData item) => item.m_quality + "/" + item.m_shared.m_maxQuality;

// What a slot or row shows: the star row's sprite and width, else the game's number, else nothing.
static string Shows(Transform holder, TMP_Text number)
{
    Transform starRow = holder.Find("StjarnaPips");
    Image stars = starRow != null ? starRow.GetComponent<Image>() : null;
    if (stars != null && stars.enabled && stars.sprite != null)
        return "stars " + stars.sprite.texture.name + ", " +
            ((RectTransform)starRow).sizeDelta.x.ToString("0.#", CultureInfo.InvariantCulture) + " px wide";
    if (number != null && number.enabled && number.gameObject.activeSelf && number.text != "") return "number " + number.text;
    return "nothing";
}
