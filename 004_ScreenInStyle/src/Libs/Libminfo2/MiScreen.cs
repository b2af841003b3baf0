using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace ScreenInStyle.Libs.Libminfo2
{
    /// <summary>
    /// Unknown comes first; the others follow the display orientation 0, 90, 180 and 270 degrees.
    /// </summary>
    public enum MiScreenRotation
    {
        Unknown,
        Rotation0,
        Rotation90,
        Rotation180,
        Rotation270,
    }

    /// <summary>
    /// One monitor attached to the desktop, named by its EDID. Lists every connected monitor,
    /// also those the monitor control library cannot reach.
    /// </summary>
    public class MiScreen
    {
        /// <summary>
        /// Monitor name from the EDID; empty when the EDID has none.
        /// </summary>
        public string Product { get; private set; } = string.Empty;
        public string Serial { get; private set; } = string.Empty;
        /// <summary>
        /// Three-letter EDID manufacturer id.
        /// </summary>
        public string Manufacturer { get; private set; } = string.Empty;
        public ushort ProductCode { get; private set; }
        public bool IsPrimary { get; private set; }
        /// <summary>
        /// Display device the monitor hangs on, e.g. \\.\DISPLAY1.
        /// </summary>
        public string VgaDeviceName { get; private set; } = string.Empty;
        /// <summary>
        /// Current resolution in pixels.
        /// </summary>
        public System.Windows.Size ScreenSize { get; private set; }
        public MiScreenRotation ScreenRotation { get; private set; }

        public static IReadOnlyList<MiScreen> AllScreens()
        {
            var screens = new List<MiScreen>();
            var adapter = new DISPLAY_DEVICE { cb = Marshal.SizeOf<DISPLAY_DEVICE>() };
            for (uint a = 0; EnumDisplayDevices(null, a, ref adapter, 0); a++)
            {
                if ((adapter.StateFlags & DISPLAY_DEVICE_ATTACHED_TO_DESKTOP) != 0)
                {
                    var mode = new DEVMODE { dmSize = (ushort)Marshal.SizeOf<DEVMODE>() };
                    bool hasMode = EnumDisplaySettings(adapter.DeviceName, ENUM_CURRENT_SETTINGS, ref mode);

                    var monitor = new DISPLAY_DEVICE { cb = Marshal.SizeOf<DISPLAY_DEVICE>() };
                    for (uint m = 0; EnumDisplayDevices(adapter.DeviceName, m, ref monitor, EDD_GET_DEVICE_INTERFACE_NAME); m++)
                    {
                        byte[]? edid = (monitor.StateFlags & DISPLAY_DEVICE_ACTIVE) != 0 ? readEdid(monitor.DeviceID) : null;
                        if (edid != null && edid.Length >= 128)
                        {
                            var screen = new MiScreen
                            {
                                IsPrimary = (adapter.StateFlags & DISPLAY_DEVICE_PRIMARY_DEVICE) != 0,
                                VgaDeviceName = adapter.DeviceName,
                                ScreenSize = hasMode ? new System.Windows.Size(mode.dmPelsWidth, mode.dmPelsHeight) : System.Windows.Size.Empty,
                                ScreenRotation = hasMode ? MiScreenRotation.Rotation0 + (int)mode.dmDisplayOrientation : MiScreenRotation.Unknown,
                            };
                            screen.parseEdid(edid);
                            screens.Add(screen);
                        }
                        monitor.cb = Marshal.SizeOf<DISPLAY_DEVICE>();
                    }
                }
                adapter.cb = Marshal.SizeOf<DISPLAY_DEVICE>();
            }

            return screens;
        }

        /// <summary>
        /// The device interface name \\?\DISPLAY#ENC2457#5&amp;1a2b&amp;0&amp;UID4352#{guid} names the
        /// registry key that holds the monitor's EDID.
        /// </summary>
        private static byte[]? readEdid(string deviceInterfaceName)
        {
            string[] parts = deviceInterfaceName.Split('#');
            if (parts.Length < 3)
            {
                return null;
            }

            string path = $@"SYSTEM\CurrentControlSet\Enum\DISPLAY\{parts[1]}\{parts[2]}\Device Parameters";
            using (RegistryKey? key = Registry.LocalMachine.OpenSubKey(path))
            {
                return key?.GetValue("EDID") as byte[];
            }
        }

        private void parseEdid(byte[] edid)
        {
            int id = (edid[8] << 8) | edid[9];
            Manufacturer = new string(new[] { (char)('A' - 1 + ((id >> 10) & 0x1F)), (char)('A' - 1 + ((id >> 5) & 0x1F)), (char)('A' - 1 + (id & 0x1F)) });
            ProductCode = (ushort)(edid[10] | (edid[11] << 8));
            uint serialNumber = BitConverter.ToUInt32(edid, 12);
            Serial = serialNumber != 0 ? serialNumber.ToString() : string.Empty;

            // Four 18-byte descriptors; 0xFC holds the monitor name, 0xFF the serial string.
            for (int offset = 54; offset <= 108; offset += 18)
            {
                if (edid[offset] == 0 && edid[offset + 1] == 0 && edid[offset + 2] == 0)
                {
                    string text = Encoding.ASCII.GetString(edid, offset + 5, 13).Split('\n')[0].Trim();
                    if (edid[offset + 3] == 0xFC)
                    {
                        Product = text;
                    }
                    else if (edid[offset + 3] == 0xFF)
                    {
                        Serial = text;
                    }
                }
            }
        }

        private const uint DISPLAY_DEVICE_ATTACHED_TO_DESKTOP = 0x00000001;
        private const uint DISPLAY_DEVICE_ACTIVE = 0x00000001;
        private const uint DISPLAY_DEVICE_PRIMARY_DEVICE = 0x00000004;
        private const uint EDD_GET_DEVICE_INTERFACE_NAME = 0x00000001;
        private const int ENUM_CURRENT_SETTINGS = -1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DISPLAY_DEVICE
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public uint StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public ushort dmSpecVersion;
            public ushort dmDriverVersion;
            public ushort dmSize;
            public ushort dmDriverExtra;
            public uint dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public uint dmDisplayOrientation;
            public uint dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public ushort dmLogPixels;
            public uint dmBitsPerPel;
            public uint dmPelsWidth;
            public uint dmPelsHeight;
            public uint dmDisplayFlags;
            public uint dmDisplayFrequency;
            public uint dmICMMethod;
            public uint dmICMIntent;
            public uint dmMediaType;
            public uint dmDitherType;
            public uint dmReserved1;
            public uint dmReserved2;
            public uint dmPanningWidth;
            public uint dmPanningHeight;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool EnumDisplayDevices(string? lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);
    }
}
