using System;
using System.Collections.Generic;
using UnityEngine;

namespace SolraRo
{
    /// <summary>
    /// Icons derived from game icons, matching whatever art the game uses now.
    /// </summary>
    internal static class IconArt
    {
        /// <summary>
        /// The Raise Ground icon with its mound turned upside down.
        /// Returns null when the source icon has no separate mound.
        /// </summary>
        public static Sprite MakeLowerIcon(Sprite raise)
        {
            if (!raise || !raise.texture)
            {
                return null;
            }

            try
            {
                Color32[] pixels = ReadPixels(raise, out int width, out int height);

                // The mound and the ground are separate fragments, and they sit
                // top and bottom of the icon, so they separate into bands.
                var bands = new List<(int Bottom, int Top)>();
                int bandStart = -1;
                // Runs one row past the top, so a band that reaches the top edge still closes.
                for (int y = 0; y <= height; y++)
                {
                    bool row = false;
                    if (y < height)
                    {
                        for (int x = 0; x < width && !row; x++)
                        {
                            // A pixel counts only with alpha above 10, so faint edge pixels do not
                            // join or bridge bands.
                            row = pixels[y * width + x].a > 10;
                        }
                    }

                    if (row && bandStart < 0)
                    {
                        bandStart = y;
                    }
                    else if (!row && bandStart >= 0)
                    {
                        bands.Add((bandStart, y - 1));
                        bandStart = -1;
                    }
                }

                if (bands.Count < 2)
                {
                    return null;
                }

                // The mound is the smaller fragment and stands above the ground;
                // without that shape there is nothing to turn over.
                var mound = bands[bands.Count - 1];
                int moundHeight = mound.Top - mound.Bottom + 1;
                int spread = mound.Top - bands[0].Bottom + 1;
                // Example: mound rows 40–55 (16 high) and ground from row 5 give a spread of 51.
                // Since 16 ≤ 30.6 the icon is turned. A mound under 4 rows is rejected.
                if (moundHeight < 4 || moundHeight > spread * 0.6f)
                {
                    return null;
                }

                // The new icon is the old one with the mound turned upside down:
                // read the same source rows going the other way.
                Color32[] turned = (Color32[])pixels.Clone();
                for (int y = mound.Bottom; y <= mound.Top; y++)
                {
                    // Row y takes source row Bottom + Top − y, so in band 40–55 row 40 takes row
                    // 55.
                    int source = mound.Bottom + mound.Top - y;
                    Array.Copy(pixels, source * width, turned, y * width, width);
                }

                var result = new Texture2D(width, height, TextureFormat.RGBA32, false);
                result.name = "VUH_LowerGround";
                result.filterMode = raise.texture.filterMode;
                result.wrapMode = TextureWrapMode.Clamp;
                result.SetPixels32(turned);
                // The second argument drops the CPU copy of the pixels; this texture cannot be
                // read back afterwards.
                result.Apply(false, true);

                var lowerIcon = Sprite.Create(result, new Rect(0f, 0f, width, height),
                    new Vector2(0.5f, 0.5f), raise.pixelsPerUnit);
                lowerIcon.name = "VUH_LowerGround";
                return lowerIcon;
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogWarning("Could not make the Lower Ground icon from the game's Raise Ground icon: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The sprite's pixels, read back through a render texture so that
        /// textures that are not readable work too.
        /// </summary>
        public static Color32[] ReadPixels(Sprite sprite, out int width, out int height)
        {
            Rect rect = sprite.textureRect;
            Texture2D source = sprite.texture;
            width = Mathf.RoundToInt(rect.width);
            height = Mathf.RoundToInt(rect.height);

            RenderTexture target = RenderTexture.GetTemporary(
                source.width, source.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            // The active render texture is restored in the finally, so later rendering does not
            // target the temporary one.
            RenderTexture previous = RenderTexture.active;
            try
            {
                Graphics.Blit(source, target);
                RenderTexture.active = target;

                // Read only the sprite's own rectangle.
                var readback = new Texture2D(width, height, TextureFormat.RGBA32, false);
                // The blit covers the whole source texture; only the sprite's rectangle is read
                // from it.
                readback.ReadPixels(new Rect(rect.x, rect.y, width, height), 0, 0);
                readback.Apply();
                Color32[] pixels = readback.GetPixels32();
                // Only the pixel array is kept; the readback texture is destroyed at once.
                UnityEngine.Object.Destroy(readback);
                return pixels;
            }
            finally
            {
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(target);
            }
        }
    }
}
