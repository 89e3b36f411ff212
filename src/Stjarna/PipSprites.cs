/*
 * Builds and caches the star-row sprites that StjarnaPips shows on slots and recipe rows. For
 * clamps the counts, looks the row up by a packed integer key and calls Build only on a miss, so
 * each distinct row costs one texture until a reset. Reset destroys every cached texture and
 * sprite. Rebuild also makes every StjarnaPips drop its sprite reference, so none keeps pointing
 * at a destroyed one.
 */
using System.Collections.Generic;
using BRATAVIK.Shared;
using UnityEngine;

namespace BRATAVIK.Stjarna
{
    /// <summary>
    /// One sprite per filled count, total and tone, built on first use and kept until reset.
    /// </summary>
    internal static class PipSprites
    {
        private static readonly Dictionary<int, Sprite> Cache = new Dictionary<int, Sprite>();

        public static Sprite For(int filled, int total, bool maxed)
        {
            if (total < 1) return null;
            if (filled < 0) filled = 0;
            if (filled > total) filled = total;

            int key = Key(filled, total, maxed);
            // The != null test uses Unity's object equality, so an entry whose sprite was
            // destroyed elsewhere counts as a miss and is built again.
            if (Cache.TryGetValue(key, out Sprite cached) && cached != null) return cached;

            Sprite sprite = Build(filled, total, maxed);
            Cache[key] = sprite;
            return sprite;
        }

        private static int Key(int filled, int total, bool maxed)
        {
            // Bit 0 holds the tone, bits 1 to 5 the filled count and the higher bits the total.
            // Filled is clamped to total above, so keys stay distinct while total is at most 31.
            // For 3 of 5, not maxed: 320 | 6 | 0 = 326.
            return total << 6 | filled << 1 | (maxed ? 1 : 0);
        }

        private static Sprite Build(int filled, int total, bool maxed)
        {
            int width = StarArt.StripWidth(total);
            int height = StarArt.StripHeight();
            // Four floats per pixel, red, green, blue and alpha, which StarArt.Row fills.
            float[] px = new float[width * height * 4];
            StarArt.Row(filled, total, maxed ? MaxedPalette() : NormalPalette(), px);

            Texture2D tex = new Texture2D(width, height, TextureFormat.ARGB32, true);
            tex.name = "StjarnaPips" + filled + "of" + total + (maxed ? "max" : "");
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            // Kept out of the hierarchy, out of scene saving and out of unused-asset unloading, so
            // only Reset ends its life.
            tex.hideFlags = HideFlags.HideAndDontSave;

            // The buffer's rows run the other way up from the texture's.
            Color[] colours = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                // Buffer row height-1-y becomes texture row y, because SetPixels fills from the
                // bottom row up.
                int src = (height - 1 - y) * width;
                int dst = y * width;
                for (int x = 0; x < width; x++)
                {
                    int i = (src + x) * 4;
                    colours[dst + x] = new Color(px[i], px[i + 1], px[i + 2], px[i + 3]);
                }
            }
            tex.SetPixels(colours);
            // Passing true also rebuilds the mipmaps the texture was created with.
            tex.Apply(true);

            Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, width, height),
                new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect);
            sprite.hideFlags = HideFlags.HideAndDontSave;
            return sprite;
        }

        private static StarArt.Palette NormalPalette()
        {
            return new StarArt.Palette
            {
                Filled = Rgb(Theme.Brass),
                Highlight = Rgb(Theme.BrassHi),
                Hollow = Rgb(Theme.BrassDim),
                Outline = Rgb(Theme.Carve)
            };
        }

        private static StarArt.Palette MaxedPalette()
        {
            return new StarArt.Palette
            {
                Filled = new StarArt.Rgb(1f, 0.761f, 0.29f),
                Highlight = new StarArt.Rgb(1f, 0.929f, 0.745f),
                Hollow = Rgb(Theme.BrassDim),
                Outline = Rgb(Theme.Carve)
            };
        }

        private static StarArt.Rgb Rgb(Color c)
        {
            return new StarArt.Rgb(c.r, c.g, c.b);
        }

        public static void Reset()
        {
            foreach (Sprite sprite in Cache.Values)
            {
                if (sprite == null) continue;
                if (sprite.texture != null) Object.Destroy(sprite.texture);
                Object.Destroy(sprite);
            }
            Cache.Clear();
        }

        /// <summary>
        /// Drops every sprite and makes every row, shown or hidden, rebuild on its next pass.
        /// </summary>
        public static void Rebuild()
        {
            Reset();
            foreach (StjarnaPips pips in Object.FindObjectsByType<StjarnaPips>(
                         FindObjectsInactive.Include, FindObjectsSortMode.None))
                pips.Forget();
        }
    }
}
