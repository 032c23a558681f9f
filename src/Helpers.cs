/*
 * Shared colour helpers for the layers: filling a layer's Canvas by whole columns, whole rows or
 * all cells, converting HSV to a WPF Color, and blending two colours. StringDB looks up the
 * program's texts in the resources.
 */
namespace TorveDor
{
    using System.Windows.Media;
    using EngineComponents;

    public static class Helpers
    {
        public const int DesiredRenderFps = 30;
        public const int DesiredOutputFps = 30;

        public static void ColorWholeKeyboard(ref Layer layer, Color color)
        {
            // Canvas dimension 0 is the columns and dimension 1 is the rows, so filling each
            // column covers every cell. A layer with no keyboard, 0 columns wide, is left as it
            // is.
            for (int col = 0; col < layer.Canvas.GetLength(0); col++)
            {
                ColorWholeColumn(ref layer, color, col);
            }
        }

        public static void ColorWholeColumn(ref Layer layer, Color color, int col)
        {
            for (int row = 0; row < layer.Canvas.GetLength(1); row++)
            {
                // col must lie inside the canvas, or the indexer throws.
                layer.Canvas[col, row] = color;
            }
        }

        public static void ColorWholeRow(ref Layer layer, Color color, int row)
        {
            for (int col = 0; col < layer.Canvas.GetLength(0); col++)
            {
                layer.Canvas[col, row] = color;
            }
        }

        /// <summary>
        /// Hue is in degrees, and wraps every 360; saturation and value run from 0 to 1.
        /// </summary>
        public static Color ColorFromHSV(byte alpha, double hue, double saturation, double value)
        {
            // Example: a hue of 390 wraps to 30, giving a sector of 0.5, so f is 0.5. With
            // saturation and value both 1, v is 255, p is 0 and t is 127, and case 0 returns red
            // 255, green 127, blue 0.
            var sector = hue % 360 / 60;
            var f = sector - (int)sector;
            var v = (byte)(value * 255);
            var p = (byte)(v * (1 - saturation));
            var q = (byte)(v * (1 - f * saturation));
            var t = (byte)(v * (1 - (1 - f) * saturation));
            switch ((int)sector)
            {
                case 0: return Color.FromArgb(alpha, v, t, p);
                case 1: return Color.FromArgb(alpha, q, v, p);
                case 2: return Color.FromArgb(alpha, p, v, t);
                case 3: return Color.FromArgb(alpha, p, q, v);
                case 4: return Color.FromArgb(alpha, t, p, v);
                // Sector 5, hues 300 up to 360, lands here and runs from magenta toward red.
                default: return Color.FromArgb(alpha, v, p, q);
            }
        }

        /// <summary>
        /// Blends each channel linearly: a ratio of 0 gives c1, and 1 gives c2.
        /// </summary>
        public static Color BlendColors(Color c1, Color c2, double ratio)
        {
            return Color.FromArgb(Blend(c1.A, c2.A, ratio), Blend(c1.R, c2.R, ratio), Blend(c1.G, c2.G, ratio), Blend(c1.B, c2.B, ratio));
        }

        private static byte Blend(byte from, byte to, double ratio)
        {
            // Example: blending from 0 to 200 at a ratio of 0.25 gives 50; the cast drops any
            // fraction.
            return (byte)(from + (to - from) * ratio);
        }
    }

    /// <summary>
    /// Every text the program shows comes from Properties/Resources.resx.
    /// </summary>
    public static class StringDB
    {
        public static string GetLog(string key)
        {
            // ResourceManager returns null for a key it does not have, and while Culture is null
            // it uses the current UI culture. GetMessage does the same lookup.
            return Properties.Resources.ResourceManager.GetString(key, Properties.Resources.Culture);
        }

        public static string GetMessage(string key)
        {
            return Properties.Resources.ResourceManager.GetString(key, Properties.Resources.Culture);
        }
    }
}
