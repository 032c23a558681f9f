namespace TorveDor.EngineComponents
{
    using System;
    using ElmetecDriver;

    /// <summary>
    /// Encodes the colours into the devices' reports and writes them through the driver. The
    /// first byte of a report is its command:
    /// 0x01 keyboard, 512 colours: LEDs 0..143, 9 bits each (red, green, blue, 3 bits each, red
    ///      highest), LED n from bit 9n of the bytes after the command, lowest bit first.
    /// 0x02 keyboard, 16M colours: LEDs 0..143, 3 bytes each (red, green, blue).
    /// 0x03 mouse: its lights 0..4 (KeyData 144..148), 3 bytes each (red, green, blue).
    /// 0x04 restore: the device goes back to its own lighting.
    /// </summary>
    public class DeviceOutput
    {
        public void UpdateKeyboard(IntPtr pointer, KeyData[] keys)
        {
            var report = new byte[1 + 144 * 9 / 8];
            report[0] = 0x01;
            for (int n = 0; n < 144; n++)
            {
                var c = keys[n].KeyColor;
                var value = (c.R >> 5) << 6 | (c.G >> 5) << 3 | c.B >> 5;
                var bit = 9 * n;
                report[1 + bit / 8] |= (byte)(value << bit % 8);
                report[2 + bit / 8] |= (byte)(value >> (8 - bit % 8));
            }
            Driver.Write(pointer, report);
        }

        public void UpdateKeyboard16M(IntPtr pointer, KeyData[] keys)
        {
            Driver.Write(pointer, RgbReport(0x02, keys, 0, 144));
        }

        public void UpdateMouse(IntPtr pointer, KeyData[] keys)
        {
            Driver.Write(pointer, RgbReport(0x03, keys, 144, 5));
        }

        public void RestoreKeyboard(IntPtr pointer)
        {
            Driver.Write(pointer, new byte[] { 0x04 });
        }

        public void RestoreMouse(IntPtr pointer)
        {
            Driver.Write(pointer, new byte[] { 0x04 });
        }

        private static byte[] RgbReport(byte command, KeyData[] keys, int first, int count)
        {
            var report = new byte[1 + 3 * count];
            report[0] = command;
            for (int n = 0; n < count; n++)
            {
                report[1 + 3 * n] = keys[first + n].KeyColor.R;
                report[2 + 3 * n] = keys[first + n].KeyColor.G;
                report[3 + 3 * n] = keys[first + n].KeyColor.B;
            }
            return report;
        }
    }
}
