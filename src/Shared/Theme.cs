using System.Text;
using UnityEngine;

namespace BRATAVIK.Shared;

/// <summary>
/// Stjarna's look, and nothing else's.
///
/// It carries its own colours and paints in plain IMGUI from a few generated textures: dark stones behind a hairline brass
/// inlay, with brass kept for emphasis.
///
/// These colours say what the panel looks like and nothing more.
/// </summary>
internal static class Theme
{
    // Stone, from deepest to lit.
    public static readonly Color StoneDeep = Hex("0A0B0D");
    public static readonly Color Stone = Hex("14161A");
    public static readonly Color StoneHi = Hex("1F2329");
    public static readonly Color StoneLit = Hex("2D323A");
    public static readonly Color Carve = Hex("060708"); // recessed fields and insets

    // Brass.
    public static readonly Color Brass = Hex("C9A45C");
    public static readonly Color BrassHi = Hex("F2D9A0");
    public static readonly Color BrassDim = Hex("6B5630");
    public static readonly Color BrassInk = Hex("17110478"); // text set into a filled brass button

    // Type. Cool near-white on warm stone, so the panel reads as one material.
    public static readonly Color TextHi = Hex("F7F4EE");
    public static readonly Color Text = Hex("D8D4CC");
    public static readonly Color Muted = Hex("9FA0A2");
    public static readonly Color Faint = Hex("74767A");

    // Semantic only.
    public static readonly Color Good = Hex("A6C978");
    public static readonly Color Bad = Hex("DD6A57");
    public static readonly Color Warn = Hex("E8B25C");

    // Panel geometry.
    public const float Pad = 30f;
    public const float Inlay = 9f;
    public const float TabH = 46f;
    public const float RowH = 30f;
    public const float FooterH = 44f;

    public static GUIStyle Blank, Wordmark, TabOn, TabOff, Heading, Body, BodyHi, Dim, Small, SmallRight, Mono, MonoDim, MonoEcho,
        Search, Field, FieldText, FieldArea, Console_,
        Link, LinkOn, Chip, ChipOn, Row, Action, ActionKey, Danger,
        Btn, BtnOn, BtnPrimary, BtnDanger, BtnSmall, BtnSmallOn,
        DropItem, TileName, TileNameHot, Glyph, ScrollbarV, ScrollbarThumb, Scroll;

    public static Texture2D Grain;

    /// <summary>The panel's own copy of the skin, set as GUI.skin while the panel draws, so other panels keep theirs.</summary>
    public static GUISkin Skin;

    /// <summary>One pixel, wrapped. Every background in the panel scales it.</summary>
    public static Texture2D Px;

    static bool _built;

    public static void EnsureBuilt()
    {
        // The flag is set before anything is built, so an exception partway through leaves the
        // remaining styles null and later calls do not retry.
        if (_built) return;
        _built = true;

        // Px is white so that Fill can tint it to any colour through GUI.color.
        Px = Solid(Color.white);
        Grain = StoneGrain(128);

        Blank = new GUIStyle();
        Wordmark = Label(26, FontStyle.Bold, TextHi);
        Heading = Label(11, FontStyle.Bold, Brass);
        Body = Label(13, FontStyle.Normal, Text);
        BodyHi = Label(13, FontStyle.Bold, TextHi);
        Dim = Label(13, FontStyle.Normal, Muted);
        Small = Label(11, FontStyle.Normal, Muted);
        // SmallRight is its own style instance, so changing its alignment leaves Small untouched.
        SmallRight = Label(11, FontStyle.Normal, Muted); SmallRight.alignment = TextAnchor.MiddleRight;
        Mono = Label(12, FontStyle.Normal, TextHi);
        MonoDim = Label(12, FontStyle.Normal, Muted);
        MonoEcho = Label(12, FontStyle.Bold, Brass);

        // Tabs and links are ghost text.
        TabOff = Ghost(TabH, 13, FontStyle.Normal, Muted, TextHi);
        TabOn = Ghost(TabH, 13, FontStyle.Bold, BrassHi, BrassHi);
        TabOff.alignment = TextAnchor.MiddleCenter; TabOn.alignment = TextAnchor.MiddleCenter;

        Link = Ghost(30, 13, FontStyle.Normal, Text, BrassHi);
        LinkOn = Ghost(30, 13, FontStyle.Bold, BrassHi, BrassHi);
        Link.alignment = TextAnchor.MiddleCenter; LinkOn.alignment = TextAnchor.MiddleCenter;
        Chip = Ghost(26, 12, FontStyle.Normal, Muted, BrassHi);
        ChipOn = Ghost(26, 12, FontStyle.Bold, Brass, BrassHi);
        Chip.alignment = TextAnchor.MiddleCenter; ChipOn.alignment = TextAnchor.MiddleCenter;
        Row = Ghost(30, 13, FontStyle.Normal, Text, BrassHi);
        Row.alignment = TextAnchor.MiddleLeft; Row.padding = new RectOffset(12, 12, 0, 0);

        // Panel actions: ghost captions in brass, in dark ink, or in the danger tone.
        Action = Ghost(34, 13, FontStyle.Bold, Brass, BrassHi);
        Action.alignment = TextAnchor.MiddleCenter;
        // Dark ink is used for both states because the caption sits on a filled brass plate, where
        // a brighter hover tone would lose contrast.
        ActionKey = Ghost(34, 13, FontStyle.Bold, BrassInk, BrassInk);
        ActionKey.alignment = TextAnchor.MiddleCenter;
        Danger = Ghost(34, 13, FontStyle.Bold, Bad, Hex("FF8B78"));
        Danger.alignment = TextAnchor.MiddleCenter;

        // Primitives are raised stone plates: a vertical gradient and a hairline rim.
        Btn = Plate(34, 4, Hex("1B1F25"), Hex("272D35"), Hex("3B434E"),
            Hex("262D36"), Hex("39424E"), Hex("6E5F3A"),
            Hex("14171C"), Hex("1B2027"), Brass, Text, 13);
        BtnOn = Plate(34, 4, Hex("312B18"), Hex("43391F"), Brass,
            Hex("3B3320"), Hex("4E4227"), BrassHi,
            Hex("2A2515"), Hex("352E1A"), BrassHi, BrassHi, 13);
        BtnPrimary = Plate(34, 4, Hex("A8873A"), Hex("D0A63A"), Hex("F2D9A0"),
            Hex("C09A38"), Hex("EBC97A"), Hex("F7E6BE"),
            Hex("8A6E2C"), Hex("A8873A"), Hex("F2D9A0"), Hex("151003"), 13);
        BtnPrimary.fontStyle = FontStyle.Bold;
        BtnDanger = Plate(34, 4, Hex("5A2621"), Hex("7A332C"), Hex("A8453A"),
            Hex("7A332C"), Hex("9C4239"), Hex("DD6A57"),
            Hex("431B17"), Hex("5A2621"), Hex("DD6A57"), Hex("F3C8C0"), 13);
        BtnDanger.fontStyle = FontStyle.Bold;
        BtnSmall = Plate(26, 3, Hex("1B1F25"), Hex("272D35"), Hex("3B434E"),
            Hex("262D36"), Hex("39424E"), Hex("6E5F3A"),
            Hex("14171C"), Hex("1B2027"), Brass, Text, 12);
        BtnSmallOn = Plate(26, 3, Hex("312B18"), Hex("43391F"), Brass,
            Hex("3B3320"), Hex("4E4227"), BrassHi,
            Hex("2A2515"), Hex("352E1A"), BrassHi, TextHi, 12);
        DropItem = Ghost(28, 13, FontStyle.Normal, Text, BrassHi);
        DropItem.alignment = TextAnchor.MiddleLeft; DropItem.padding = new RectOffset(12, 12, 0, 0);

        // Fields are recessed: the carve tone is darker than the stone behind them.
        Search = new GUIStyle(GUI.skin.textField)
        {
            normal = { background = Solid(Carve), textColor = TextHi },
            hover = { background = Solid(Carve), textColor = TextHi },
            focused = { background = Solid(Carve), textColor = TextHi },
            border = new RectOffset(0, 0, 0, 0),
            padding = new RectOffset(10, 10, 0, 0),
            margin = new RectOffset(0, 0, 0, 0),
            fontSize = 15, fixedHeight = 34, alignment = TextAnchor.MiddleLeft
        };
        // Each derived field copies Search, so the carve backgrounds and zero border carry over
        // and only size, alignment and padding change.
        Field = new GUIStyle(Search) { fontSize = 13, fixedHeight = 26, alignment = TextAnchor.MiddleCenter, padding = new RectOffset(2, 2, 0, 0) };
        FieldText = new GUIStyle(Search) { fontSize = 13, fixedHeight = 26, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(8, 8, 0, 0) };
        FieldArea = new GUIStyle(Search)
        {
            fontSize = 13, fixedHeight = 0, alignment = TextAnchor.UpperLeft,
            padding = new RectOffset(10, 10, 8, 8), wordWrap = true
        };

        // The console ledger: no chrome of its own, so the stone behind shows.
        Console_ = new GUIStyle(Search)
        {
            fontSize = 13, fixedHeight = 0, alignment = TextAnchor.MiddleLeft,
            padding = new RectOffset(4, 4, 0, 0)
        };
        // Text colours are set per state here because the object initializer above only overrides
        // the named members.
        Console_.normal.textColor = TextHi; Console_.focused.textColor = TextHi; Console_.hover.textColor = TextHi;
        // A fully transparent texture rather than a null background, so the skin's own textField
        // chrome does not show through.
        var clear = Solid(new Color(0, 0, 0, 0));
        Console_.normal.background = clear; Console_.focused.background = clear;
        Console_.hover.background = clear; Console_.active.background = clear;

        // Tile captions: a few lines, centred under the glyph.
        TileName = Label(11, FontStyle.Normal, Text); TileName.alignment = TextAnchor.UpperCenter;
        TileName.wordWrap = true; TileName.clipping = TextClipping.Clip;
        TileNameHot = Label(11, FontStyle.Bold, TextHi); TileNameHot.alignment = TextAnchor.UpperCenter;
        TileNameHot.wordWrap = true; TileNameHot.clipping = TextClipping.Clip;
        Glyph = Label(20, FontStyle.Normal, Hex("4A3F33"));
        Glyph.alignment = TextAnchor.MiddleCenter;

        Scroll = new GUIStyle();
        // Low-contrast brass, three pixels wide.
        ScrollbarV = new GUIStyle(GUI.skin.verticalScrollbar)
        {
            normal = { background = Solid(Hex("0A0807")) },
            border = new RectOffset(0, 0, 0, 0),
            fixedWidth = 3f, margin = new RectOffset(10, 0, 0, 0), padding = new RectOffset(0, 0, 0, 0)
        };
        ScrollbarThumb = new GUIStyle(GUI.skin.verticalScrollbarThumb)
        {
            normal = { background = Solid(BrassDim) },
            hover = { background = Solid(Brass) },
            active = { background = Solid(BrassHi) },
            border = new RectOffset(0, 0, 0, 0),
            fixedWidth = 3f, margin = new RectOffset(0, 0, 0, 0), padding = new RectOffset(0, 0, 0, 0)
        };
        // Setting the arrow buttons to none leaves the track as only the three-pixel bar and
        // thumb.
        Skin = Object.Instantiate(GUI.skin);
        Skin.verticalScrollbarUpButton = GUIStyle.none;
        Skin.verticalScrollbarDownButton = GUIStyle.none;
        Skin.horizontalScrollbarLeftButton = GUIStyle.none;
        Skin.horizontalScrollbarRightButton = GUIStyle.none;
        // These assignments change only the panel's copy, so other scroll views keep the shared
        // GUI.skin's bar.
        Skin.verticalScrollbar = ScrollbarV;
        Skin.verticalScrollbarThumb = ScrollbarThumb;

        // The selection highlight is brass at 30% alpha so selected text stays readable over the
        // carve fields.
        Skin.settings.selectionColor = new Color(Brass.r, Brass.g, Brass.b, 0.3f);
        Skin.settings.cursorColor = BrassHi;
    }

    /// <summary>
    /// A raised stone slab: tone, stone grain, a dark fade at each end, the hairline rim, the brass inner inlay, and brass rivets
    /// at its four corners. The rivets sit on the inner inlay's corners, so the panel reads as plate rather than wallpaper.
    /// </summary>
    public static void DrawSlab(Rect r)
    {
        Fill(r, Stone);
        var was = GUI.color;
        // Grain is drawn at 95% opacity over the flat stone fill, so the fill colour still sets
        // the overall tone.
        GUI.color = new Color(1, 1, 1, 0.95f);
        // The texture coordinates are the rect size over the grain size, so the grain tiles at its
        // native pixel size; a 256-wide rect repeats the 128-pixel grain twice.
        GUI.DrawTextureWithTexCoords(r, Grain, new Rect(0, 0, r.width / Grain.width, r.height / Grain.height));
        GUI.color = was;
        // Each fade is 34 pixels tall, so a slab shorter than 68 pixels has its top and bottom
        // fades overlapping.
        FillFade(new Rect(r.x, r.y, r.width, 34), Carve, 0.6f, topDown: true);
        FillFade(new Rect(r.x, r.yMax - 34, r.width, 34), Carve, 0.6f, topDown: false);

        // The hairline rim, with a lit edge above and a shaded one below, so it reads as a raised lip and not a picture frame.
        Outline(r, Hex("000000"), 1f);
        // Lit edges run along the top and left and shaded ones along the bottom and right, which
        // places the light at the upper left.
        Fill(new Rect(r.x + 1, r.y + 1, r.width - 2, 1), new Color(StoneLit.r, StoneLit.g, StoneLit.b, 0.9f));
        Fill(new Rect(r.x + 1, r.y + 1, 1, r.height - 2), new Color(StoneLit.r, StoneLit.g, StoneLit.b, 0.7f));
        Fill(new Rect(r.x + 1, r.yMax - 2, r.width - 2, 1), new Color(0, 0, 0, 0.65f));
        Fill(new Rect(r.xMax - 2, r.y + 1, 1, r.height - 2), new Color(0, 0, 0, 0.5f));

        var inlay = new Rect(r.x + Inlay, r.y + Inlay, r.width - Inlay * 2, r.height - Inlay * 2);
        Outline(inlay, new Color(Brass.r, Brass.g, Brass.b, 0.75f), 1f);
        // A dark line just inside the brass one makes the inlay read as cut into the stone.
        Outline(new Rect(inlay.x + 1, inlay.y + 1, inlay.width - 2, inlay.height - 2), new Color(0, 0, 0, 0.55f), 1f);

        // Rivets are centred on the inlay corners, so each one straddles the brass line.
        Rivet(inlay.x, inlay.y);
        Rivet(inlay.xMax, inlay.y);
        Rivet(inlay.x, inlay.yMax);
        Rivet(inlay.xMax, inlay.yMax);
    }

    /// <summary>A brass bolt head at a point: a little dark backing, a brass dot, a bright glint.</summary>
    static void Rivet(float cx, float cy)
    {
        // A six-pixel head centred on the point, with a one-pixel dark backing that makes the box
        // eight pixels wide.
        var d = new Rect(cx - 3, cy - 3, 6, 6);
        Fill(new Rect(d.x - 1, d.y - 1, d.width + 2, d.height + 2), new Color(0, 0, 0, 0.6f));
        Fill(d, BrassDim);
        Fill(new Rect(d.x, d.y, d.width, 2), Brass);
        Fill(new Rect(d.x + 1, d.y + 1, 2, 2), BrassHi);
    }

    public static void Fill(Rect r, Color c)
    {
        // GUI.color is restored afterwards, because it tints every draw that follows.
        var was = GUI.color;
        GUI.color = c;
        GUI.DrawTexture(r, Px);
        GUI.color = was;
    }

    static void FillFade(Rect r, Color c, float alpha, bool topDown)
    {
        const int steps = 8;
        for (int i = 0; i < steps; i++)
        {
            float t = (float)i / steps;
            // Alpha steps linearly across eight bands; top-down runs from the full alpha to 7/8 of
            // it less, bottom-up from zero up to 7/8 of the alpha.
            float a = alpha * (topDown ? 1 - t : t);
            // Each band is one pixel taller than its share, so rounding of fractional heights
            // cannot leave gaps between bands.
            var band = new Rect(r.x, r.y + r.height / steps * i, r.width, r.height / steps + 1);
            Fill(band, new Color(c.r, c.g, c.b, a));
        }
    }

    public static void Outline(Rect r, Color c, float w)
    {
        // The four strips overlap at the corners, so a translucent colour draws the corner pixels
        // twice and they come out darker.
        Fill(new Rect(r.x, r.y, r.width, w), c);
        Fill(new Rect(r.x, r.yMax - w, r.width, w), c);
        Fill(new Rect(r.x, r.y, w, r.height), c);
        Fill(new Rect(r.xMax - w, r.y, w, r.height), c);
    }

    /// <summary>A thin brass line, one pixel tall, along the top of the rect.</summary>
    public static void Hairline(Rect r, float alpha = 0.28f) => Fill(new Rect(r.x, r.y, r.width, 1), new Color(Brass.r, Brass.g, Brass.b, alpha));

    /// <summary>The seam between two stones.</summary>
    public static void Groove(Rect r)
    {
        Fill(new Rect(r.x, r.y, r.width, 1), Carve);
        Fill(new Rect(r.x, r.y + 1, r.width, 1), new Color(StoneLit.r, StoneLit.g, StoneLit.b, 0.8f));
    }

    /// <summary>Heading text is set in caps with a space between the letters.</summary>
    public static string Spaced(string s)
    {
        // Null and empty strings are returned unchanged.
        if (string.IsNullOrEmpty(s)) return s;
        var b = new StringBuilder(s.Length * 2);
        string up = s.ToUpperInvariant();
        for (int i = 0; i < up.Length; i++)
        {
            b.Append(up[i]).Append(' ');
        }
        // The loop leaves a trailing space after the last letter; TrimEnd drops it, along with any
        // trailing whitespace in the input.
        return b.ToString().TrimEnd();
    }

    // --- style construction ---

    static GUIStyle Label(int size, FontStyle style, Color colour) => new GUIStyle(GUI.skin.label)
    {
        fontSize = size, fontStyle = style,
        normal = { textColor = colour },
        margin = new RectOffset(0, 0, 0, 0), padding = new RectOffset(0, 0, 0, 0),
        alignment = TextAnchor.MiddleLeft, wordWrap = false
    };

    static GUIStyle Ghost(float h, int size, FontStyle style, Color normal, Color hover)
    {
        // Every state gets the same clear texture, so only the text colour tells hover, press and
        // toggled-on apart.
        var clear = Solid(new Color(0, 0, 0, 0));
        return new GUIStyle(GUI.skin.button)
        {
            normal = { background = clear, textColor = normal },
            hover = { background = clear, textColor = hover },
            active = { background = clear, textColor = hover },
            onNormal = { background = clear, textColor = hover },
            onHover = { background = clear, textColor = hover },
            onActive = { background = clear, textColor = hover },
            border = new RectOffset(0, 0, 0, 0), padding = new RectOffset(8, 8, 0, 0),
            margin = new RectOffset(0, 0, 0, 0), fixedHeight = h, fontSize = size,
            fontStyle = style, alignment = TextAnchor.MiddleLeft, wordWrap = false, clipping = TextClipping.Clip
        };
    }

    /// <summary>
    /// A six-state plate: normal, hover, active. IMGUI asks for more states than that, so the other three map onto the active
    /// one; otherwise a toggled-on button falls back to the skin's chrome.
    /// </summary>
    static GUIStyle Plate(int h, int radius, Color nBot, Color nTop, Color nEdge, Color hBot, Color hTop, Color hEdge,
        Color aBot, Color aTop, Color aEdge, Color text, int fontSize)
    {
        // Three textures are made per plate, one for each painted state.
        var normal = PlateTex(h, radius, nBot, nTop, nEdge);
        var hover = PlateTex(h, radius, hBot, hTop, hEdge);
        var active = PlateTex(h, radius, aBot, aTop, aEdge);
        return new GUIStyle(GUI.skin.button)
        {
            normal = { background = normal, textColor = text },
            hover = { background = hover, textColor = text },
            active = { background = active, textColor = text },
            onNormal = { background = active, textColor = text },
            onHover = { background = active, textColor = text },
            onActive = { background = active, textColor = text },
            border = new RectOffset(radius + 3, radius + 3, 0, 0),
            padding = new RectOffset(10, 10, 0, 0), margin = new RectOffset(0, 0, 0, 0),
            fixedHeight = h, fontSize = fontSize, alignment = TextAnchor.MiddleCenter, wordWrap = false, clipping = TextClipping.Clip
        };
    }

    /// <summary>
    /// A stone plate, painted: a vertical gradient clipped to a rounded rectangle with a one-pixel edge, so the corners are anti-
    /// aliased instead of stair-stepped.
    /// </summary>
    static Texture2D PlateTex(int h, int radius, Color bottom, Color top, Color edge)
    {
        // The texture is only as wide as two corners plus eight pixels; the border slicing
        // stretches it to any button width.
        int w = radius * 2 + 8;
        var t = new Texture2D(w, h, TextureFormat.ARGB32, false);
        for (int y = 0; y < h; y++)
        {
            // Rows run bottom-up as Unity texture rows do, so v is 0 at the bottom and 1 at the
            // top row, and a one-pixel plate avoids dividing by zero.
            float v = h <= 1 ? 0f : (float)y / (h - 1);
            var fill = Color.Lerp(bottom, top, v);
            if (y >= h - 1) fill = Color.Lerp(fill, Color.white, 0.12f); // the raised lip on the plate's top edge
            for (int x = 0; x < w; x++)
            {
                float d = Sdf(x, y, w, h, radius);
                // A pixel whose centre lies on the edge is half covered; one a pixel outside is
                // fully clear.
                float cover = Mathf.Clamp01(0.5f - d); // +0.5 of coverage at the 0-SDF boundary
                if (cover <= 0f) { t.SetPixel(x, y, new Color(0, 0, 0, 0)); continue; }
                // The edge colour holds from the boundary inward and gives way to the fill about
                // 1.15 pixels in.
                float edgeCover = Mathf.Clamp01(0.5f - (d + 1.15f));
                var c = Color.Lerp(edge, fill, edgeCover);
                t.SetPixel(x, y, new Color(c.r, c.g, c.b, cover));
            }
        }
        return Finish(t);
    }

    static float Sdf(float x, float y, int w, int h, int radius)
    {
        // The radius is capped at half the smaller side so the corners cannot overlap.
        float r = Mathf.Min(radius, Mathf.Min(w, h) * 0.5f);
        float px = x + 0.5f, py = y + 0.5f;
        // The pixel centre is clamped to the inner rectangle; the distance to that clamped point,
        // minus the radius, is the signed distance to the rounded edge.
        float cx = Mathf.Clamp(px, r, w - r), cy = Mathf.Clamp(py, r, h - r);
        float dx = px - cx, dy = py - cy;
        return Mathf.Sqrt(dx * dx + dy * dy) - r;
    }

    static Color Hex(string hex)
    {
        int R = System.Convert.ToInt32(hex.Substring(0, 2), 16);
        int G = System.Convert.ToInt32(hex.Substring(2, 2), 16);
        int B = System.Convert.ToInt32(hex.Substring(4, 2), 16);
        // Eight digits carry alpha in the last pair, so "17110478" gives 0x78/255, about 0.47; six
        // digits mean fully opaque.
        float a = hex.Length >= 8 ? System.Convert.ToInt32(hex.Substring(6, 2), 16) / 255f : 1f;
        return new Color(R / 255f, G / 255f, B / 255f, a);
    }

    static Texture2D Finish(Texture2D t)
    {
        // HideAndDontSave keeps these generated textures alive across scene loads and out of saved
        // assets.
        t.hideFlags = HideFlags.HideAndDontSave; t.filterMode = FilterMode.Bilinear; t.wrapMode = TextureWrapMode.Repeat; t.Apply();
        return t;
    }

    static Texture2D Solid(Color c)
    {
        var t = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        t.SetPixel(0, 0, c);
        t.wrapMode = TextureWrapMode.Clamp;
        return Finish(t);
    }

    /// <summary>A tileable stone grain, dialled far back: three octaves of noise, lit stone above the midpoint and carve below it.</summary>
    static Texture2D StoneGrain(int size)
    {
        var t = new Texture2D(size, size, TextureFormat.ARGB32, false);
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // Octave weights add to 1, so n stays roughly in 0..1 before it is re-centred.
                float n = Tileable(x, y, size, 8) * 0.5f + Tileable(x, y, size, 19) * 0.32f + Tileable(x, y, size, 43) * 0.18f;
                // This maps n to about -1..1, the sign choosing lit stone or carve.
                n = (n - 0.5f) * 2f;
                float a = Mathf.Abs(n) * 0.55f; // clear at the midpoint, strongest at the extremes
                // Carve pixels get half again as much alpha, so the dark flecks show more than the
                // lit ones.
                Color c = n >= 0 ? new Color(StoneHi.r, StoneHi.g, StoneHi.b, a) : new Color(Carve.r, Carve.g, Carve.b, a * 1.5f);
                t.SetPixel(x, y, c);
            }
        }
        return Finish(t);
    }

    /// <summary>Perlin that wraps over (0,0)-(1,1), giving a texture that repeats cleanly at a wall's edge.</summary>
    static float Tileable(int x, int y, int size, float freq)
    {
        float u = (float)x / size, v = (float)y / size;
        float a = Mathf.PerlinNoise(u * freq, v * freq);
        // Sampling the field shifted by one whole period and blending by position makes the left
        // and right edges, and the top and bottom, match.
        float b = Mathf.PerlinNoise((u - 1) * freq, v * freq);
        float c = Mathf.PerlinNoise(u * freq, (v - 1) * freq);
        float d = Mathf.PerlinNoise((u - 1) * freq, (v - 1) * freq);
        return Mathf.Lerp(Mathf.Lerp(a, b, u), Mathf.Lerp(c, d, u), v);
    }
}
