/*
 * Records messages and exceptions in a dedicated Windows event log, and can show one top-most
 * error box per run. Each write first checks that the eventlog services key is readable in the
 * machine's native registry view and skips logging otherwise. The event source is registered on
 * first use, and the product name and version are appended to every entry. The overload taking
 * only an exception ends the process after logging, and any failure while logging is rethrown
 * wrapped as "Tool failed".
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;
using SystemDeviceDetector;

namespace IxviTra
{
    class EventClass
    {
        /// <summary>
        /// Cleared after the first box, so later errors in the same run are logged silently.
        /// </summary>
        private static bool ShowWriteEventLog = true;
        // This value is used as the Event Viewer log name
        private static string EventLogName = "DRARIRO Motion Platform Maintenance Kit";
        // To register a new source under the Application event log 
        // SourceName must be unique
        private static string EventSourceName = "DALMEMEX";
        static bool Is64BitSystem = false;

        /// <summary>
        /// Opens HKLM in the 64-bit view on 64-bit Windows so a 32-bit process sees the real key
        /// rather than the redirected one; any failure reads as false.
        /// </summary>
        public static bool EventLogRegistryExist()
        {
            try
            {
                RegistryKey regKey = null;
                RegistryView View = RegistryView.Registry32;
                try
                {
                    // The assignment inside the condition both stores the result in Is64BitSystem
                    // and tests it.
                    if (Is64BitSystem = Environment.Is64BitOperatingSystem)
                    {
                        View = RegistryView.Registry64;
                    }
                }
                catch { }

                regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, View);
                using (RegistryKey regKeyCur = regKey.OpenSubKey(@"SYSTEM\CurrentControlSet\services\eventlog"))
                {
                    if (regKeyCur == null)
                        return false;
                    else
                        return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public static void WriteEventLog(string EventMessage, EventLogEntryType EventType)
        {
            WriteEventLog(EventMessage, EventType, false);
        }

        public static void WriteEventLog(string EventMessage, EventLogEntryType EventType, bool IsShow)
        {
            try
            {
                if (EventLogRegistryExist())
                {
                    using (EventLog Log = new EventLog(EventLogName))
                    {
                        //If source name not exist then create a new one.
                        if (!EventLog.SourceExists(EventSourceName))
                        {
                            EventSourceCreationData Source = new EventSourceCreationData(EventSourceName, EventLogName);
                            // Registering a source writes under HKLM, which needs administrative
                            // rights; without them this throws and surfaces as "Tool failed".
                            EventLog.CreateEventSource(Source);
                        }

                        Log.Source = EventSourceName;
                        EventMessage = EventMessage + "\n\n" + Application.ProductName + "Version:" + Application.ProductVersion;
                        Log.WriteEntry(EventMessage, EventType);
                        Log.Close();
                    }
                }
                // The box appears only when asked for and only once, whether or not the entry was
                // written.
                if (IsShow)
                {
                    if (ShowWriteEventLog)
                    {
                        TopMostMessageBoxClass.Show("Error detected!\n\nPlease see the Windows Event Logger to know more details.", EventSourceName, MessageBoxIcon.Error);
                        ShowWriteEventLog = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw (new System.Exception("Tool failed", ex));
            }
        }

        /// <summary>
        /// Logs without a message box and then exits with code 0, so a caller never resumes after
        /// this call.
        /// </summary>
        public static void WriteEventLog(Exception Error)
        {
            WriteEventLog(Error, false);
            Environment.Exit(0);
        }

        public static void WriteEventLog(Exception Error, bool IsShow)
        {
            try
            {
                if (EventLogRegistryExist())
                {
                    using (EventLog Log = new EventLog(EventLogName))
                    {
                        //If source name not exist then create a new one.
                        if (!EventLog.SourceExists(EventSourceName))
                        {
                            EventSourceCreationData Source = new EventSourceCreationData(EventSourceName, EventLogName);
                            EventLog.CreateEventSource(Source);
                        }

                        Log.Source = EventSourceName;
                        // Entry text is the message, the exception's Source and its stack trace on
                        // separate lines, then the product name and version.
                        string EventMessage = Error.Message + "\n";
                        EventMessage += Error.Source;
                        EventMessage += "\n";
                        EventMessage += Error.StackTrace;
                        EventMessage = EventMessage + "\n\n" + Application.ProductName + "Version:" + Application.ProductVersion;
                        Log.WriteEntry(EventMessage, EventLogEntryType.Error);
                        Log.Close();
                    }
                }
                if (IsShow)
                {
                    if (ShowWriteEventLog)
                    {
                        TopMostMessageBoxClass.Show("Error detected!\n\nPlease see the Windows Event Logger to know more details.", EventSourceName, MessageBoxIcon.Error);
                        ShowWriteEventLog = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, including one from the message box, is rethrown with the original
                // kept as InnerException.
                throw (new System.Exception("Tool failed", ex));
            }
        }
    }


}
