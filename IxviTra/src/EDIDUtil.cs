/*
 * Collects the identification block of every present monitor and decodes it into
 * MonitorInforStruct records. GetEDID walks display adapters and their outputs with
 * EnumDisplayDevices. On the first output that is attached to the desktop and is not mirroring, it
 * calls GetActualEDID, which opens the hardware registry key of every present monitor-class device
 * and passes each key it can open to PullEDID. PullEDID decodes fixed byte offsets of the standard
 * EDID layout, and that single pass already covers all monitors.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxviTra
{
#pragma warning disable 649
    /// <summary>
    /// One monitor's decoded data, every field held as display text; PullEDID sets all of them,
    /// using empty strings for a name or maker text the block does not carry.
    /// </summary>
    public class MonitorInforStruct
    {
        public string VESA_MonitorID { get; set; }
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public string ManufacturerID { get; set; }
        public string ProductID { get; set; }
        public string ManufactureWeek { get; set; }
        public string MaximumResolution { get; set; }
        public string FullEDID { get; set; }
    }

    static class EDIDUtil
    {
        // values for the 'options' parameter for SetupDiGetClassDevsEx
        private const int DIGCF_PRESENT = 0x00000002; // only currently present devices
        /// <summary>
        /// Win32 code for an index past the last item; it ends both the device loop in
        /// GetActualEDID and the value loop in PullEDID.
        /// </summary>
        private const int ERROR_NO_MORE_ITEMS = 0x00000103;
        private const int ERROR_SUCCESS = 0x00000000;
        private const int DICS_FLAG_GLOBAL = 0x00000001;
        private const int DIREG_DEV = 0x00000001;
        private const Int32 KEY_READ = 0x20019;
        /// <summary>
        /// What SetupDiOpenDevRegKey returns for a device key it cannot open.
        /// </summary>
        private static readonly UIntPtr INVALID_HANDLE_VALUE = new UIntPtr(UIntPtr.Size == 8 ? ulong.MaxValue : uint.MaxValue);

        // values for the fields in the display_device struct
        public struct DISPLAY_DEVICE
        {
            /// <summary>
            /// StateFlags is typed as the flag enum so GetEDID can test bits by name; ByteCount
            /// must hold Marshal.SizeOf of this struct before each EnumDisplayDevices call.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public int ByteCount;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            [MarshalAs(UnmanagedType.U4)]
            public DisplayDeviceStateFlags StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        [Flags()]
        public enum DisplayDeviceStateFlags : int
        {
            /// <summary>The device is part of the desktop.</summary>
            AttachedToDesktop = 0x1,
            MultiDriver = 0x2,
            /// <summary>The device is the primary desktop device.</summary>
            PrimaryDevice = 0x4,
            /// <summary>Represents a pseudo device used to mirror application drawing for remoting or other purposes.</summary>
            MirroringDriver = 0x8,
            /// <summary>The device is VGA compatible.</summary>
            VGACompatible = 0x10,
            /// <summary>The device is removable; it cannot be the primary display.</summary>
            Removable = 0x20,
            /// <summary>The device has more display modes than its output devices support.</summary>
            ModesPruned = 0x8000000,
            Remote = 0x4000000,
            Disconnect = 0x2000000
        }


        // the GUID to pass as first parameter to SetupDiGetClassDevsEx to get monitor information
        static Guid GUID_CLASS_MONITOR = new Guid(0x4d36e96e, 0xe325, 0x11ce, 0xbf, 0xc1, 0x08, 0x00, 0x2b, 0xe1, 0x03, 0x18);

        /// <summary>
        /// used for SetupDiEnumDeviceInfo 3rd parameter
        /// </summary>
        public struct SP_DEVINFO_DATA
        {
            /// <summary>
            /// cbSize must equal the marshalled size before SetupDiEnumDeviceInfo fills the rest;
            /// Reserved is pointer-sized, so that size differs between 32- and 64-bit processes and
            /// is computed at run time.
            /// </summary>
            public int cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        // import the needed methods from setupapi.dll
        [DllImport("setupapi.dll")]
        internal static extern IntPtr SetupDiGetClassDevsEx(
                        IntPtr ClassGuid, // class GUID
                        [MarshalAs(UnmanagedType.LPStr)] string enumerator,
                        IntPtr hwndParent, // Parent
                        Int32 Flags, // Flags
                        IntPtr DeviceInfoSet, // Device info, DIF
                        [MarshalAs(UnmanagedType.LPStr)] string MachineName,
                        IntPtr Reserved);

        [DllImport("setupapi.dll")]
        internal static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern int SetupDiEnumDeviceInfo(
                        IntPtr DeviceInfoSet,
                        int MemberIndex,
                        ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("Setupapi", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern UIntPtr SetupDiOpenDevRegKey(IntPtr hDeviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, int scope, int hwProfile, int keyType, int samDesired);

        /// <summary>
        /// With a null device name this enumerates adapters; with an adapter's DeviceName it
        /// enumerates that adapter's outputs; it returns false once the index passes the last one.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum,
                                         ref DISPLAY_DEVICE lpDisplayDevice,
                                         uint dwFlags);
        /// <summary>
        /// lpcValueName counts characters and lpcbData bytes; both are in/out and come back holding
        /// the actual lengths, so PullEDID resets them before every call.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern uint RegEnumValue(
            UIntPtr hKey,
            uint dwIndex,
            System.Text.StringBuilder lpValueName,
            ref uint lpcValueName,
            IntPtr lpReserved,
            IntPtr lpType,
            IntPtr lpData,
            ref Int32 lpcbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegCloseKey(UIntPtr hKey);

        /// <summary>
        /// Returns the decoded monitors, an empty list when no output qualifies; an exception goes
        /// to EventClass, whose single-argument WriteEventLog ends the process.
        /// </summary>
        public static List<MonitorInforStruct> GetEDID()
        {
            try
            {
                List<MonitorInforStruct> Monitors = new List<MonitorInforStruct>();
                IntPtr GuidIntPtr = Marshal.AllocHGlobal(Marshal.SizeOf(GUID_CLASS_MONITOR));
                Marshal.StructureToPtr(GUID_CLASS_MONITOR, GuidIntPtr, false);
                IntPtr hDevInfo = SetupDiGetClassDevsEx(GuidIntPtr, null, IntPtr.Zero, DIGCF_PRESENT, IntPtr.Zero, null, IntPtr.Zero);
                DISPLAY_DEVICE d = new DISPLAY_DEVICE();
                bool Done = false;
                uint DeviceIndex = 0;
                string DeviceID;
                d.ByteCount = Marshal.SizeOf(typeof(DISPLAY_DEVICE));

                while (EnumDisplayDevices(null, DeviceIndex, ref d, 0))
                {
                    if (Done)
                        break;
                    DISPLAY_DEVICE dd = new DISPLAY_DEVICE();
                    dd.ByteCount = Marshal.SizeOf(typeof(DISPLAY_DEVICE));
                    uint DevNum = 0;
                    // Done is tested on every pass, so a successful GetActualEDID stops this loop
                    // and then the outer one.
                    while (EnumDisplayDevices(d.DeviceName, DevNum, ref dd, 0) && !Done)
                    {
                        // Only desktop outputs that are not mirroring pseudo-devices start the
                        // registry scan: StateFlags 0x1 qualifies, 0x9 does not.
                        if ((dd.StateFlags & DisplayDeviceStateFlags.AttachedToDesktop) != 0 && (dd.StateFlags & DisplayDeviceStateFlags.MirroringDriver) == 0)
                        {
                            Done = GetActualEDID(out DeviceID, Monitors);
                        }
                        DevNum++;
                        dd = new DISPLAY_DEVICE();
                        dd.ByteCount = Marshal.SizeOf(typeof(DISPLAY_DEVICE));
                    }

                    DeviceIndex++;
                    d = new DISPLAY_DEVICE();
                    d.ByteCount = Marshal.SizeOf(typeof(DISPLAY_DEVICE));
                }
                Marshal.FreeHGlobal(GuidIntPtr);
                SetupDiDestroyDeviceInfoList(hDevInfo);
                return Monitors;
            }
            catch (Exception ex)
            {
                EventClass.WriteEventLog(ex);
                return null;
            }
        }

        /// <summary>
        /// Fills MonitorList from every present monitor-class device and returns true, or false
        /// after logging; DeviceID is only ever set to an empty string.
        /// </summary>
        private static Boolean GetActualEDID(out string DeviceID, List<MonitorInforStruct> MonitorList)
        {
            IntPtr GuidIntPtr = Marshal.AllocHGlobal(Marshal.SizeOf(GUID_CLASS_MONITOR));
            Marshal.StructureToPtr(GUID_CLASS_MONITOR, GuidIntPtr, false);
            IntPtr hDevInfo = SetupDiGetClassDevsEx(GuidIntPtr, null, IntPtr.Zero, DIGCF_PRESENT, IntPtr.Zero, null, IntPtr.Zero);
            DeviceID =string.Empty;
            try
            {
                // Stops once the last Win32 error is ERROR_NO_MORE_ITEMS, which
                // SetupDiEnumDeviceInfo sets when i passes the last device: with two monitors,
                // indexes 0 and 1 succeed and index 2 ends the loop.
                for (int i = 0; (Marshal.GetLastWin32Error() != ERROR_NO_MORE_ITEMS); i++)
                {
                    SP_DEVINFO_DATA deviceInfoData = new SP_DEVINFO_DATA();
                    deviceInfoData.cbSize = Marshal.SizeOf(typeof(SP_DEVINFO_DATA));
                    if (SetupDiEnumDeviceInfo(hDevInfo, i, ref deviceInfoData) > 0)
                    {
                        UIntPtr hDevRegKey = SetupDiOpenDevRegKey(hDevInfo, ref deviceInfoData, DICS_FLAG_GLOBAL, 0, DIREG_DEV, KEY_READ);
                        // A device whose key cannot be opened has no EDID to read and is skipped.
                        if (hDevRegKey == INVALID_HANDLE_VALUE)
                            continue;
                        // PullEDID yields null when the key holds no EDID value, so such devices
                        // add nothing.
                        MonitorInforStruct Monitor = PullEDID(hDevRegKey);
                        if (Monitor != null)
                        {
                            MonitorList.Add(Monitor);
                        }
                        RegCloseKey(hDevRegKey);
                    }
                }
                Marshal.FreeHGlobal(GuidIntPtr);
                SetupDiDestroyDeviceInfoList(hDevInfo);
                return true;
            }
            catch (Exception ex)
            {
                EventClass.WriteEventLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Enumerates the key's values by index until RegEnumValue reports ERROR_NO_MORE_ITEMS and
        /// decodes every value whose name contains "EDID"; if several match the last wins, and null
        /// is returned when none does.
        /// </summary>
        private static MonitorInforStruct PullEDID(UIntPtr hDevRegKey)
        {
            try
            {
                MonitorInforStruct MonitorInfor = null;
                uint lpcbValueName = 128;
                uint ErrorCode = 1;
                StringBuilder lpValueName = new StringBuilder(128);
                byte[] lpData = new byte[1024];
                IntPtr ptrData = Marshal.AllocHGlobal(lpData.Length);
                Marshal.Copy(lpData, 0, ptrData, lpData.Length);
                int ptrLength = 1024;
                uint i = 0;
                while (ErrorCode != ERROR_NO_MORE_ITEMS)
                {
                    lpcbValueName = 128;
                    ptrLength = 1024;
                    ErrorCode = RegEnumValue(hDevRegKey, i, lpValueName, ref lpcbValueName, IntPtr.Zero, IntPtr.Zero, ptrData, ref ptrLength);
                    string ValueName = lpValueName.ToString();
                    if (ErrorCode == ERROR_SUCCESS && ValueName.Contains("EDID") && (ptrLength >= 1))
                    {
                        // Decoding reads fixed offsets up to byte 107, so a value shorter than 108
                        // bytes throws and is handled by the catch below.
                        byte[] output = new byte[ptrLength];
                        Marshal.Copy(ptrData, output, 0, ptrLength);
                        // ASCII gives one character per byte, so string offsets equal byte
                        // offsets; bytes above 127 become '?', which the text fields strip along
                        // with NULs.
                        string EDIDText = System.Text.Encoding.ASCII.GetString(output);
                        MonitorInfor = new MonitorInforStruct();
                        // Byte 75 is the tag of the descriptor block starting at byte 72; 255
                        // (0xFF) marks a text serial number whose characters begin at byte 77.
                        int DescriptorTag = output[75];
                        if (DescriptorTag == 255)
                        {
                            MonitorInfor.SerialNumber = EDIDText.Substring(77, 13).Trim().Replace("\0", string.Empty).Replace("?", string.Empty);
                        }
                        else
                        {
                            // Otherwise the serial is the little-endian 32-bit number at bytes 12
                            // to 15: hex bytes 78 56 34 12 give 0x12345678, printed as 305419896.
                            uint Serial = 0;
                            Serial = (uint)output[15] << 24;
                            Serial = Serial + ((uint)output[14] << 16);
                            Serial = Serial + ((uint)output[13] << 8);
                            Serial = Serial + output[12];
                            MonitorInfor.SerialNumber = Serial.ToString();
                        }

                        // Byte 93 tags the block starting at byte 90: 252 (0xFC) holds the monitor
                        // name, 254 (0xFE) free text stored as Manufacturer; either text starts at
                        // byte 95 and 13 characters are taken.
                        DescriptorTag = output[93];
                        switch (DescriptorTag)
                        {
                            case 252:
                                MonitorInfor.Name = EDIDText.Substring(95, 13).Trim().Replace("\0", string.Empty).Replace("?", string.Empty);
                                MonitorInfor.Manufacturer = "";
                                break;
                            case 254:
                                MonitorInfor.Manufacturer = EDIDText.Substring(95, 13).Trim().Replace("\0", string.Empty).Replace("?", string.Empty);
                                MonitorInfor.Name = "";
                                break;
                            default:
                                MonitorInfor.Manufacturer = "";
                                MonitorInfor.Name = "";
                                break;
                        }

                        // Bytes 8 and 9 pack three 5-bit letters where 1 means 'A', so adding 64
                        // gives ASCII; hex bytes 04 21 yield 1, 1, 1 and decode to "AAA".
                        byte[] ManufacturerLetters = new byte[3];
                        ManufacturerLetters[0] = Convert.ToByte((output[8] & 0x7C) >> 2);
                        ManufacturerLetters[0] += 64;
                        ManufacturerLetters[1] = Convert.ToByte((output[8] & 0x3) << 3);
                        ManufacturerLetters[1] += Convert.ToByte((output[9] & 0xE0) >> 5);
                        ManufacturerLetters[1] += 64;
                        ManufacturerLetters[2] = Convert.ToByte(output[9] & 0x1F);
                        ManufacturerLetters[2] += 64;
                        MonitorInfor.ManufacturerID = System.Text.Encoding.ASCII.GetString(ManufacturerLetters);
                        // The product code is little-endian and printed high byte first: byte 10 =
                        // 0x34 and byte 11 = 0x12 give "0x1234".
                        MonitorInfor.ProductID = "0x" + output[11].ToString("X2") + output[10].ToString("X2");
                        MonitorInfor.VESA_MonitorID = (MonitorInfor.ManufacturerID + MonitorInfor.ProductID).Replace("0x", string.Empty);
                        // Byte 16 is the week, printed with two digits, and byte 17 counts years
                        // from 1990.
                        MonitorInfor.ManufactureWeek = output[16].ToString("00") + "/" + (output[17] + 1990);

                        int Horizontal = 0;
                        int Vertical = 0;
                        // Active size from the first detailed timing block at byte 54: low 8 bits
                        // at 56 and 59, high 4 bits in the top nibbles of 58 and 61; bytes 0x80,
                        // 0x70, 0x38, 0x40 give 1792+128 by 1024+56, so "1920x1080".
                        Horizontal = (output[58] & 0xf0) << 4;
                        Horizontal += output[56];
                        Vertical = (output[61] & 0xf0) << 4;
                        Vertical += output[59];
                        MonitorInfor.MaximumResolution = Horizontal.ToString() + "x" + Vertical.ToString();
                        MonitorInfor.FullEDID = BitConverter.ToString(output);
                    }
                    i++;
                }
                Marshal.FreeHGlobal(ptrData);
                return MonitorInfor;
            }
            catch (Exception ex)
            {
                EventClass.WriteEventLog(ex);
                return null;
            }
        }
    }
}
