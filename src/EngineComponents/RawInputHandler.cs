namespace TorveDor.EngineComponents
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;

    /// <summary>
    /// Lights each pressed key in every Reactive layer. Keys come through Windows raw input, with a
    /// sink on the main window, so that keys typed in any program count too.
    /// </summary>
    public class RawInputHandler
    {
        private const int WM_INPUT = 0x00FF;
        private const uint RID_INPUT = 0x10000003;
        private const uint RIDEV_INPUTSINK = 0x00000100;
        private const ushort RI_KEY_BREAK = 1;
        private const ushort RI_KEY_E0 = 2;
        private const ushort RI_KEY_E1 = 4;

        [StructLayout(LayoutKind.Sequential)]
        private struct RawInputDevice
        {
            public ushort UsagePage;
            public ushort Usage;
            public uint Flags;
            public IntPtr Target;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RawKeyboardInput
        {
            // RAWINPUTHEADER
            public uint Type;
            public uint Size;
            public IntPtr Device;
            public IntPtr WParam;
            // RAWKEYBOARD
            public ushort MakeCode;
            public ushort Flags;
            public ushort Reserved;
            public ushort VKey;
            public uint Message;
            public uint ExtraInformation;
            // RAWINPUT's union is as large as RAWMOUSE.
            public ulong Unused;
        }

        [DllImport("user32.dll")]
        private static extern bool RegisterRawInputDevices(RawInputDevice[] devices, uint count, uint size);

        [DllImport("user32.dll")]
        private static extern uint GetRawInputData(IntPtr rawInput, uint command, out RawKeyboardInput data, ref uint size, uint headerSize);

        /// <summary>
        /// A key's scan code, with 0xE000 or 0xE100 added for its prefix, to the name that the key
        /// maps use.
        /// </summary>
        private Dictionary<int, string> keyNames = new Dictionary<int, string>();

        public RawInputHandler()
        {
            // The window's messages arrive on the UI thread.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                var window = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                HwndSource.FromHwnd(window).AddHook(WndProc);
                var keyboard = new RawInputDevice { UsagePage = 1, Usage = 6, Flags = RIDEV_INPUTSINK, Target = window };
                RegisterRawInputDevices(new[] { keyboard }, 1, (uint)Marshal.SizeOf(typeof(RawInputDevice)));
            }));
        }

        public void BuildDictionary()
        {
            // Scan codes 0x01 to 0x58 in order, "-" where no key of the layout sits.
            var plain = ("Esc 1 2 3 4 5 6 7 8 9 0 Minus Equals Backspace Tab Q W E R T Y U I O P LeftBracket RightBracket " +
                "Enter LeftCtrl A S D F G H J K L Semicolon Apostrophe Grave LeftShift Hash Z X C V B N M Comma Period Slash " +
                "RightShift NumMultiply LeftAlt Space CapsLock F1 F2 F3 F4 F5 F6 F7 F8 F9 F10 NumLock ScrollLock Num7 Num8 " +
                "Num9 NumMinus Num4 Num5 Num6 NumPlus Num1 Num2 Num3 Num0 NumDecimal - - Backslash F11 F12").Split(' ');
            for (int i = 0; i < plain.Length; i++)
            {
                keyNames[i + 1] = plain[i];
            }
            // The keys sent with a prefix, each as its prefixed code and its name.
            var prefixed = ("E01C NumEnter E01D RightCtrl E035 NumDivide E037 PrintScreen E038 RightAlt E047 Home E048 Up " +
                "E049 PageUp E04B Left E04D Right E04F End E050 Down E051 PageDown E052 Insert E053 Delete E05B LeftWin " +
                "E05C RightWin E05D Menu E020 Mute E02E VolumeDown E030 VolumeUp E010 PreviousTrack E022 PlayPause " +
                "E024 StopMedia E019 NextTrack E11D Pause").Split(' ');
            for (int i = 0; i < prefixed.Length; i += 2)
            {
                keyNames[Convert.ToInt32(prefixed[i], 16)] = prefixed[i + 1];
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_INPUT)
            {
                RawKeyboardInput input;
                var size = (uint)Marshal.SizeOf(typeof(RawKeyboardInput));
                // A key down only; VKey 0xFF marks the fake keys sent around Pause and others.
                if (GetRawInputData(lParam, RID_INPUT, out input, ref size, (uint)(8 + 2 * IntPtr.Size)) != uint.MaxValue
                    && (input.Flags & RI_KEY_BREAK) == 0 && input.VKey != 0xFF)
                {
                    var code = input.MakeCode | ((input.Flags & RI_KEY_E0) != 0 ? 0xE000 : 0) | ((input.Flags & RI_KEY_E1) != 0 ? 0xE100 : 0);
                    string name;
                    if (keyNames.TryGetValue(code, out name))
                    {
                        LightKey(name);
                    }
                }
            }
            return IntPtr.Zero;
        }

        private static void LightKey(string name)
        {
            var map = SelectedDevices.Keyboard?.Map;
            if (map == null)
            {
                return;
            }
            foreach (var layer in Layers.Collection)
            {
                if (layer.ID != "effectMaskReactive")
                {
                    continue;
                }
                for (int x = 0; x < layer.Width; x++)
                {
                    for (int y = 0; y < layer.Height; y++)
                    {
                        if (map.KeyNames[y, x] == name)
                        {
                            layer.ReactivePixels[x, y].SetNew();
                        }
                    }
                }
            }
        }
    }
}
