/*
 * Checks at window load, through a WMI query of signed drivers, whether a device with a fixed
 * hardware ID is present and on which bus. It keeps a test count and a detection count in the
 * registry across runs. When the device is found on "PCI bus 2", it writes a System event log
 * entry and starts a one-second countdown that ends in a forced restart through shutdown.exe.
 * Command-line switches choose a minimized window, the countdown length, a restart when the device
 * is not on that bus, and a debug mode that counts down instead of rebooting at once.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Xml.XPath;
using Microsoft.Win32;

namespace SystemDeviceDetector
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by every ShellExecute call, which replaces it with a new Process and disposes it
        /// in its finally block.
        /// </summary>
        private static Process process = new Process();

        /// <summary>
        /// Filled by GetDeviceInfo; the other fields keep the values of the last matching driver,
        /// while HardWareID ends holding the ID of the last driver examined.
        /// </summary>
        private DeviceProperty TargetDevice;

        /// <summary>
        /// Ticks once per second once started, driving the restart countdown shown on RestartPB.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Countdown length in seconds, defaulting to 10; "/TIME 30" makes it 30.
        /// </summary>
        private int ShutdownTime = 10;
        private int TimeCount;
        /// <summary>
        /// CurrentCount and DetectCount are loaded from and saved back to the registry, so they
        /// keep adding up across runs.
        /// </summary>
        private int CurrentCount;
        private int DetectCount;


        private string[] Args;
        private bool startMinimized;
        private bool RestartRequired;

        public MainWindow()
        {
            InitializeComponent();
            // old well-known technique to capture command line arguments
            string[] CommandLineCommands = System.Environment.GetCommandLineArgs();
            if (CommandLineCommands.Length > 1)
            {
                // Starts at 1 because index 0 holds the program path; switches are matched
                // case-insensitively, and any unknown argument is ignored.
                for (int i = 1; i != CommandLineCommands.Length; ++i)
                {
                    try
                    {
                        switch (CommandLineCommands[i].ToUpper())
                        {
                            case "/MINIMIZE":
                                {
                                    this.startMinimized = true;
                                    break;
                                }
                            case "/RESTART":
                                {
                                    this.RestartRequired = true;

                                    break;
                                }
                            case "/TIME":
                                {
                                    // This test is never true inside the loop, so "/TIME" as the
                                    // last argument makes the indexing below throw; the empty
                                    // catch then leaves ShutdownTime at 10, as it does for a
                                    // non-numeric value.
                                    if (i + 1 > CommandLineCommands.Length)
                                    {
                                        break;
                                    }

                                    // The value after /TIME is visited again by the loop as its
                                    // own argument, and it matches no case.
                                    this.ShutdownTime = Convert.ToInt32(CommandLineCommands[i + 1]);

                                    break;
                                }
                            case "/DEBUG":
                                {
                                    DebugFlag = true;
                                    break;
                                }
                        }
                    }
                    catch { }
                }
                // Only applied when at least one argument was given, since startMinimized can only
                // be set inside this block.
                if (startMinimized) { this.WindowState = WindowState.Minimized; }
            }

            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += _timer_Tick;

            // Empty strings rather than null keep the Contains call on Location in Window_Loaded
            // from throwing when a matched driver supplies no location.
            TargetDevice.HardWareID = "";
            TargetDevice.DeviceName = "";
            TargetDevice.Location = "";
            TargetDevice.Started = false;
            TargetDevice.Status = "";

            DSMessage.Content = "Auto-restart will be required in a few seconds to configure \nimportant system devices.\n\nPlease wait ...";
        }

        /// <summary>
        /// Forces a restart with no delay (/r /f /t 00), waiting for shutdown.exe with its window
        /// hidden; the exit code and output are not used.
        /// </summary>
        private void Shutdown()
        {
            string FileOut = "";
            ShellExecute("shutdown.exe", @"C:\Windows\System32", "/r /f /t 00", true, true, ref FileOut);
        }

        /// <summary>
        /// With ShutdownTime 10, the first tick shows 9, and the tenth shows 0 and then restarts
        /// the system and closes the window.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            TimeCount += 1;
            RestartPB.Content = (ShutdownTime - TimeCount).ToString();
            if (TimeCount >= ShutdownTime)
            {
                Shutdown();
                this.Close();
            }
        }

        /// <summary>
        /// Returns true if any driver's hardware ID contains the given string; later matches
        /// overwrite values from earlier ones.
        /// </summary>
        private bool GetDeviceInfo(string HardWareID)
        {
            bool ReturnValue = false;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPSignedDriver"))
            using (ManagementObjectCollection Drivers = searcher.Get())
            {
                foreach (var queryObj in Drivers)
                {
                    // A driver whose property read throws, for example on a null value, is
                    // skipped; a match already found stays true even if reading its properties
                    // fails partway.
                    try
                    {
                        TargetDevice.HardWareID = queryObj["HardWareID"].ToString();

                        if (TargetDevice.HardWareID.Contains(HardWareID))
                        {
                            ReturnValue = true;
                            // Only four properties are copied; their names are compared in upper
                            // case.
                            foreach (PropertyData PD in queryObj.Properties)
                            {
                                switch (PD.Name.ToUpper())
                                {
                                    case "DEVICENAME":
                                        {
                                            TargetDevice.DeviceName = PD.Value.ToString();
                                            break;
                                        }
                                    case "LOCATION":
                                        {
                                            TargetDevice.Location = PD.Value.ToString();
                                            break;
                                        }
                                    case "STARTED":
                                        {
                                            TargetDevice.Started = Convert.ToBoolean(PD.Value);
                                            break;
                                        }
                                    case "STATUS":
                                        {
                                            TargetDevice.Status = PD.Value.ToString();
                                            break;
                                        }
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            return ReturnValue;
        }

        /// <summary>
        /// To create an independent process to execute the file.
        /// </summary>
        /// <param name="FullFilePath">The Program file full path to execute</param>
        /// <param name="WorkingDirectory">The working directory of the program</param>
        /// <param name="Argument">The Argument to be bassed into the program to exacute</param>
        /// <param name="CreateNoWindow">To run the file with no window display</param>
        /// <param name="Wait">To run the file with wait approach</param>
        /// <param name="StringOut">The output of the file if Wait is true and CreateNoWindow is true</param>
        /// <returns>the return ErrorCode of the file</returns>
        private int ShellExecute(string FullFilePath, string WorkingDirectory, string Argument, bool CreateNoWindow, bool Wait, ref string StringOut)
        {
            // Returns 0 on success, the nonzero exit code when waiting, or -1 if anything throws,
            // including the start itself.
            try
            {
                ProcessStartInfo ProcessInfo = new ProcessStartInfo();

                //Setting the process info
                process = new Process();
                process.StartInfo = ProcessInfo;
                process.StartInfo.FileName = FullFilePath;
                process.StartInfo.Arguments = Argument;

                if (!String.IsNullOrEmpty(WorkingDirectory))
                {
                    process.StartInfo.WorkingDirectory = WorkingDirectory;
                }

                // Only this branch redirects standard output, and reading StandardOutput without
                // redirection throws; so without CreateNoWindow the output reads below end in the
                // catch and return -1.
                if (CreateNoWindow)
                {
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.StandardOutputEncoding = System.Text.Encoding.ASCII;//for getting the output
                }
                else
                {
                    process.StartInfo.CreateNoWindow = false;
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                }

                //To sart the process

                process.Start();

                if (Wait)
                {
                    process.WaitForExit(); // waits until your process ends;

                    if (process.ExitCode != 0)
                    {
                        // Exit code 1602 returns without reading the output.
                        if (process.ExitCode == 1602) // Will not start if user clicked cancel button
                        {
                            return process.ExitCode;
                        }
                        StringOut = process.StandardOutput.ReadToEnd();
                        return process.ExitCode;
                    }
                    else
                    {
                        StringOut = process.StandardOutput.ReadToEnd();

                    }
                }
                else
                {
                    // Without waiting, ReadToEnd still blocks until the process closes its output
                    // stream.
                    StringOut = process.StandardOutput.ReadToEnd();
                }

                return 0;
            }
            catch
            {
                return -1;
            }
            finally
            {
                // Runs on every return path, including the exception path.
                process.Dispose();
            }
        }

        /// <summary>
        /// To record the detected device into the system event log
        /// </summary>
        private void ApplicationEventRecord()
        {
            // Writes the device name, location and both counters as an entry under its own source
            // in the System log, creating that source first if needed.
            try
            {
                string SourceWrite = "System Device Detetion";
                string LogWrite = "System";
                string EventMessage = "System Detected the \"" + TargetDevice.DeviceName + "\" be found at " + TargetDevice.Location + "\n\nCurrent Test Counter is " + CurrentCount.ToString() + "\nDetected Counter is " + DetectCount.ToString();

                if (!EventLog.SourceExists(SourceWrite))
                {
                    EventLog.CreateEventSource(SourceWrite, LogWrite);
                }

                EventLog.WriteEntry(SourceWrite, EventMessage);
            }
            catch (Exception ex)
            {
                // Wrapped and rethrown; Window_Loaded does not catch it, so a failure here escapes
                // the Loaded handler before the countdown starts.
                throw new Exception("ApplicationEventRecord function failed.", ex);
            }
        }

        /// <summary>
        /// Stores both counters as DWORD values under one HKLM key, so the next run continues from
        /// them.
        /// </summary>
        private void RecordRecoveryData()
        {
            try
            {
                RegistryClass.WriteRegistryKey(RegistryClass.RegistryType.LOCAL_MACHINE, @"SOFTWARE\DRARIROMotion\PlatformMaintenanceKit\Device Detection", "Count", CurrentCount, Microsoft.Win32.RegistryValueKind.DWord);
                RegistryClass.WriteRegistryKey(RegistryClass.RegistryType.LOCAL_MACHINE, @"SOFTWARE\DRARIROMotion\PlatformMaintenanceKit\Device Detection", "Detected", DetectCount, Microsoft.Win32.RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                throw new Exception("ApplicationEventRecord function failed.", ex);
            }
        }

        /// <summary>
        /// Set by the /DEBUG switch; it replaces the immediate restart with a message and the
        /// countdown.
        /// </summary>
        private bool DebugFlag;
        /// <summary>
        /// Decides, from the detection result and the /RESTART and /DEBUG switches, whether to
        /// count down, restart now, or just close.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Stays true unless the device is found on PCI bus 2 in this run.
            bool StartupShutdown = true;

            string TestCount = Convert.ToString(RegistryClass.ReadRegistryKey(RegistryClass.RegistryType.LOCAL_MACHINE, @"SOFTWARE\DRARIROMotion\PlatformMaintenanceKit\Device Detection", "Count"));
            string DetectedCount = Convert.ToString(RegistryClass.ReadRegistryKey(RegistryClass.RegistryType.LOCAL_MACHINE, @"SOFTWARE\DRARIROMotion\PlatformMaintenanceKit\Device Detection", "Detected"));


            // An empty string, for example from a value that does not exist yet, leaves the
            // counter at 0.
            if (!String.IsNullOrEmpty(TestCount))
            {
                this.CurrentCount = Convert.ToInt32(TestCount);
            }

            if (!String.IsNullOrEmpty(DetectedCount))
            {
                this.DetectCount = Convert.ToInt32(DetectedCount);
            }



            // A substring match, so any driver whose hardware ID includes this text counts.
            if (GetDeviceInfo(@"VEN_8086&DEV_1533"))
            {
                this.CurrentCount++;
                // Also a substring test, so a location such as "PCI bus 20" passes as well.
                if (TargetDevice.Location.Contains(@"PCI bus 2"))
                {
                    this.DetectCount++;

                    ApplicationEventRecord();

                    // The countdown leaves the window open so that RestartPB can cancel it.
                    _timer.Start();

                    StartupShutdown = false;
                }

                // The counters are saved only when the device is found; the not-found branch
                // closes without saving.
                RecordRecoveryData();

                // With /RESTART and the device not on PCI bus 2, debug mode counts down and normal
                // mode restarts at once; when the device was detected, this block does nothing and
                // the countdown already started keeps running.
                if (RestartRequired)
                {
                    if (StartupShutdown)
                    {

                        if (DebugFlag)
                        {
                            DSMessage.Content = "System devices are working fine.";
                            _timer.Start();
                            return;
                        }
                        else
                        {
                            Shutdown();
                            return;
                        }
                    }
                }
                else
                {
                    // Without /RESTART, a device not on PCI bus 2 just closes the window.
                    if (StartupShutdown)
                    {
                        DSMessage.Content = "System devices are working fine.";
                        this.Close();
                        return;
                    }

                }
            }
            else
            {
                DSMessage.Content = "System devices are working fine.";
                this.Close();
            }
        }

        /// <summary>
        /// While the countdown runs, a click stops it and relabels the button; any click while the
        /// timer is stopped restarts the system at once.
        /// </summary>
        private void RestartPB_Click(object sender, RoutedEventArgs e)
        {
            if (_timer.IsEnabled)
            {
                _timer.Stop();
                RestartPB.Content = "Restart";
                return;
            }

            Shutdown();


        }
    }
}
