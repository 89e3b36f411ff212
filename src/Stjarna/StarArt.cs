using System;

namespace BRATAVIK.Stjarna;

/// <summary>
/// Procedural star artwork: a strip of pips and a four-star icon, written into straight RGBA float buffers. No engine types are
/// used, only plain arrays.
/// </summary>
internal static class StarArt
{
    /// <summary>Straight RGB colour, 0..1.</summary>
    internal struct Rgb
    {
        public float R, G, B;

        public Rgb(float r, float g, float b)
        {
            R = r;
            G = g;
            B = b;
        }
    }

    /// <summary>
    /// The colours of a star: the fill and specular highlight of a full star, the hollow colour of an empty one, and the outline
    /// both share.
    /// </summary>
    internal struct Palette
    {
        public Rgb Filled;
        public Rgb Highlight;
        public Rgb Hollow;
        public Rgb Outline;
    }

    // Each pip takes a 24px cell; the strip is 26px high.
    public static int StripWidth(int total)
    {
        // Zero or negative totals still produce one cell, matching the clamp in Row.
        if (total < 1) total = 1;
        return total * Layout.CellPixels;
    }

    public static int StripHeight() => Layout.StripHeightPixels;

    /// <summary>
    /// Writes a pip strip: <paramref name="total"/> cells of 24px, left to right, with the star centred in its own cell. The first
    /// <paramref name="filled"/> stars are full, the rest hollow.
    /// </summary>
    public static void Row(int filled, int total, Palette palette, float[] rgba)
    {
        if (rgba == null) throw new ArgumentNullException(nameof(rgba));
        if (total < 1) total = 1;
        if (filled < 0) filled = 0;
        if (filled > total) filled = total;

        int width = StripWidth(total);
        int height = StripHeight();
        // For example, 5 pips give 120 x 26 pixels, which is 12480 floats.
        int needed = width * height * 4;
        if (rgba.Length < needed)
            throw new ArgumentException("buffer is " + rgba.Length + " floats, need " + needed + " for " + total + " pips", nameof(rgba));
        // Only the first `needed` floats are cleared and painted. Any tail past them in a larger
        // buffer is left as it was.
        Array.Clear(rgba, 0, needed);

        for (int i = 0; i < total; i++)
            Pip(rgba, width, height, i, i < filled, palette);
    }

    // One star, painted into the columns of cell <paramref name="index"/> plus a margin wide enough for the outline dip.
    private static void Pip(float[] rgba, int width, int height, int index, bool isFilled, Palette palette)
    {
        const float cell = Layout.CellPixels;
        const float centreX = cell * 0.5f;
        float centre = index * cell + centreX;
        // The star is centred vertically in the 26px strip, so y = 0 lies at row 13.
        float ySpan = height * 0.5f;
        // Outer is 12 * 0.78 = 9.36px and inner is 9.36 * 0.44 ≈ 4.12px, which leaves room inside
        // the 24px cell for the outline and feather.
        const float outer = centreX * Layout.OuterRadius;
        const float inner = outer * Layout.InnerRatio;

        const float filledOutline = Layout.OutlinePixels;
        const float feather = Layout.DipPixels;
        const float hollowRim = Layout.HollowRimPixels; // width of the hollow colour's band just inside the edge

        const float outlineAlpha = Layout.DipAlpha;

        // Hollow pips are drawn dimmer than full ones.
        float pipAlpha = isFilled ? 1f : Layout.HollowOpacity;

        float reach = filledOutline + feather; // farthest the outline dip extends past the star
        // The reach is 1.7 + 2.6 = 4.3, rounded up to 5, plus 2 spare pixels, so 7 columns on each
        // side of the cell. The dip can therefore spill into neighbouring cells, and later pips
        // are composited over earlier ones there.
        int xFrom = Math.Max(0, (int)(index * cell) - (int)Math.Ceiling(reach) - 2);
        int xTo = Math.Min(width - 1, (int)((index + 1) * cell) + (int)Math.Ceiling(reach) + 2);

        for (int row = 0; row < height; row++)
        {
            // Pixel centres, measured upward from the middle of the strip.
            float y = ySpan - (row + 0.5f);
            for (int x = xFrom; x <= xTo; x++)
            {
                float dx = x + 0.5f - centre;
                float d = StarSdf(dx, y, outer, inner);

                // A soft dark dip: full strength up to the outline's outer edge, fading to nothing over `feather` pixels beyond it.
                float soft = (d - filledOutline) / feather;
                if (soft < 0f) soft = 0f;
                if (soft > 1f) soft = 1f;
                float dipAlpha = outlineAlpha * (1f - soft);

                float coverage = Coverage(d);                       // star vs background
                // This is the ring between the star edge and 1.7px outside it. The clamp below
                // removes negatives where both coverages saturate.
                float outlineCoverage = Coverage(d - filledOutline) - coverage; // outline vs everything else
                if (outlineCoverage < 0f) outlineCoverage = 0f;

                int offset = (row * width + x) * 4;

                // Outline first, so the fill's edge is drawn over whatever the ring left at its inner rim.
                if (dipAlpha > 0f) Over(rgba, offset, palette.Outline, dipAlpha * pipAlpha);
                if (outlineCoverage > 0f) Over(rgba, offset, palette.Outline, outlineCoverage * pipAlpha);
                if (coverage <= 0f) continue;

                if (isFilled)
                {
                    Over(rgba, offset, palette.Filled, coverage);

                    // One sharp specular dot, offset up-left.
                    float hx = dx - (Layout.HighlightOffsetX * cell);
                    float hy = y - (Layout.HighlightOffsetY * cell);
                    float specular = Coverage((float)Math.Sqrt(hx * hx + hy * hy) - Layout.HighlightRadius * cell);
                    float highlight = specular * coverage * Layout.HighlightAlpha;
                    if (highlight > 0f) Over(rgba, offset, palette.Highlight, highlight);
                }
                else
                {
                    // Hollow: a faint outline-coloured wash over the star, then the hollow colour in a band just inside the edge.
                    Over(rgba, offset, palette.Outline, coverage * Layout.HollowFillAlpha * pipAlpha);

                    // Coverage minus the coverage of the star shrunk by 2.3px leaves only a band
                    // just inside the edge, so the centre keeps only the faint wash.
                    float hollowRing = coverage - Coverage(d + hollowRim);
                    if (hollowRing > 0f) Over(rgba, offset, palette.Hollow, hollowRing * pipAlpha);
                }
            }
        }
    }

    /// <summary>
    /// Four stars in a row, the first three full and the last hollow, centred in a square icon over the given background. The
    /// pip proportions are scaled to the icon so both draw the same star.
    /// </summary>
    public static void Icon(int size, Palette palette, Rgb background, float[] rgba)
    {
        if (rgba == null) throw new ArgumentNullException(nameof(rgba));
        // No check is made on size. A size of zero or less makes `needed` zero or negative, and
        // nothing is drawn.
        int needed = size * size * 4;
        if (rgba.Length < needed) throw new ArgumentException("icon buffer too small", nameof(rgba));

        // The icon is opaque, unlike the strip, which starts fully transparent.
        for (int i = 0; i < size * size; i++)
        {
            int o = i * 4;
            rgba[o] = background.R;
            rgba[o + 1] = background.G;
            rgba[o + 2] = background.B;
            rgba[o + 3] = 1f;
        }

        // For size 64, cell = 14.4, the row is 57.6 wide, left = 3.2 and the outline scale is 14.4
        // / 24 = 0.6, so the outline is 1.02px and the feather 1.56px.
        float cell = size * 0.225f;
        float rowWidth = 4f * cell;
        float left = (size - rowWidth) * 0.5f;
        // The row sits slightly above the middle, at 0.47 of the height.
        float yCenter = size * 0.47f;
        float radius = cell * 0.5f;
        float outer = radius * Layout.OuterRadius;
        float inner = outer * Layout.InnerRatio;
        float unitOutline = cell / Layout.CellPixels;
        float outWidth = Layout.OutlinePixels * unitOutline;
        float feather = Layout.DipPixels * unitOutline;
        float hollowRim = Layout.HollowRimPixels * unitOutline;

        for (int row = 0; row < size; row++)
        {
            float y = yCenter - (row + 0.5f);
            for (int x = 0; x < size; x++)
            {
                // Every pixel tests all four stars. Where their margins overlap, later stars are
                // composited over earlier ones.
                for (int seg = 0; seg < 4; seg++)
                {
                    float centre = left + seg * cell + radius;
                    float dx = x + 0.5f - centre;
                    // Skips stars whose horizontal reach cannot touch this pixel. Skipping them
                    // here saves evaluating the distance field.
                    if (dx < -radius - feather - outWidth || dx > radius + feather + outWidth) continue;
                    float d = StarSdf(dx, y, outer, inner);

                    float soft = (d - outWidth) / feather;
                    if (soft < 0f) soft = 0f;
                    if (soft > 1f) soft = 1f;
                    float dipAlpha = Layout.DipAlpha * (1f - soft);

                    float coverage = Coverage(d);
                    float outlineCoverage = Coverage(d - outWidth) - coverage;
                    if (outlineCoverage < 0f) outlineCoverage = 0f;
                    int offset = (row * size + x) * 4;

                    // The hollow last star is drawn dimmer, as on the pips.
                    float starAlpha = seg < 3 ? 1f : Layout.HollowOpacity;
                    if (dipAlpha > 0f) Over(rgba, offset, palette.Outline, dipAlpha * starAlpha);
                    if (outlineCoverage > 0f) Over(rgba, offset, palette.Outline, outlineCoverage * starAlpha);
                    if (coverage <= 0f) continue;

                    if (seg < 3)
                    {
                        Over(rgba, offset, palette.Filled, coverage);

                        float hx = dx - (Layout.HighlightOffsetX * cell);
                        float hy = y - (Layout.HighlightOffsetY * cell);
                        float specular = Coverage((float)Math.Sqrt(hx * hx + hy * hy) - Layout.HighlightRadius * cell);
                        float highlight = specular * coverage * Layout.HighlightAlpha;
                        if (highlight > 0f) Over(rgba, offset, palette.Highlight, highlight);
                    }
                    else
                    {
                        Over(rgba, offset, palette.Outline, coverage * Layout.HollowFillAlpha * starAlpha);
                        float hollowRing = coverage - Coverage(d + hollowRim);
                        if (hollowRing > 0f) Over(rgba, offset, palette.Hollow, hollowRing * starAlpha);
                    }
                }
            }
        }
    }

    // Signed distance to a 10-point star: positive outside, negative inside. The star is the 10-gon alternating `outer` and
    // `inner` vertices starting at straight up. The distance is the smallest over all edges, and the parity of edge crossings
    // of a ray cast toward +x from the point decides the sign.
    public static float StarSdf(float x, float y, float outer, float inner)
    {
        const float step = (float)(Math.PI * 2.0 / 10.0);
        float best = float.MaxValue;
        bool insideOdd = false;

        // The first vertex is kept in firstX/firstY so the final Edge call can close the outline
        // back to it.
        float lastX = 0f, lastY = outer; // closed at index 0, hence 10 edges, not 9
        float firstX = lastX, firstY = lastY;
        for (int i = 1; i < 10; i++)
        {
            // Even indices are outer points and odd ones inner, so index 0 at straight up is an
            // outer point.
            float radius = (i % 2 == 0) ? outer : inner;
            float angle = i * step;
            float vx = radius * (float)Math.Sin(angle);
            float vy = radius * (float)Math.Cos(angle);
            Edge(x, y, lastX, lastY, vx, vy, ref best, ref insideOdd);
            lastX = vx;
            lastY = vy;
        }
        Edge(x, y, lastX, lastY, firstX, firstY, ref best, ref insideOdd);
        // Squared distances are compared throughout and a single square root is taken at the end.
        float distance = (float)Math.Sqrt(best);
        return insideOdd ? -distance : distance;
    }

    private static void Edge(float px, float py, float ax, float ay, float bx, float by, ref float best, ref bool insideOdd)
    {
        float ex = bx - ax, ey = by - ay;
        float lenSq = ex * ex + ey * ey;
        // Projects the point onto the segment, clamped to 0..1 so the nearest point stays between
        // the endpoints. A zero-length edge falls back to its start.
        float t = lenSq > 0f ? ((px - ax) * ex + (py - ay) * ey) / lenSq : 0f;
        if (t < 0f) t = 0f;
        if (t > 1f) t = 1f;
        float cx = px - ax - ex * t, cy = py - ay - ey * t;
        float d2 = cx * cx + cy * cy;
        if (d2 < best) best = d2;

        // Half-open on the upper endpoint so a horizontal ray through a shared vertex is counted once.
        if ((ay > py) != (by > py) && px < ax + (py - ay) / (by - ay) * ex) insideOdd = !insideOdd;
    }

    // 1 inside by half a pixel, 0 outside by half a pixel: the half-pixel ramp that antialiases every edge.
    private static float Coverage(float d)
    {
        // The ramp is linear: d = 0 (exactly on the edge) gives 0.5, and d = -0.25 gives 0.75.
        float c = 0.5f - d;
        if (c <= 0f) return 0f;
        if (c >= 1f) return 1f;
        return c;
    }

    private static void Over(float[] rgba, int offset, Rgb colour, float alpha)
    {
        if (alpha <= 0f) return;
        // Alpha is capped at 1 so outA cannot exceed 1.
        if (alpha > 1f) alpha = 1f;
        float dstA = rgba[offset + 3];
        // Straight-alpha "over": the colours are weighted by their alphas and divided back by the
        // result alpha, so the buffer never holds premultiplied values.
        float outA = alpha + dstA * (1f - alpha);
        if (outA <= 0f) { rgba[offset] = rgba[offset + 1] = rgba[offset + 2] = rgba[offset + 3] = 0f; return; }
        float invA = 1f - alpha;
        rgba[offset] = (colour.R * alpha + rgba[offset] * dstA * invA) / outA;
        rgba[offset + 1] = (colour.G * alpha + rgba[offset + 1] * dstA * invA) / outA;
        rgba[offset + 2] = (colour.B * alpha + rgba[offset + 2] * dstA * invA) / outA;
        rgba[offset + 3] = outA;
    }
}
