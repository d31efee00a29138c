/*
 * Managed layout of the Win32 DISPLAY_DEVICE record, with fixed-size inline character buffers,
 * passed by reference to display enumeration calls.
 */
using System.Runtime.InteropServices;

namespace IxviTra
{
    public struct DISPLAY_DEVICE
    {
        public int ByteCount;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceKey;

        public DISPLAY_DEVICE(int flags)
        {
            ByteCount = 0;
            StateFlags = flags;
            DeviceName = new string(' ', 32);
            DeviceString = new string(' ', 128);
            DeviceID = new string(' ', 128);
            DeviceKey = new string(' ', 128);
            // Marshal.SizeOf(this) is allowed only once every field is assigned, which is why
            // ByteCount is zeroed first and filled in last; the API reads it as the record size.
            ByteCount = Marshal.SizeOf(this);
        }
    }
}
