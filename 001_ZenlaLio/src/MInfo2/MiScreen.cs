using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ZenlaLio.MInfo2
{
    /// <summary>
    /// Display id of the operating system for one screen.
    /// </summary>
    public record struct DeviceIdentifier(uint Value)
    {
        public override string ToString() => Value.ToString();
    }

    public record struct MiPoint(int X, int Y);

    public record struct MiSize(int Width, int Height);

    public record struct MiRect(MiPoint Origin, MiSize Size);

    /// <summary>
    /// One screen of the display list of the native minfo2 library, with the EDID data of its
    /// monitor.
    /// </summary>
    public class MiScreen
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct MI_SCREEN
        {
            public int x, y, width, height, rotation;
            public bool primary;
            public uint productCode, displayId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)] public string manufacturer;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string product;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string serial;
        }

        [DllImport("minfo2")]
        static extern int MiGetScreenCount();

        [DllImport("minfo2")]
        static extern EmError MiGetScreen(int index, ref MI_SCREEN screen);

        public MiRect Bounds { get; }
        public DeviceIdentifier DeviceIdentifier { get; }
        public bool IsPrimary { get; }
        public string Manufacturer { get; }
        public string Product { get; }
        public uint ProductCode { get; }
        public string Serial { get; }
        public Rotation ScreenRotation { get; }

        MiScreen(MI_SCREEN screen)
        {
            Bounds = new MiRect(new MiPoint(screen.x, screen.y), new MiSize(screen.width, screen.height));
            DeviceIdentifier = new DeviceIdentifier(screen.displayId);
            IsPrimary = screen.primary;
            Manufacturer = screen.manufacturer;
            Product = screen.product;
            ProductCode = screen.productCode;
            Serial = screen.serial;
            ScreenRotation = screen.rotation is 0 or 90 or 180 or 270 ? (Rotation)screen.rotation : Rotation.Unknown;
        }

        /// <summary>
        /// The screens connected now, read afresh on every call.
        /// </summary>
        public static IReadOnlyList<MiScreen> AllScreens()
        {
            return Enumerable.Range(0, MiGetScreenCount())
                .Select(index =>
                {
                    var screen = new MI_SCREEN();
                    return MiGetScreen(index, ref screen) == EmError.EM_SUCCESS ? new MiScreen(screen) : null;
                })
                .Where(x => x != null)
                .ToList();
        }
    }
}
