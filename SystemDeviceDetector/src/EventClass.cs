/*
 * Writes messages and exceptions into a dedicated Windows event log under one fixed source,
 * optionally followed by a single top-most error box per process. Each write first calls
 * EventLogRegistryExist and skips the entry when the eventlog services key cannot be read. The
 * source is registered on the first write that finds it missing, and the product name and version
 * are appended to every entry. Any failure along the way, including one from the box, is rethrown
 * wrapped as "Tool failed".
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Diagnostics.Eventing.Reader;
using Microsoft.Win32;
using System.Runtime.Serialization.Json;

namespace SystemDeviceDetector
{
    class EventClass
    {
        //var
        private static bool ShowWriteEventLog = true;
        /// <summary>
        /// The source is registered into this log, so when this code creates the source, entries
        /// appear under this log in Event Viewer.
        /// </summary>
        private static string EventLogName = @"DRARIRO Motion Platform Maintenance Kit";
        /// <summary>
        /// A source belongs to one log on a machine, and WriteEntry uses it to pick the log the
        /// text lands in.
        /// </summary>
        private static string EventSourceName = @"DALMEMEX";
        /// <summary>
        /// Receives the result of the 64-bit OS check each time EventLogRegistryExist runs.
        /// </summary>
        private static bool Is64BitSystem = false;

        //func
        /// <summary>
        /// To check Write Event Log
        /// </summary>
        /// <returns></returns>
        public static bool EventLogRegistryExist()
        {
            // Any exception, such as denied access to HKLM, reads as false, so callers skip the
            // entry instead of failing.
            try
            {
                RegistryView RegistryView = RegistryView.Registry32;
                try
                {
                    // The assignment inside the condition stores the check in Is64BitSystem and
                    // tests it in one step, so the key is read in the machine's native view.
                    if(Is64BitSystem=System.Environment.Is64BitOperatingSystem)
                    {
                        RegistryView = RegistryView.Registry64;
                    } 
                }
                catch { }

                // OpenSubKey returns null for a missing key rather than throwing, and the check
                // below turns that into false.
                using (RegistryKey Reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView).OpenSubKey(@"SYSTEM\CurrentControlSet\services\eventlog"))
                {
                    if (Reg == null)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// To write message into event viewer
        /// </summary>
        /// <param name="EventMessage"></param>
        /// <param name="EventType"></param>
        public static void WriteEventLog(string EventMessage, EventLogEntryType EventType)
        {
            WriteEventLog(EventMessage, EventType, false);
        }

        /// <summary>
        /// To write message into event viewer with option to show the message box
        /// </summary>
        /// <param name="EventMessage"></param>
        /// <param name="EventType"></param>
        /// <param name="IsShow"></param>
        public static void WriteEventLog(string EventMessage, EventLogEntryType EventType, bool IsShow)
        {
            try
            {

                // When this check fails nothing is written, yet the box below can still appear.
                if (EventLogRegistryExist())
                {
                    using (EventLog Log = new EventLog(EventLogName))
                    {
                        // SourceExists and CreateEventSource may need administrative rights, and a
                        // denial reaches the catch below as "Tool failed".
                        if (!EventLog.SourceExists(EventSourceName))
                        {
                            EventLog.CreateEventSource(new EventSourceCreationData(EventSourceName, EventLogName));
                        }

                        Log.Source = EventSourceName;

                        EventMessage += "\n\n" + System.Windows.Forms.Application.ProductName + "Version:" + System.Windows.Forms.Application.ProductVersion;

                        Log.WriteEntry(EventMessage, EventType);

                        Log.Close();
                    }
                }

                // The flag is cleared only after Show returns, so the first request gets a box and
                // later ones in the process are logged silently.
                if (IsShow && ShowWriteEventLog)
                {
                    TopMostMessageBoxClass.Show("Error detected!\n\nPlease see the Windows Event Logger to know more details.", EventSourceName, System.Windows.Forms.MessageBoxIcon.Error);
                    ShowWriteEventLog = false;
                }
            }
            catch (Exception ex)
            {
                // The first failure stays as InnerException, so callers see this wrapper instead.
                throw new Exception("Tool failed", ex);
            }
        }

        /// <summary>
        /// To write the system bug message (error type) into event viewer's application events
        /// </summary>
        /// <param name="Error"></param>
        public static void WriteEventLog(System.Exception Error)
        {
            // Logs without a box and returns normally to the caller.
            WriteEventLog(Error, false);
        }

        /// <summary>
        /// To write the system bug message into event viewer's application events
        /// </summary>
        /// <param name="Error"></param>
        /// <param name="IsShow"></param>
        public static void WriteEventLog(System.Exception Error, bool IsShow)
        {
            try
            {
                if (EventLogRegistryExist())
                {
                    using (EventLog Log = new EventLog(EventLogName))
                    {
                        if (!EventLog.SourceExists(EventSourceName))
                        {
                            EventLog.CreateEventSource(new EventSourceCreationData(EventSourceName, EventLogName));
                        }

                        Log.Source = EventSourceName;

                        // Message, Source and stack trace go on separate lines; a null Source or
                        // StackTrace, as for an exception never thrown, adds nothing, while a null
                        // Error throws and comes out as "Tool failed".
                        string Message = Error.Message + "\n";
                        Message += Error.Source;
                        Message += "\n";
                        Message += Error.StackTrace;

                        Message = Message + "\n\n" + System.Windows.Forms.Application.ProductName + "Version:" + System.Windows.Forms.Application.ProductVersion;

                        // Exceptions are always logged with the Error entry type.
                        Log.WriteEntry(Message, EventLogEntryType.Error);

                        Log.Close();
                    }
                }

                if (IsShow && ShowWriteEventLog)
                {
                    TopMostMessageBoxClass.Show("Error detected!\n\nPlease see the Windows Event Logger to know more details.", EventSourceName, System.Windows.Forms.MessageBoxIcon.Error);
                    ShowWriteEventLog = false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Tool failed", ex);
            }

        }


    }
}
