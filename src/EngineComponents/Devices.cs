namespace TorveDor.EngineComponents
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using ElmetecDriver;

    public class KeyData
    {
        public Color KeyColor;
    }

    /// <summary>
    /// Where each key of a layout sits in the keyboard's LED matrix.
    /// </summary>
    public class KeyMap
    {
        /// <summary>
        /// [row, column]: an LED index 0..143, or 255 for an empty cell.
        /// </summary>
        public byte[,] LedMatrix;
        /// <summary>
        /// [row, column]: the name that RawInputHandler gives the key, or null for an empty cell.
        /// </summary>
        public string[,] KeyNames;

        /// <summary>
        /// Reads a key map file: a line a row, and in it a cell a column, each "Name:LED" or "-".
        /// </summary>
        public KeyMap(string file, int width, int height)
        {
            LedMatrix = new byte[height, width];
            KeyNames = new string[height, width];
            var lines = File.ReadAllLines(file);
            for (int row = 0; row < height; row++)
            {
                var cells = lines[row].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (int col = 0; col < width; col++)
                {
                    var cell = cells[col].Split(':');
                    LedMatrix[row, col] = cell[0] == "-" ? (byte)255 : byte.Parse(cell[1]);
                    KeyNames[row, col] = cell[0] == "-" ? null : cell[0];
                }
            }
        }
    }

    public class ElmetecKeyboard
    {
        public string Name;
        public IntPtr Pointer;
        public int Width;
        public int Height;
        public KeyMap Map;

        public ElmetecKeyboard(string name)
        {
            Name = name;
            Pointer = IntPtr.Zero;
            // The keyboard's LED matrix: 7 rows of 22 columns.
            Width = 22;
            Height = 7;
            Map = null;
        }
    }

    public class ElmetecMouse
    {
        public string Name;
        public IntPtr Pointer;

        public ElmetecMouse(string name)
        {
            Name = name;
            Pointer = IntPtr.Zero;
        }
    }

    public static class SelectedDevices
    {
        public static ElmetecKeyboard Keyboard = null;
        public static ElmetecMouse Mouse = null;
        public static string KeyboardLayout = "None";
    }

    public class DeviceHandler
    {
        private static string KeyMapsDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KeyMaps");
        /// <summary>
        /// The layout choices: "None", and each key map that ships with the program.
        /// </summary>
        public static string[] KeyboardLayouts = new[] { "None" }.Concat(Directory.GetFiles(KeyMapsDirectory, "*.txt").Select(Path.GetFileNameWithoutExtension)).ToArray();
        // The last scan, which the main window's keyboard and mouse choices show.
        public static ObservableCollection<string> Keyboards = new ObservableCollection<string>();
        public static ObservableCollection<string> Mice = new ObservableCollection<string>();
        private DeviceInfo[] found = new DeviceInfo[0];

        public void FindAllDevices()
        {
            var devices = Driver.ListDevices();
            found = devices;
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                Refresh(Keyboards, devices.Where(d => d.IsKeyboard).Select(d => d.Name));
                Refresh(Mice, devices.Where(d => !d.IsKeyboard).Select(d => d.Name));
            }));
        }

        /// <summary>
        /// Takes the keyboard and mouse named in the settings, or else the first found, and the
        /// chosen layout. The mouse is opened here; the keyboard in InitializeKeyboard.
        /// </summary>
        public void GetSelectedDevices()
        {
            var keyboard = Pick(true, Properties.Settings.Default.SelectedKeyboard);
            var mouse = Pick(false, Properties.Settings.Default.SelectedMouse);
            SelectedDevices.Keyboard = keyboard == null ? null : new ElmetecKeyboard(keyboard);
            SelectedDevices.Mouse = mouse == null ? null : new ElmetecMouse(mouse) { Pointer = Driver.Open(mouse) };
            SelectedDevices.KeyboardLayout = Properties.Settings.Default.KeyboardLayout;
        }

        public void InitializeKeyboard(ref ElmetecKeyboard keyboard)
        {
            if (keyboard == null)
            {
                return;
            }
            keyboard.Pointer = Driver.Open(keyboard.Name);
            if (SelectedDevices.KeyboardLayout != "None")
            {
                keyboard.Map = new KeyMap(Path.Combine(KeyMapsDirectory, SelectedDevices.KeyboardLayout + ".txt"), keyboard.Width, keyboard.Height);
            }
        }

        private string Pick(bool keyboard, string chosen)
        {
            var names = found.Where(d => d.IsKeyboard == keyboard).Select(d => d.Name).ToList();
            return names.Contains(chosen) ? chosen : names.FirstOrDefault();
        }

        private static void Refresh(ObservableCollection<string> list, IEnumerable<string> names)
        {
            // Only the changes are made, so that a choice still attached stays selected.
            foreach (var gone in list.Except(names).ToList())
            {
                list.Remove(gone);
            }
            foreach (var added in names.Except(list).ToList())
            {
                list.Add(added);
            }
        }
    }
}
