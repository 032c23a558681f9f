// Stand-in for the Elmetec device driver, which can't be had here. It lists one keyboard and one
// mouse, opens them to handles, and takes the reports written to an open handle. It has no LEDs to
// light, so a report goes no further.
namespace ElmetecDriver
{
    using System;
    using System.Collections.Generic;

    public class DeviceInfo
    {
        public string Name;
        public bool IsKeyboard;

        public DeviceInfo(string name, bool isKeyboard)
        {
            Name = name;
            IsKeyboard = isKeyboard;
        }
    }

    public static class Driver
    {
        private static readonly DeviceInfo[] attached =
        {
            new DeviceInfo("Elmetec Keyboard", true),
            new DeviceInfo("Elmetec Mouse", false)
        };
        private static readonly Dictionary<IntPtr, DeviceInfo> openDevices = new Dictionary<IntPtr, DeviceInfo>();
        private static int lastHandle;

        public static DeviceInfo[] ListDevices()
        {
            return (DeviceInfo[])attached.Clone();
        }

        /// <summary>
        /// Opens an attached device by name. A device that isn't attached gives IntPtr.Zero.
        /// </summary>
        public static IntPtr Open(string name)
        {
            var device = Array.Find(attached, d => d.Name == name);
            if (device == null)
            {
                return IntPtr.Zero;
            }
            lock (openDevices)
            {
                var handle = new IntPtr(++lastHandle);
                openDevices[handle] = device;
                return handle;
            }
        }

        /// <summary>
        /// Takes a report for an open device. False when the handle isn't open or the report is empty.
        /// </summary>
        public static bool Write(IntPtr handle, byte[] report)
        {
            lock (openDevices)
            {
                return report.Length > 0 && openDevices.ContainsKey(handle);
            }
        }
    }
}
