using UnityEngine;

namespace Utils
{
    public static class TextureEx
    {
        /// <summary>
        /// Rescales the texture in place to the given size, each new pixel mixed from the four
        /// nearest source pixels.
        /// </summary>
        public static void Bilinear(this Texture2D tex, int newWidth, int newHeight)
        {
            int w = tex.width;
            int h = tex.height;
            var src = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    src[y * w + x] = tex.GetPixel(x, y);

            tex.Reinitialize(newWidth, newHeight);
            for (int y = 0; y < newHeight; y++)
            {
                // Pixel centres of the new size mapped onto the source grid.
                float sy = Mathf.Clamp((y + 0.5f) * h / newHeight - 0.5f, 0, h - 1);
                int y0 = (int)sy;
                int y1 = Mathf.Min(y0 + 1, h - 1);
                for (int x = 0; x < newWidth; x++)
                {
                    float sx = Mathf.Clamp((x + 0.5f) * w / newWidth - 0.5f, 0, w - 1);
                    int x0 = (int)sx;
                    int x1 = Mathf.Min(x0 + 1, w - 1);
                    Color bottom = Color.Lerp(src[y0 * w + x0], src[y0 * w + x1], sx - x0);
                    Color top = Color.Lerp(src[y1 * w + x0], src[y1 * w + x1], sx - x0);
                    tex.SetPixel(x, y, Color.Lerp(bottom, top, sy - y0));
                }
            }
            tex.Apply();
        }

        /// <summary>
        /// Stretches the picture in place to the proportions of a jigsaw of width by height
        /// square cells, keeping its height, so that the cells cover it exactly.
        /// </summary>
        public static Texture2D StretchToPuzzle(this Texture2D tex, int width, int height)
        {
            tex.Bilinear(tex.height * width / height, tex.height);
            return tex;
        }
    }
}
