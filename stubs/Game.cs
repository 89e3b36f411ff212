// A plain stand-in for the game that the plug-in patches, written from the plug-in's calls and hooks. It is not the game's
// code: its inventory, hotbar, crafting list and console build bare slots, rows and labels, show the quality as the game's
// number does, and draw nothing. Every method the plug-in patches is kept from inlining, so no call bypasses a patch.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public struct Vector2i
{
    public int x, y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_quality = 1;
        public Vector2i m_gridPos;

        public class SharedData
        {
            public int m_maxQuality = 1;
        }
    }
}

public class Recipe { }

public class Player
{
    public Inventory m_inventory = new Inventory(8, 4);
}

public class Inventory
{
    public readonly int m_width, m_height;
    readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(int width, int height)
    {
        m_width = width;
        m_height = height;
    }

    public void AddItem(ItemDrop.ItemData item, int x, int y)
    {
        item.m_gridPos = new Vector2i(x, y);
        m_inventory.Add(item);
    }

    public void RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
}

public class InventoryElement : MonoBehaviour
{
    public bool m_used;
    public Vector2i Position;
    public TMP_Text m_quality;
}

public class InventoryGrid : MonoBehaviour
{
    public float m_elementSpace = 70f;
    public Inventory m_inventory;
    List<InventoryElement> m_elements = new List<InventoryElement>();

    // Builds a slot per cell the first time; every time, marks the used slots and writes their quality as a number.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        if (m_elements.Count == 0)
        {
            for (int y = 0; y < m_inventory.m_height; y++)
                for (int x = 0; x < m_inventory.m_width; x++)
                {
                    GameObject slot = Ui.Node("slot", transform, 64f, 64f);
                    InventoryElement element = slot.AddComponent<InventoryElement>();
                    element.Position = new Vector2i(x, y);
                    element.m_quality = Ui.Label("quality", slot.transform, 20f);
                    if (y == 0) Ui.Label("binding", slot.transform, 20f).text = (x + 1).ToString();
                    m_elements.Add(element);
                }
        }

        foreach (InventoryElement element in m_elements)
        {
            ItemDrop.ItemData item = m_inventory.GetItemAt(element.Position.x, element.Position.y);
            element.m_used = item != null;
            element.m_quality.text = item != null ? item.m_quality.ToString() : "";
        }
    }
}

public class HotkeyBar : MonoBehaviour
{
    public float m_elementSpace = 70f;
    List<ElementData> m_elements = new List<ElementData>();
    List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();

    class ElementData
    {
        public GameObject m_go;
    }

    // Builds eight cells the first time; every time, takes the items in the top row of the player's inventory.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateIcons(Player player)
    {
        if (m_elements.Count == 0)
        {
            for (int i = 0; i < 8; i++)
            {
                GameObject cell = Ui.Node("cell", transform, 64f, 64f);
                Ui.Label("binding", cell.transform, 20f).text = (i + 1).ToString();
                m_elements.Add(new ElementData { m_go = cell });
            }
        }

        m_items.Clear();
        for (int x = 0; x < m_elements.Count; x++)
        {
            ItemDrop.ItemData item = player.m_inventory.GetItemAt(x, 0);
            if (item != null) m_items.Add(item);
        }
    }
}

public class InventoryGui : MonoBehaviour
{
    public RectTransform m_recipeListRoot;

    void Awake() => m_recipeListRoot = (RectTransform)Ui.Node("RecipeList", transform, 300f, 600f).transform;

    // Adds a row, with the item's quality as a number, as the last child of the list.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddRecipeToList(Player player, Recipe recipe, ItemDrop.ItemData item, bool canCraft)
    {
        GameObject row = Ui.Node("RecipeElement", m_recipeListRoot, 300f, 32f);
        Ui.Label("QualityLevel", row.transform, 18f).text = item.m_quality.ToString();
    }
}

public class ZNet : MonoBehaviour
{
    // Runs when the world unloads and the network object is destroyed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnDestroy() { }
}

public class ConsoleEventArgs
{
    public Terminal Context;
}

public class Terminal : MonoBehaviour
{
    static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();

    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public class ConsoleCommand
    {
        internal readonly ConsoleEvent m_action;

        public ConsoleCommand(string command, string description, ConsoleEvent action)
        {
            m_action = action;
            commands[command] = this;
        }
    }

    // Readies the console; the game registers its own commands here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitTerminal() { }

    public void AddString(string text) => Console.WriteLine(text);

    // Runs the command that a typed line's first word names.
    public void TryRunCommand(string line)
    {
        string word = line.Trim().Split(' ')[0];
        if (commands.TryGetValue(word, out ConsoleCommand command)) command.m_action(new ConsoleEventArgs { Context = this });
        else AddString("Unknown command: " + word);
    }
}

static class Ui
{
    public static GameObject Node(string name, Transform parent, float width, float height)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(width, height);
        return go;
    }

    public static TMP_Text Label(string name, Transform parent, float height) =>
        Node(name, parent, 30f, height).AddComponent<TMP_Text>();
}
