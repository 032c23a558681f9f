/*
 * Holds one lighting layer: the effect settings it saves and the per-cell grids that a render
 * works on. In a render, ClearMask resizes every grid to the selected keyboard and zeroes the
 * mask. The mask steps AddSquare, AddSpectroSlope and SpectroPixelsToMask then set each cell's
 * brightness, and Colorize multiplies each canvas alpha by that brightness into the pixels that
 * GetPixel reads. Grids are indexed [column, row], with rows counted from the top. The settings
 * are public fields with defaults, which XmlSerializer writes and reads; the [XmlIgnore] grids and
 * the private ones exist only at runtime.
 */
namespace TorveDor.EngineComponents
{
    using System;
    using System.Windows.Media;
    using System.Xml.Serialization;

    public class Coordinate
    {
        /// <summary>
        /// X is the column and Y is the row counted from the top, the order that every Layer grid
        /// uses for its [x, y] index.
        /// </summary>
        public int X;
        public int Y;

        public Coordinate(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public class ColorTimer
    {
        public double ColorAnim;
        /// <summary>
        /// Set only in the constructor, so the animation phase counts from when the timer was made
        /// and is never reset.
        /// </summary>
        private DateTime startTime;

        public ColorTimer()
        {
            ColorAnim = 0;
            startTime = DateTime.Now;
        }

        /// <summary>
        /// Moves ColorAnim from 0 to the keyboard width once every cycleTime ms.
        /// </summary>
        public void AnimationStep(int cycleTime)
        {
            var elapsed = (DateTime.Now - startTime).TotalMilliseconds;
            // Example: with a cycleTime of 3000 and 4500 ms elapsed, 1500 / 3000 is 0.5, and times
            // a width of 22 that gives 11, the middle column. A keyboard must be selected, because
            // this line reads SelectedDevices.Keyboard.Width directly.
            ColorAnim = elapsed % cycleTime / cycleTime * SelectedDevices.Keyboard.Width;
        }
    }

    public class SolidSettings
    {
        public Color Color;

        public SolidSettings()
        {
            Color = Color.FromArgb(255, 255, 255, 255);
        }
    }

    public class BreatheSettings
    {
        public Color Color1;
        public Color Color2;
        public int Color1Time;
        public int TransitionTime;
        public int Color2Time;

        public BreatheSettings()
        {
            Color1 = Color.FromArgb(255, 255, 0, 0);
            Color2 = Color.FromArgb(255, 0, 0, 255);
            Color1Time = 1000;
            TransitionTime = 1000;
            Color2Time = 1000;
        }
    }

    public class SpectrumCycleSettings
    {
        public int CycleTime;
        public byte Brightness;
        public byte Opacity;
        public bool Invert;

        public SpectrumCycleSettings()
        {
            CycleTime = 5000;
            Brightness = 255;
            Opacity = 255;
            Invert = false;
        }
    }

    public class GradientSettings
    {
        public Color Color1;
        public Color Color2;
        public Color Color3;
        public Color Color4;
        public Color Color5;
        /// <summary>
        /// Only the third to fifth colours have an enabled flag; Color1 and Color2 have none.
        /// </summary>
        public bool? Color3Enabled;
        public bool? Color4Enabled;
        public bool? Color5Enabled;

        public GradientSettings()
        {
            Color1 = Color.FromArgb(255, 255, 0, 0);
            Color2 = Color.FromArgb(255, 0, 255, 0);
            Color3 = Color.FromArgb(255, 0, 0, 255);
            Color4 = Color.FromArgb(255, 255, 255, 0);
            Color5 = Color.FromArgb(255, 255, 0, 255);
            Color3Enabled = true;
            Color4Enabled = false;
            Color5Enabled = false;
        }
    }

    public class RainbowSettings
    {
        public string Direction;
        public int CycleTime;
        public byte Brightness;
        public byte Opacity;

        public RainbowSettings()
        {
            Direction = "directionRight";
            CycleTime = 3000;
            Brightness = 255;
            Opacity = 255;
        }
    }

    public class DefinedRowsSettings
    {
        public Color Color1;
        public Color Color2;
        public Color Color3;
        public Color Color4;
        public Color Color5;
        public Color Color6;
        public Color Color7;

        public DefinedRowsSettings()
        {
            Color1 = Color.FromArgb(255, 255, 0, 0);
            Color2 = Color.FromArgb(255, 255, 128, 0);
            Color3 = Color.FromArgb(255, 255, 255, 0);
            Color4 = Color.FromArgb(255, 0, 255, 0);
            Color5 = Color.FromArgb(255, 0, 255, 255);
            Color6 = Color.FromArgb(255, 0, 0, 255);
            Color7 = Color.FromArgb(255, 255, 0, 255);
        }
    }

    public class CpuUsageColorSettings
    {
        public Color Color1;
        public Color Color2;
        public Color Color3;
        public Color Color4;
        public Color Color5;

        public CpuUsageColorSettings()
        {
            Color1 = Color.FromArgb(255, 0, 255, 0);
            Color2 = Color.FromArgb(255, 128, 255, 0);
            Color3 = Color.FromArgb(255, 255, 255, 0);
            Color4 = Color.FromArgb(255, 255, 128, 0);
            Color5 = Color.FromArgb(255, 255, 0, 0);
        }
    }

    /// <summary>
    /// The layer's colour effect, and the settings of each one.
    /// </summary>
    public class ColorSettings
    {
        /// <summary>
        /// The effect is chosen by a string name, as the layer's ID is. Each effect keeps its own
        /// settings object below, so switching to another effect leaves the other effects' values
        /// in place.
        /// </summary>
        public string SelectedEffect;
        public SolidSettings Solid;
        public BreatheSettings Breathe;
        public SpectrumCycleSettings SpectrumCycle;
        public GradientSettings Gradient;
        public RainbowSettings Rainbow;
        public DefinedRowsSettings DefinedRows;
        public CpuUsageColorSettings CpuUsage;

        public ColorSettings()
        {
            SelectedEffect = "effectColorSolid";
            Solid = new SolidSettings();
            Breathe = new BreatheSettings();
            SpectrumCycle = new SpectrumCycleSettings();
            Gradient = new GradientSettings();
            Rainbow = new RainbowSettings();
            DefinedRows = new DefinedRowsSettings();
            CpuUsage = new CpuUsageColorSettings();
        }
    }

    public class SpectroSettings
    {
        public int FrequencyMin;
        public int FrequencyMax;
        public int BinsPerPoint;
        public double DecibelsMin;
        public double DecibelsMax;
        public bool LogarithmicFrequency;
        public bool LogarithmicAmplitude;
        public bool UseFrequencyBoost;
        public double FrequencyBoost;
        public bool UseFadeTime;
        public int FadeTime;

        public SpectroSettings()
        {
            FrequencyMin = 50;
            FrequencyMax = 12000;
            BinsPerPoint = 2;
            DecibelsMin = -45;
            DecibelsMax = -10;
            LogarithmicFrequency = true;
            LogarithmicAmplitude = false;
            UseFrequencyBoost = false;
            FrequencyBoost = 10;
            UseFadeTime = true;
            FadeTime = 300;
        }
    }

    /// <summary>
    /// One layer of the stack. The mask effect named by ID sets each cell's brightness in Mask,
    /// the colour effect paints Canvas, and Colorize combines the two into the rendered pixels.
    /// </summary>
    public class Layer
    {
        /// <summary>
        /// A property, because the layers list binds to it.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Names the mask effect; RawInputHandler lights keys only in layers whose ID is
        /// "effectMaskReactive".
        /// </summary>
        public string ID;
        public ColorSettings Colors;
        public SpectroSettings SpectroSettings;
        public RandomLightsSettings RandomLightsSettings;
        public SwipeSettings SwipeSettings;
        public CpuUsageSettings CpuUsageSettings;
        public ReactiveSettings ReactiveSettings;

        // Runtime state, left out of the profile file.
        [XmlIgnore] public Color[,] Canvas;
        [XmlIgnore] public byte[,] Mask;
        /// <summary>
        /// RawInputHandler marks a cell here when the key named at that cell is pressed. This grid
        /// is indexed [x, y], while the key map's names are indexed [row, column].
        /// </summary>
        [XmlIgnore] public ReactivePixel[,] ReactivePixels;
        [XmlIgnore] public MouseClass Mouse;
        /// <summary>
        /// Each layer has its own timer, started when the layer is made.
        /// </summary>
        [XmlIgnore] public ColorTimer ColorTimer;
        /// <summary>
        /// Holds the rendered result of Colorize, read and written through GetPixel and SetPixel.
        /// It is private, so XmlSerializer leaves it out without an attribute.
        /// </summary>
        private Color[,] pixels;
        /// <summary>
        /// One fade tracker per cell, marked by AddSpectroSlope and read by SpectroPixelsToMask.
        /// </summary>
        private SpectroPixel[,] spectroPixels;

        public Layer()
        {
            Name = "";
            ID = "";
            Colors = new ColorSettings();
            SpectroSettings = new SpectroSettings();
            RandomLightsSettings = new RandomLightsSettings();
            SwipeSettings = new SwipeSettings();
            CpuUsageSettings = new CpuUsageSettings();
            ReactiveSettings = new ReactiveSettings();
            Mouse = new MouseClass();
            ColorTimer = new ColorTimer();
            // Runs last, so that a new or deserialized layer already has grids sized to the
            // current keyboard and Width and Height can be read.
            FitToKeyboard();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so that every settings object and grid exists
        /// before the name and ID are set.
        /// </summary>
        public Layer(string name, string id) : this()
        {
            Name = name;
            ID = id;
        }

        public int Width
        {
            // GetLength(0) is the column count, because the grids are indexed [x, y].
            get { return Canvas.GetLength(0); }
        }

        public int Height
        {
            get { return Canvas.GetLength(1); }
        }

        public Color GetPixel(int x, int y)
        {
            // Returns what the last Colorize or SetPixel stored; before either has run, this is
            // the default Color, with every channel zero.
            return pixels[x, y];
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[x, y] = color;
        }

        public void Colorize()
        {
            // As MouseClass.Colorize: the mask scales the canvas alpha and leaves RGB untouched.
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    var c = Canvas[x, y];
                    // Example: a mask of 0 gives alpha 0, fully transparent, and a mask of 255
                    // keeps the canvas alpha. Values in between scale the alpha, and the cast
                    // drops any fraction.
                    pixels[x, y] = Color.FromArgb((byte)((double)Mask[x, y] / 255 * c.A), c.R, c.G, c.B);
                }
            }
        }

        public void ClearMask()
        {
            // Every render starts here, so this is where the layer follows a change of keyboard.
            FitToKeyboard();
            // Array.Clear zeroes every cell, so any cell that no mask step touches in this render
            // is transparent after Colorize.
            Array.Clear(Mask, 0, Mask.Length);
        }

        /// <summary>
        /// Sets the brightness of the rectangle between the two corners, both included.
        /// </summary>
        public void AddSquare(Coordinate from, Coordinate to, byte lum)
        {
            // There is no bounds check, so a corner outside the layer throws. If from is past to
            // on either axis, the loops run zero times and nothing is set.
            for (int x = from.X; x <= to.X; x++)
            {
                for (int y = from.Y; y <= to.Y; y++)
                {
                    Mask[x, y] = lum;
                }
            }
        }

        /// <summary>
        /// Lights the columns after last's up to current's, each from the row on the line between
        /// the two points down to the bottom row. Rows count from the top. When both points are in
        /// one column, current's row counts.
        /// </summary>
        public void AddSpectroSlope(Coordinate last, Coordinate current, byte lum)
        {
            var sameColumn = last.X == current.X;
            // x starts one past last.X, so last's own column is left out. If current.X is less
            // than last.X, the loop runs zero times.
            for (int x = sameColumn ? current.X : last.X + 1; x <= current.X; x++)
            {
                // Linear interpolation in integers, truncated toward zero. Example: last (2, 5)
                // and current (5, 2) give rows 4, 3 and 2 for columns 3, 4 and 5. The sameColumn
                // case also keeps this from dividing by zero.
                var row = sameColumn ? current.Y : last.Y + (current.Y - last.Y) * (x - last.X) / (current.X - last.X);
                // A row above the top is clamped to 0, which lights the whole column. A row at or
                // past Height lights nothing in that column.
                for (int y = Math.Max(row, 0); y < Height; y++)
                {
                    Mask[x, y] = lum;
                    if (SpectroSettings.UseFadeTime)
                    {
                        // The cell's SpectroPixel is marked for SpectroPixelsToMask to read only
                        // when fade time is on.
                        spectroPixels[x, y].SetNew();
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the cells that the slope has left lit while they fade over FadeTime.
        /// </summary>
        public void SpectroPixelsToMask()
        {
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    // Math.Max keeps whichever value is brighter, so a cell just set by the slope
                    // is never dimmed by its fading value.
                    Mask[x, y] = Math.Max(Mask[x, y], spectroPixels[x, y].GetLum(SpectroSettings.FadeTime));
                }
            }
        }

        private void FitToKeyboard()
        {
            // With no keyboard yet, the layer is empty but has the seven rows.
            var width = SelectedDevices.Keyboard == null ? 0 : SelectedDevices.Keyboard.Width;
            // A layer made with no keyboard is 0 columns by 7 rows, so loops over it run zero
            // times.
            var height = SelectedDevices.Keyboard == null ? 7 : SelectedDevices.Keyboard.Height;
            // Canvas is checked first because Width and Height read it. If the size is unchanged,
            // every grid is kept, along with its fade and reactive state.
            if (Canvas != null && Width == width && Height == height)
            {
                return;
            }
            // All five grids are replaced together so that they share one size; the old contents,
            // canvas colours included, are dropped.
            Canvas = new Color[width, height];
            Mask = new byte[width, height];
            pixels = new Color[width, height];
            spectroPixels = new SpectroPixel[width, height];
            ReactivePixels = new ReactivePixel[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // Each cell gets its own tracker object here, at the same time as the grids
                    // are made.
                    spectroPixels[x, y] = new SpectroPixel();
                    ReactivePixels[x, y] = new ReactivePixel();
                }
            }
        }
    }
}
