/*
 * Paints a layer's colour canvas and its mouse lights once per call. It picks one of eight colour
 * renderers by the layer's selected-effect string. Effect.Render is the entry point. Each renderer
 * either puts one colour on the whole keyboard and every mouse light, or computes a colour per
 * column or per cell. SpectrumCycle and Rainbow move layer.ColorTimer forward with AnimationStep
 * and then read ColorAnim from it. Breathe keeps its own static phase and start time, so every
 * layer that uses Breathe shares one cycle.
 */
using System.Windows.Media;
using System;

namespace TorveDor.ColorEffects
{
    public static class Effect
    {
        public static void Render(ref EngineComponents.Layer layer)
        {
            // Random lights use no color effect
            if (layer.ID == "effectRandomLights")
                return;
            // There is no default branch, so an unrecognised SelectedEffect string leaves the
            // canvas and mouse colours unchanged for this call.
            switch (layer.Colors.SelectedEffect)
            {
                case "effectColorSolid":
                    Solid.Render(ref layer);
                    break;
                case "effectColorBreathe":
                    Breathe.Render(ref layer);
                    break;
                case "effectColorSpectrumCycle":
                    SpectrumCycle.Render(ref layer);
                    break;
                case "effectColorGradient":
                    Gradient.Render(ref layer);
                    break;
                case "effectColorRainbow":
                    Rainbow.Render(ref layer);
                    break;
                case "effectColorDefinedRows":
                    DefinedRows.Render(ref layer);
                    break;
                case "effectColorCPUUsage":
                    CpuUsage.Render(ref layer);
                    break;
                case "effectColorWindowsAccent":
                    WindowsAccent.Render(ref layer);
                    break;
            }
        }
    }

    public static class Solid
    {
        /// <summary>
        /// The same colour goes to every keyboard cell through the shared helper and to every mouse
        /// light.
        /// </summary>
        public static void Render(ref EngineComponents.Layer layer)
        {
            Helpers.ColorWholeKeyboard(ref layer, layer.Colors.Solid.Color);
            layer.Mouse.ColorAll(layer.Colors.Solid.Color);
        }
    }

    public static class Breathe
    {
        /// <summary>
        /// Phase of the cycle: 0 restarts the clock, 1 holds Color1, 2 fades to Color2, 3 holds
        /// Color2, 4 fades back to Color1. It is static, so every layer rendering Breathe reads and
        /// advances the same phase.
        /// </summary>
        private static int BreatheStep = 0;
        /// <summary>
        /// Set only when the cycle restarts in phase 0. Every threshold below is measured from it
        /// in milliseconds.
        /// </summary>
        private static DateTime BreatheStartTime;
        public static void Render(ref EngineComponents.Layer layer)
        {
            // Durations in milliseconds. The phase boundaries are: Color1 held until time1, first
            // fade ends at time1+timeT, Color2 held until time1+timeT+time2, return fade ends at
            // time1+2*timeT+time2.
            int time1 = layer.Colors.Breathe.Color1Time;
            int timeT = layer.Colors.Breathe.TransitionTime;
            int time2 = layer.Colors.Breathe.Color2Time;

            // Transparent black is kept only if BreatheStep held a value outside 0 to 4.
            Color color = Color.FromArgb(0, 0, 0, 0);
            // Computed before the switch, so in phase 0 it still measures from the previous start
            // time, but phase 0 does not use it. A phase change made in one call only takes effect
            // on the next call, so each boundary is seen one frame late.
            TimeSpan timeRunning = DateTime.Now - BreatheStartTime;

            // Determine which step in the breathe effect we are on
            switch (BreatheStep)
            {
                //Handle initial color
                case 0:
                    BreatheStartTime = DateTime.Now;
                    color = layer.Colors.Breathe.Color1;
                    // The restart call shows Color1 and moves straight to the hold phase.
                    BreatheStep = 1;
                    break;

                // Handle first static
                case 1:
                    color = layer.Colors.Breathe.Color1;

                    // Need to switch from start to fader?
                    if (timeRunning.TotalMilliseconds >= time1)
                    {
                        BreatheStep = 2;
                        break;
                    }
                    break;

                // Handle transition from 1 to 2
                case 2:
                    // Local variables
                    Color color1 = layer.Colors.Breathe.Color1;
                    Color color2 = layer.Colors.Breathe.Color2;

                    // Color channels of both colors
                    double color1A = color1.A;
                    // Channels are copied into doubles so the fade can interpolate them. fade is
                    // the share of the transition still left: it falls from 1 at time1 to 0 at
                    // time1+timeT, because its divisor reduces to timeT. Each channel is Color2
                    // minus that share of the gap, so the output starts at Color1 and ends at
                    // Color2. Example: time1 1000, timeT 500 and 1250 ms elapsed give fade 0.5,
                    // and a red channel going from 0 to 200 comes out as 100.
                    double color1R = color1.R;
                    double color1G = color1.G;
                    double color1B = color1.B;

                    double color2A = color2.A;
                    double color2R = color2.R;
                    double color2G = color2.G;
                    double color2B = color2.B;

                    // Final color bytes
                    byte endColorA;
                    byte endColorR;
                    byte endColorG;
                    byte endColorB;

                    // Transition fade between colors
                    if (timeRunning.TotalMilliseconds < time1 + timeT)
                    {
                        // calculate where we are in the time
                        double fade = Math.Abs(timeRunning.TotalMilliseconds - (time1 + timeT)) / (time1 + timeT - time1);

                        // apply the fade
                        endColorA = (byte)(color2A - (color2A - color1A) * fade);
                        endColorR = (byte)(color2R - (color2R - color1R) * fade);
                        endColorG = (byte)(color2G - (color2G - color1G) * fade);
                        endColorB = (byte)(color2B - (color2B - color1B) * fade);

                        // Set color
                        color = Color.FromArgb(endColorA, endColorR, endColorG, endColorB);
                    }
                    else
                    {
                        // Apply Color2
                        color = layer.Colors.Breathe.Color2;

                        // Next step
                        BreatheStep = 3;
                    }
                    break;

                // Handle second static
                case 3:
                    // Apply Color2
                    color = layer.Colors.Breathe.Color2;

                    // Need to switch to the return fade?
                    if (timeRunning.TotalMilliseconds >= time1 + timeT + time2)
                    {
                        // Next step
                        BreatheStep = 4;
                    }
                    break;

                // Handle transition from 2 to 1
                case 4:
                    // Local variables
                    Color color1V2 = layer.Colors.Breathe.Color2;
                    // The return fade uses the same formula with the colours swapped, so the first
                    // variable holds Color2 and the second holds Color1.
                    Color color2V2 = layer.Colors.Breathe.Color1;

                    // Color channels of both colors
                    double color1AV2 = color1V2.A;
                    // fadeV2 falls from 1 at time1+timeT+time2 to 0 at time1+2*timeT+time2, since
                    // its divisor also reduces to timeT. The output therefore starts at Color2 and
                    // ends at Color1.
                    double color1RV2 = color1V2.R;
                    double color1GV2 = color1V2.G;
                    double color1BV2 = color1V2.B;

                    double color2AV2 = color2V2.A;
                    double color2RV2 = color2V2.R;
                    double color2GV2 = color2V2.G;
                    double color2BV2 = color2V2.B;

                    // Final color bytes
                    byte endColorAV2;
                    byte endColorRV2;
                    byte endColorGV2;
                    byte endColorBV2;

                    // Transition fade between colors
                    if (timeRunning.TotalMilliseconds < time1 + timeT + timeT + time2)
                    {
                        // calculate where we are in the time
                        double fadeV2 = Math.Abs(timeRunning.TotalMilliseconds - (time1 + timeT + timeT + time2)) /
                                        (time1 + timeT + timeT + time2 - (time1 + timeT + time2));

                        // apply the fade
                        endColorAV2 = (byte) (color2AV2 - (color2AV2 - color1AV2)*fadeV2);
                        endColorRV2 = (byte) (color2RV2 - (color2RV2 - color1RV2)*fadeV2);
                        endColorGV2 = (byte) (color2GV2 - (color2GV2 - color1GV2)*fadeV2);
                        endColorBV2 = (byte) (color2BV2 - (color2BV2 - color1BV2)*fadeV2);

                        // Set color
                        color = Color.FromArgb(endColorAV2, endColorRV2, endColorGV2, endColorBV2);
                    }
                    else
                    {
                        // Apply Color1
                        color = layer.Colors.Breathe.Color1;

                        // Restart cycle
                        BreatheStep = 0;
                    }
                    break;
            }

            // Set colors
            Helpers.ColorWholeKeyboard(ref layer, color);
            // Whichever phase produced the colour, it is painted on the whole keyboard and on
            // every mouse light.
            layer.Mouse.ColorAll(color);
        }
    }

    public static class SpectrumCycle
    {
        public static void Render(ref EngineComponents.Layer layer)
        {
            // Moves the layer's colour timer forward using CycleTime. ColorAnim is then read as a
            // fraction of the keyboard width and scaled to a hue in degrees.
            layer.ColorTimer.AnimationStep(layer.Colors.SpectrumCycle.CycleTime);
            // Brightness is a 0 to 255 setting turned into the 0 to 1 value that ColorFromHSV
            // receives.
            double brightness = layer.Colors.SpectrumCycle.Brightness/255.00;
            double animPercent = layer.ColorTimer.ColorAnim/EngineComponents.SelectedDevices.Keyboard.Width*360;

            // Invert shifts the hue half way round the wheel and wraps values above 360. For
            // example, 270 becomes 450 and then 90.
            if (layer.Colors.SpectrumCycle.Invert)
            {
                animPercent += 180;
                if (animPercent > 360)
                    animPercent -= 360;
            }

            // Saturation is fixed at 1, so only hue and brightness change over time.
            Color color = Helpers.ColorFromHSV(layer.Colors.SpectrumCycle.Opacity, animPercent, 1, brightness);
            Helpers.ColorWholeKeyboard(ref layer, color);
            layer.Mouse.ColorAll(color);
        }
    }

    public static class Gradient
    {
        public static void Render(ref EngineComponents.Layer layer)
        {
            // Get steps
            double[] steps;
            // One stop per enabled colour, spaced evenly over 0 to 1. The checks run from Color5
            // down, so an enabled Color5 gives five stops whatever Color3 and Color4 are set to.
            if (layer.Colors.Gradient.Color5Enabled.Value)
                steps = new[] { 0.0, 0.25, 0.50, 0.75, 1.0 };
            else if (layer.Colors.Gradient.Color4Enabled.Value)
                steps = new[] { 0.0, 0.333, 0.666, 1.0 };
            else if (layer.Colors.Gradient.Color3Enabled.Value)
                steps = new[] { 0.0, 0.50, 1.0 };
            else
                steps = new[] { 0.0, 1.0 };

            // Draw individual columns
            int col;
            int step = 0;
            double colPercent;
            double fade;
            Color endColor = Color.FromArgb(0, 0, 0, 0);
            // Colours are listed in stop order. Only the first steps.Length entries are ever
            // reached.
            Color[] stepColors = new[]
            {
                layer.Colors.Gradient.Color1, layer.Colors.Gradient.Color2, layer.Colors.Gradient.Color3,
                layer.Colors.Gradient.Color4, layer.Colors.Gradient.Color5
            };
            // Columns are walked left to right, and step holds the index of the next stop. Column
            // 0 sits on stop 0, so it takes Color1 and moves step to 1. Later columns blend from
            // stop step-1 toward stop step until a column reaches that stop; that column takes the
            // stop colour and advances step. After the loop the mouse takes the last column's
            // colour.
            for (col = 0; col < layer.Canvas.GetLength(0); col++)
            {
                colPercent = Math.Abs((double) col/layer.Canvas.GetLength(0));
                if (colPercent < steps[step])
                {
                    // We need to transition from the last color to the next based on the position
                    Color color1 = stepColors[step - 1];
                    Color color2 = stepColors[step];

                    // Dividing by steps[1] works because the stops are evenly spaced, so steps[1]
                    // is the gap between any two stops. Example: with two colours on a 20-column
                    // canvas, column 10 gives colPercent 0.5 and fade 0.5, the midpoint of Color1
                    // and Color2.
                    fade = (colPercent - steps[step - 1])/steps[1];

                    endColor = Color.FromArgb(
                        (byte) (color1.A - (color1.A - color2.A)*(fade)),
                        (byte) (color1.R - (color1.R - color2.R)*(fade)),
                        (byte) (color1.G - (color1.G - color2.G)*(fade)),
                        (byte) (color1.B - (color1.B - color2.B)*(fade))
                        );
                }
                else
                {
                    endColor = stepColors[step];
                    step++;
                }
                // Color the column
                Helpers.ColorWholeColumn(ref layer, endColor, col);
            }
            // Color the mouse
            layer.Mouse.ColorAll(endColor);
        }
    }

    public static class Rainbow
    {
        public static void Render(ref EngineComponents.Layer layer)
        {
            // hue is a fraction of the colour wheel and is multiplied by 360 when the colour is
            // built.
            double hue = 0;
            string direction = layer.Colors.Rainbow.Direction;

            double brightness = layer.Colors.Rainbow.Brightness / 255.00;

            layer.ColorTimer.AnimationStep(layer.Colors.Rainbow.CycleTime);
            // The outer loop is rows (canvas dimension 1) and the inner loop is columns (dimension
            // 0). The LED map is indexed [row, column] while the canvas is indexed [column, row].
            for (int r = 0; r < layer.Canvas.GetLength(1); r++)
            {
                for (int c = 0; c < layer.Canvas.GetLength(0); c++)
                {
                    // Check LED existance
                    int currentLed = EngineComponents.SelectedDevices.Keyboard.Map.LedMatrix[r, c];
                    // A value of 255 in the LED map marks a cell with no LED. Such cells are
                    // skipped and keep whatever colour the canvas already held.
                    if (currentLed != 255)
                    {
                        //Hue calculation
                        switch (direction)
                        {
                            // The horizontal directions offset the column by the timer value and
                            // divide by the keyboard width, so one keyboard width spans the whole
                            // wheel.
                            case "directionRight":
                                hue = 1 - (c - layer.ColorTimer.ColorAnim) / EngineComponents.SelectedDevices.Keyboard.Width;
                                break;
                            case "directionLeft":
                                hue = (c + layer.ColorTimer.ColorAnim) / EngineComponents.SelectedDevices.Keyboard.Width;
                                break;
                            // The vertical directions use r / 7.0, treating the keyboard as seven
                            // rows, and add 1 when the result drops below zero. Example: a timer
                            // fraction of 0.25 gives 0.75, and row 3 then gives 3/7 - 0.75, about
                            // -0.32, which wraps to about 0.68.
                            case "directionUp":
                                hue = 1 - layer.ColorTimer.ColorAnim / EngineComponents.SelectedDevices.Keyboard.Width;
                                hue = r / 7.0 - hue;
                                if (hue < 0)
                                    hue++;
                                break;
                            case "directionDown":
                                hue = layer.ColorTimer.ColorAnim / EngineComponents.SelectedDevices.Keyboard.Width;
                                hue = 1 - (r / 7.0 - hue);
                                if (hue < 0)
                                    hue++;
                                break;
                        }
                        // Apply color
                        layer.Canvas[c, r] = Helpers.ColorFromHSV(layer.Colors.Rainbow.Opacity, hue * 360,
                            1, brightness);
                    }
                }
            }
            // Every mouse light copies the canvas cell at column 0, row 1.
            layer.Mouse.ColorAll(layer.Canvas[0, 1]);
        }
    }

    public static class DefinedRows
    {
        public static void Render(ref EngineComponents.Layer layer)
        {
            // Color1 to Color7 paint rows 0 to 6.
            Helpers.ColorWholeRow(ref layer, layer.Colors.DefinedRows.Color1, 0);
            Helpers.ColorWholeRow(ref layer, layer.Colors.DefinedRows.Color2, 1);
            Helpers.ColorWholeRow(ref layer, layer.Colors.DefinedRows.Color3, 2);
            Helpers.ColorWholeRow(ref layer, layer.Colors.DefinedRows.Color4, 3);
            Helpers.ColorWholeRow(ref layer, layer.Colors.DefinedRows.Color5, 4);
            Helpers.ColorWholeRow(ref layer, layer.Colors.DefinedRows.Color6, 5);
            Helpers.ColorWholeRow(ref layer, layer.Colors.DefinedRows.Color7, 6);

            // Mouse lights take the colours of rows 0, 2, 3, 4 and 5; Color2 and Color7 are not
            // used on the mouse.
            layer.Mouse.ColorLight(0, layer.Colors.DefinedRows.Color1);
            layer.Mouse.ColorLight(1, layer.Colors.DefinedRows.Color3);
            layer.Mouse.ColorLight(2, layer.Colors.DefinedRows.Color4);
            layer.Mouse.ColorLight(3, layer.Colors.DefinedRows.Color5);
            layer.Mouse.ColorLight(4, layer.Colors.DefinedRows.Color6);
        }
    }

    public static class CpuUsage
    {
        public static void Render(ref EngineComponents.Layer layer)
        {
            // Get CPU usage
            double usage = CpuUsageReader.GetUsage();

            // Compute color to use
            Color BaseColor;
            // Usage is split into four equal bands between five colours, and the position inside a
            // band is rescaled to 0 to 1 as the blend weight. Example: 0.6 falls in the third
            // band, so Color3 and Color4 are blended with weight (0.6 - 0.5) * 4 = 0.4. Anything
            // above 0.75 uses the last band.
            if (usage <= 0.25)
                BaseColor = Helpers.BlendColors(layer.Colors.CpuUsage.Color1, layer.Colors.CpuUsage.Color2, usage * 4);
            else if (usage > 0.25 && usage <= 0.50)
                BaseColor = Helpers.BlendColors(layer.Colors.CpuUsage.Color2, layer.Colors.CpuUsage.Color3, (usage - 0.25) * 4);
            else if (usage > 0.50 && usage <= 0.75)
                BaseColor = Helpers.BlendColors(layer.Colors.CpuUsage.Color3, layer.Colors.CpuUsage.Color4, (usage - 0.5) * 4);
            else
                BaseColor = Helpers.BlendColors(layer.Colors.CpuUsage.Color4, layer.Colors.CpuUsage.Color5, (usage - 0.75) * 4);

            // Apply color
            Helpers.ColorWholeKeyboard(ref layer, BaseColor);
            layer.Mouse.ColorAll(BaseColor);
        }
    }

    public static class WindowsAccent
    {
        /// <summary>
        /// Reads the current accent colour on every call and paints it on the keyboard and on every
        /// mouse light.
        /// </summary>
        public static void Render(ref EngineComponents.Layer layer)
        {
            // Get Windows color
            Color CurrentWindowsColor = WindowsAccentColor.GetColor(ref layer);

            // Apply Color
            Helpers.ColorWholeKeyboard(ref layer, CurrentWindowsColor);
            layer.Mouse.ColorAll(CurrentWindowsColor);
        }
    }
}
