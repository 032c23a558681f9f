namespace TorveDor.MaskEffects
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Windows.Media;

    /// <summary>
    /// How far a cell lies the way a direction goes: "directionRight" counts from the left edge,
    /// "directionDown" from the top edge, and so on.
    /// </summary>
    internal static class Direction
    {
        public static int Along(string direction, int x, int y, int width, int height)
        {
            switch (direction)
            {
                case "directionLeft":
                    return width - 1 - x;
                case "directionUp":
                    return height - 1 - y;
                case "directionDown":
                    return y;
                default:
                    return x;
            }
        }

        public static int Length(string direction, int width, int height)
        {
            return direction == "directionUp" || direction == "directionDown" ? height : width;
        }
    }

    public static class RandomLights
    {
        private class Light
        {
            public EngineComponents.ReactivePixel Timer = new EngineComponents.ReactivePixel();
            public Color Start;
            public Color End;
        }

        private static Random random = new Random();
        // Each layer keeps its own lights: the keyboard's cells, then the five mouse lights.
        private static ConditionalWeakTable<EngineComponents.Layer, Light[]> layerLights = new ConditionalWeakTable<EngineComponents.Layer, Light[]>();

        public static void Render(ref EngineComponents.Layer layer)
        {
            var settings = layer.RandomLightsSettings;
            var cells = layer.Width * layer.Height;
            Light[] lights;
            if (!layerLights.TryGetValue(layer, out lights) || lights.Length != cells + 5)
            {
                lights = new Light[cells + 5];
                for (int i = 0; i < lights.Length; i++)
                {
                    lights[i] = new Light();
                }
                layerLights.Remove(layer);
                layerLights.Add(layer, lights);
            }

            // Each frame one light is picked, and lit again if it has gone out.
            var picked = lights[random.Next(lights.Length)];
            if (picked.Timer.GetLum(settings.SolidTime, settings.FadeTime) == 0)
            {
                picked.Start = PickColor(settings.StartType, settings.StartColor, settings.StartColor_Random_Low, settings.StartColor_Random_High);
                picked.End = PickColor(settings.EndType, settings.EndColor, settings.EndColor_Random_Low, settings.EndColor_Random_High);
                picked.Timer.SetNew();
            }

            for (int i = 0; i < lights.Length; i++)
            {
                // The start colour while solid, then a blend into the end colour as it fades.
                var lum = lights[i].Timer.GetLum(settings.SolidTime, settings.FadeTime);
                var color = Helpers.BlendColors(lights[i].End, lights[i].Start, lum / 255.0);
                if (i < cells)
                {
                    // As MouseClass.SetBoth does: the alpha is the mask, and the canvas is opaque.
                    layer.Canvas[i / layer.Height, i % layer.Height] = Color.FromArgb(255, color.R, color.G, color.B);
                    layer.Mask[i / layer.Height, i % layer.Height] = color.A;
                }
                else
                {
                    layer.Mouse.SetBoth(i - cells, color);
                }
            }
        }

        private static Color PickColor(string type, Color defined, Color low, Color high)
        {
            if (type != "effectRandomLightsRandom")
            {
                return defined;
            }
            return Color.FromArgb(Between(low.A, high.A), Between(low.R, high.R), Between(low.G, high.G), Between(low.B, high.B));
        }

        private static byte Between(byte low, byte high)
        {
            return (byte)random.Next(low, high + 1);
        }
    }

    public static class Swipe
    {
        public static void Render(ref EngineComponents.Layer layer)
        {
            var settings = layer.SwipeSettings;
            var bounce = settings.Style == "directionBounce";
            var direction = bounce ? "directionRight" : settings.Style;
            var length = Direction.Length(direction, layer.Width, layer.Height);

            // How far the band has come, from 0 to 1; a bounce comes back in the same time.
            var progress = DateTime.Now.Ticks / 10000.0 % (bounce ? 2 * settings.Time : settings.Time) / settings.Time;
            if (progress > 1)
            {
                progress = 2 - progress;
            }
            // The band starts and ends just off the keyboard.
            var reach = settings.Width / 2 + settings.EdgeFade;
            var centre = -reach + progress * (length - 1 + 2 * reach);

            for (int x = 0; x < layer.Width; x++)
            {
                for (int y = 0; y < layer.Height; y++)
                {
                    layer.Mask[x, y] = Lum(Direction.Along(direction, x, y, layer.Width, layer.Height), centre, settings);
                }
            }
            // The mouse stands just past the keyboard's far edge.
            layer.Mouse.AddAll(Lum(length, centre, settings));
        }

        private static byte Lum(double position, double centre, EngineComponents.SwipeSettings settings)
        {
            var outside = Math.Abs(position - centre) - settings.Width / 2;
            if (outside <= 0)
            {
                return 255;
            }
            return (byte)(255 * Math.Max(0, 1 - outside / settings.EdgeFade));
        }
    }

    public static class CpuUsage
    {
        // A reading is the same for every layer, so the layers share one history, newest first.
        private const int HistoryLength = 64;
        private static List<double> history = new List<double>();
        private static DateTime lastReading;

        public static void Render(ref EngineComponents.Layer layer)
        {
            var settings = layer.CpuUsageSettings;
            var usage = CpuUsageReader.GetUsage();
            // The graph moves on by one reading a second.
            if ((DateTime.Now - lastReading).TotalMilliseconds >= 1000)
            {
                history.Insert(0, usage);
                if (history.Count > HistoryLength)
                {
                    history.RemoveAt(HistoryLength);
                }
                lastReading = DateTime.Now;
            }

            var bar = settings.Style == "cpuStyleBar";
            var direction = bar ? settings.BarDirection : settings.GraphDirection;
            var length = Direction.Length(direction, layer.Width, layer.Height);
            // A graph scrolling sideways stands its readings up from the bottom; one scrolling up or
            // down lays them out from the left.
            var across = direction == "directionUp" || direction == "directionDown" ? "directionRight" : "directionUp";
            var acrossLength = Direction.Length(across, layer.Width, layer.Height);

            for (int x = 0; x < layer.Width; x++)
            {
                for (int y = 0; y < layer.Height; y++)
                {
                    var along = Direction.Along(direction, x, y, layer.Width, layer.Height);
                    double lit;
                    if (bar)
                    {
                        // Measured from the edge that BarDirection names.
                        lit = usage * length - (length - 1 - along);
                    }
                    else
                    {
                        // The newest reading is at the edge that the graph scrolls away from.
                        var reading = along < history.Count ? history[along] : 0;
                        lit = reading * acrossLength - Direction.Along(across, x, y, layer.Width, layer.Height);
                    }
                    layer.Mask[x, y] = (byte)(255 * Math.Max(0, Math.Min(1, lit)));
                }
            }
            layer.Mouse.AddAll((byte)(255 * usage));
        }
    }

    public static class Reactive
    {
        public static void Render(ref EngineComponents.Layer layer)
        {
            // RawInputHandler starts a pressed key's pixels; here they are held, then faded.
            byte brightest = 0;
            for (int x = 0; x < layer.Width; x++)
            {
                for (int y = 0; y < layer.Height; y++)
                {
                    layer.Mask[x, y] = layer.ReactivePixels[x, y].GetLum(layer.ReactiveSettings.SolidTime, layer.ReactiveSettings.FadeTime);
                    brightest = Math.Max(brightest, layer.Mask[x, y]);
                }
            }
            // The mouse glows with the brightest key.
            layer.Mouse.AddAll(brightest);
        }
    }
}
