/*
 * Checks the rules beneath the jobs. They cover which stars PipsFor chooses, the clamping of
 * hand-edited settings, Layout.RowSize, and the placement done by StjarnaPips.Apply. They also
 * cover the PipSprites cache, StarArt.Row's buffer, Safety's once-per-place logging, the Where
 * switches and the report lines. Most tests build a Host so that settings and log capture exist.
 * The Pips helper makes a bare slot, with or without a keybind number, for placement and clearance
 * checks.
 */
using System;
using System.Text.RegularExpressions;
using BRATAVIK.Stjarna;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Stjarna.Tests;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>
    /// Each row gives quality, maximum, Enabled, ShowQualityOne, ShowHeadroom, and then the
    /// expected result, filled and total. For example, 3 of 4 with headroom off draws 3 of 3. An
    /// item above its maximum, 5 of 4, draws 5 of 5. A 7-of-8 item goes past MaxPips and is not
    /// drawn.
    /// </summary>
    [Theory]
    [InlineData(3, 4, false, false, true, false, 0, 0)] // switched off
    [InlineData(2, 1, true, false, true, false, 0, 0)] // not upgradable
    [InlineData(1, 4, true, false, true, false, 0, 0)] // quality 1, not shown
    [InlineData(1, 4, true, true, true, true, 1, 4)] // quality 1, shown
    [InlineData(3, 4, true, false, false, true, 3, 3)] // headroom off: only the stars it has
    [InlineData(5, 4, true, false, true, true, 5, 5)] // above its maximum: the row widens
    [InlineData(7, 8, true, false, true, false, 0, 0)] // past MaxPips: the number reads better
    public void PipsFor_counts_the_stars_by_the_settings(int quality, int maxQuality, bool enabled, bool showQualityOne,
        bool showHeadroom, bool drawn, int filled, int total)
    {
        using var host = new Host();
        StjarnaPlugin.Enabled.Value = enabled;
        StjarnaPlugin.ShowQualityOne.Value = showQualityOne;
        StjarnaPlugin.ShowHeadroom.Value = showHeadroom;

        // Whenever PipsFor returns false, both out values are 0.
        Assert.Equal(drawn, StjarnaPlugin.PipsFor(Host.Item(quality, maxQuality), out int f, out int t));
        Assert.Equal((filled, total), (f, t));
    }

    [Fact]
    public void With_headroom_off_only_a_fully_upgraded_item_turns_gold_on_every_surface()
    {
        using var host = new Host();
        // With headroom off, a 3-of-4 item is drawn as 3of3 without the max tag, so only the
        // 4-of-4 item turns gold. The loop checks children 0 and 1 of the grid, the hotbar and the
        // recipe list alike.
        StjarnaPlugin.ShowHeadroom.Value = false;
        host.Add(3, 4, 0, 0);
        host.Add(4, 4, 1, 0);
        host.Grid.UpdateGui(host.Player, null);
        host.Hotbar.UpdateIcons(host.Player);
        host.Gui.AddRecipeToList(host.Player, new Recipe(), Host.Item(3, 4), true);
        host.Gui.AddRecipeToList(host.Player, new Recipe(), Host.Item(4, 4), true);

        foreach (Transform list in new[] { host.Grid.transform, host.Hotbar.transform, host.Gui.m_recipeListRoot })
        {
            Assert.Equal("StjarnaPips3of3", Host.Name(Host.Stars(list.GetChild(0))));
            Assert.Equal("StjarnaPips4of4max", Host.Name(Host.Stars(list.GetChild(1))));
        }
    }

    [Fact]
    public void Hand_edited_values_out_of_range_are_clamped()
    {
        using var host = new Host();
        // Scale is kept to 0.5-2 and MaxPips to 2-10. BindingClearance 90 gives 0.6 on a slot with
        // a binding number and 0 on one without, while -10 gives 0.
        StjarnaPlugin.Scale.Value = 5f;
        StjarnaPlugin.MaxPips.Value = 1;
        StjarnaPlugin.BindingClearance.Value = 90f;
        Assert.Equal(2f, StjarnaPlugin.ClampedScale());
        Assert.Equal(2, StjarnaPlugin.ClampedMaxPips());
        Assert.Equal(0.6f, StjarnaPlugin.ClearanceFor(Pips(binding: true)));
        Assert.Equal(0f, StjarnaPlugin.ClearanceFor(Pips(binding: false)));

        StjarnaPlugin.Scale.Value = 0.1f;
        StjarnaPlugin.MaxPips.Value = 40;
        StjarnaPlugin.BindingClearance.Value = -10f;
        Assert.Equal(0.5f, StjarnaPlugin.ClampedScale());
        Assert.Equal(10, StjarnaPlugin.ClampedMaxPips());
        Assert.Equal(0f, StjarnaPlugin.ClearanceFor(Pips(binding: true)));
    }

    /// <summary>
    /// With a 70-unit slot, each pip is 15.4 wide, so two pips are 30.8 wide and 16.683 high. Six
    /// pips would be 92.4 wide, more than 63 (nine tenths of 70), so both sides are scaled by 63 /
    /// 92.4. That turns 16.683 into 11.375.
    /// </summary>
    [Theory]
    [InlineData(6, 63f, 11.375f)] // shrunk to nine tenths of the slot
    [InlineData(2, 30.8f, 16.683f)] // fits as it is
    [InlineData(0, 15.4f, 16.683f)] // fewer than one counts as one
    public void RowSize_shrinks_a_long_row_to_fit(int pips, float width, float height)
    {
        Layout.RowSize(pips, 70f, out float w, out float h);
        Assert.Equal(width, w, 3);
        Assert.Equal(height, h, 3);
    }

    /// <summary>
    /// A 3-of-4 row with default headroom has four pips, 61.6 wide. With a binding number the row
    /// is anchored right, shifted -2.8, and scaled to 44.352, which is 61.6 × 0.72.
    /// </summary>
    [Theory]
    [InlineData(false, 0.5f, 0f, 61.6f)] // centred along the top edge
    [InlineData(true, 1f, -2.8f, 44.352f)] // pushed right of the keybind number, in what is left
    public void A_row_is_centred_or_pushed_right_of_a_keybind_number(bool binding, float anchor, float x, float width)
    {
        using var host = new Host();
        StjarnaPlugin.VerticalOffset.Value = 10f;
        StjarnaPips pips = Pips(binding);

        // Apply takes filled, total, the maximised flag, the slot size and the clearance, and
        // returns true when it drew a row.
        Assert.True(pips.Apply(3, 4, false, 70f, StjarnaPlugin.ClearanceFor(pips)));

        var row = (RectTransform)Host.StarRow(pips.transform).transform;
        Assert.Equal(anchor, row.anchorMin.x);
        Assert.Equal(1f, row.pivot.y);
        Assert.Equal(x, row.anchoredPosition.x, 3);
        Assert.Equal(-10.85f, row.anchoredPosition.y, 3);
        Assert.Equal(width, row.sizeDelta.x, 3);
        // The helper slot is not owned by the Host, so the test destroys it itself.
        Object.Destroy(pips.gameObject);
    }

    [Fact]
    public void PipSprites_reuses_a_sprite_and_rebuilds_a_destroyed_one()
    {
        // Reset runs before and after so cached sprites do not pass between tests.
        PipSprites.Reset();
        Sprite sprite = PipSprites.For(3, 4, false);
        Assert.Same(sprite, PipSprites.For(3, 4, false));
        Assert.NotSame(sprite, PipSprites.For(3, 4, true));
        // Filled is capped at total, so 9 of 4 shares the 4-of-4 sprite. A zero-pip request
        // returns null.
        Assert.Same(PipSprites.For(4, 4, false), PipSprites.For(9, 4, false));
        Assert.Null(PipSprites.For(0, 0, false));

        // After Destroy, the cache must notice the Unity-null entry and build a new sprite instead
        // of returning the dead one.
        Object.Destroy(sprite);
        Sprite rebuilt = PipSprites.For(3, 4, false);
        Assert.True(rebuilt != null);
        Assert.NotSame(sprite, rebuilt);
        PipSprites.Reset();
    }

    [Fact]
    public void StarArt_Row_paints_filled_stars_opaque_and_hollow_ones_dimmer_into_a_big_enough_buffer()
    {
        var palette = new StarArt.Palette
        {
            Filled = new StarArt.Rgb(0.8f, 0.6f, 0.3f),
            Highlight = new StarArt.Rgb(1f, 0.9f, 0.7f),
            Hollow = new StarArt.Rgb(0.4f, 0.3f, 0.2f),
            Outline = new StarArt.Rgb(0f, 0f, 0f)
        };
        int width = StarArt.StripWidth(2);
        // The buffer is one float longer than width × height × RGBA. The sentinel 7 at the end
        // shows Row writes nothing past its strip.
        float[] rgba = new float[width * StarArt.StripHeight() * 4 + 1];
        rgba[^1] = 7f;

        StarArt.Row(1, 2, palette, rgba);

        // Pixels are stored row by row as four floats, with alpha at offset 3 of each pixel.
        float Alpha(int x, int y) => rgba[(y * width + x) * 4 + 3];
        Assert.Equal(1f, Alpha(12, 13), 3);
        Assert.InRange(Alpha(36, 13), 0.1f, 0.9f);
        Assert.Equal(0f, Alpha(0, 0));
        Assert.Equal(7f, rgba[^1]);
        // A three-star strip does not fit a buffer sized for two, so Row throws ArgumentException.
        // A null buffer throws ArgumentNullException.
        Assert.Throws<ArgumentException>(() => StarArt.Row(1, 3, palette, rgba));
        Assert.Throws<ArgumentNullException>(() => StarArt.Row(1, 2, palette, null));
    }

    [Fact]
    public void Safety_reports_each_place_once()
    {
        using var host = new Host();
        // A fresh GUID gives a place that no earlier test has reported, so the once-only rule
        // cannot hide the first message.
        string where = "test " + Guid.NewGuid();

        Safety.Failed(where, new InvalidOperationException("first failure"));
        Safety.Failed(where, new InvalidOperationException("second failure"));
        // The warning still appears although Failed already used this place, so errors and
        // warnings are counted apart.
        Safety.Warn(where, "warned once");
        Safety.Warn(where, "warned twice");

        string log = host.Out.ToString();
        Assert.Single(Regex.Matches(log, Regex.Escape("[Error:Stjarna] Stjarna: " + where + " threw")));
        Assert.Contains("first failure", log);
        Assert.DoesNotContain("second failure", log);
        Assert.Contains("[Warning:Stjarna] Stjarna: warned once", log);
        Assert.DoesNotContain("warned twice", log);
    }

    [Fact]
    public void Each_where_switch_turned_off_leaves_its_surface_to_the_game()
    {
        using var host = new Host();
        host.Add(3, 4, 0, 0);
        host.Grid.UpdateGui(host.Player, null);
        host.Hotbar.UpdateIcons(host.Player);
        // The switches are turned off after stars were drawn. The next refresh must then remove
        // them and give the label back to the game, while a recipe added afterwards keeps its
        // label.
        StjarnaPlugin.Inventory.Value = false;
        StjarnaPlugin.Hotbar.Value = false;
        StjarnaPlugin.CraftingList.Value = false;

        host.Grid.UpdateGui(host.Player, null);
        host.Hotbar.UpdateIcons(host.Player);
        host.Gui.AddRecipeToList(host.Player, new Recipe(), Host.Item(3, 4), true);

        Assert.Null(Host.Stars(host.Slot(0, 0)));
        Assert.True(host.Slot(0, 0).GetComponent<InventoryElement>().m_quality.enabled);
        Assert.Null(Host.Stars(host.Hotbar.transform.GetChild(0)));
        Assert.True(host.Gui.m_recipeListRoot.GetChild(0).Find("QualityLevel").gameObject.activeSelf);
    }

    [Theory]
    [InlineData(false, true, "  Off. The game is showing its own quality number.")]
    [InlineData(true, false, "  Drawing on: nothing - every Where setting is off")]
    public void The_report_says_when_nothing_is_drawn(bool enabled, bool where, string line)
    {
        using var host = new Host();
        StjarnaPlugin.Enabled.Value = enabled;
        // Each case turns one condition off: the master Enabled switch, or all three Where
        // switches at once.
        StjarnaPlugin.Inventory.Value = StjarnaPlugin.Hotbar.Value = StjarnaPlugin.CraftingList.Value = where;

        host.Terminal.TryRunCommand("stjarna");

        Assert.Contains(line, host.Out.ToString());
    }

    /// <summary>
    /// Makes a slot with a RectTransform. With binding set, it also gets a child named binding
    /// whose TMP_Text shows 1, which ClearanceFor treats as a keybind number. The caller must
    /// destroy the returned slot.
    /// </summary>
    static StjarnaPips Pips(bool binding)
    {
        var slot = new GameObject("slot", typeof(RectTransform));
        if (binding)
        {
            var number = new GameObject("binding", typeof(RectTransform), typeof(TMP_Text));
            number.transform.SetParent(slot.transform, false);
            number.GetComponent<TMP_Text>().text = "1";
        }
        return slot.AddComponent<StjarnaPips>();
    }
}
