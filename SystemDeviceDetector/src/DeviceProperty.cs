/*
 * Holds the driver details the main window copies from one Win32_PnPSignedDriver WMI record whose
 * hardware ID matches its search.
 */
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace SystemDeviceDetector
{
    #region data structure
    public struct DeviceProperty
    {
        public string HardWareID;
        public string DeviceName;
        public string Location;
        public bool Started;
        public string Status;
    }

    #endregion
}
