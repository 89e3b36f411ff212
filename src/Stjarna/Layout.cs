namespace BRATAVIK.Stjarna;

/// <summary>
/// Where the pips sit on a slot, and how they are drawn.
///
/// Everything here is relative to the slot, so the rule holds across slot sizes and interface scale: nothing hard-codes the
/// resolution.
/// </summary>
internal static class Layout
{
    /// <summary>The cell a pip sits in, in pixels.</summary>
    public const int CellPixels = 24;

    /// <summary>The height of the header strip, in pixels.</summary>
    public const int StripHeightPixels = 26;

    /// <summary>Outer radius of a pip, as a fraction of the pip's own size.</summary>
    public const float OuterRadius = 0.78f;

    /// <summary>Inner radius, as a ratio of the outer one.</summary>
    public const float InnerRatio = 0.44f;

    /// <summary>Outline width, in pixels.</summary>
    public const float OutlinePixels = 1.7f;

    /// <summary>The soft dark dip beyond the outline: its width in pixels, and its alpha.</summary>
    public const float DipPixels = 2.6f;
    public const float DipAlpha = 0.55f;

    /// <summary>Hollow pip: fill alpha and overall opacity.</summary>
    public const float HollowFillAlpha = 0.2f;
    public const float HollowOpacity = 0.62f;

    /// <summary>Band of the hollow colour just inside a hollow pip's edge, in pixels.</summary>
    public const float HollowRimPixels = 2.3f;

    /// <summary>Upper-left highlight (-0.13x, +0.15y from the centre, radius 0.3, alpha 0.85).</summary>
    public const float HighlightOffsetX = -0.13f;
    public const float HighlightOffsetY = 0.15f;
    public const float HighlightRadius = 0.3f;
    public const float HighlightAlpha = 0.85f;

    /// <summary>Pip diameter as a fraction of the slot width.</summary>
    public const float PipWidthFraction = 0.22f;

    /// <summary>Six stars at PipWidthFraction overrun the slot; the row caps here.</summary>
    public const float MaxRowWidthFraction = 0.9f;

    /// <summary>The pips sit at the top of the slot, this far down as a fraction of it.</summary>
    public const float TopInsetFraction = 0.055f;

    /// <summary>Stands in until the measured slot width is known.</summary>
    public const float FallbackSlotWidth = 70f;

    /// <summary>Default share of the slot's width, in percent, kept clear on the left for a keybind number.</summary>
    public const float DefaultBindingClearance = 28f;

    /// <summary>The row's right inset as a slot fraction.</summary>
    public const float RightInsetFraction = 0.04f;

    /// <summary>Above this many stars the row gives up and the number shows instead.</summary>
    public const int DefaultMaxPips = 6;

    /// <summary>The size of a row of pips on a slot of the given width, shrunk to fit MaxRowWidthFraction.</summary>
    public static void RowSize(int pips, float slotWidth, out float width, out float height)
    {
        // A count below one is treated as one pip, so the size is never zero or negative.
        if (pips < 1) pips = 1;
        float pip = slotWidth * PipWidthFraction;
        width = pip * pips;
        float max = slotWidth * MaxRowWidthFraction;
        if (width > max)
        {
            // Every pip shrinks by the same factor; on a 70-pixel slot six pips want 92.4 pixels
            // but are capped at 63, so each becomes 10.5.
            pip *= max / width;
            width = max;
        }
        // The row is a twelfth taller than a pip is wide; a 15.4-pixel pip gives a 16.7-pixel
        // row.
        height = pip * (13f / 12f);
    }
}
