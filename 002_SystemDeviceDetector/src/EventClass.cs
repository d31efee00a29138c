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
        private static string EvenLogName = @"DRARIRO Motion Platform Maintenance Kit";
        private static string EvenSourceName = @"DALMEMEX";
        private static bool Is64BitSystem = false;

        //func
        /// <summary>
        /// To check Write Event Log
        /// </summary>
        /// <returns></returns>
        public static bool EventLogRegistryExist()
        {
            try
            {
                RegistryView RegistryView = RegistryView.Registry32;
                try
                {
                    if(Is64BitSystem=System.Environment.Is64BitOperatingSystem)
                    {
                        RegistryView = RegistryView.Registry64;
                    } 
                }
                catch { }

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
        /// <param name="EvenMessage"></param>
        /// <param name="EventType"></param>
        public static void WriteEventLog(string EvenMessage, EventLogEntryType EventType)
        {
            WriteEventLog(EvenMessage, EventType, false);
        }

        /// <summary>
        /// To write message into event viewer with option to show the message box
        /// </summary>
        /// <param name="EvenMessage"></param>
        /// <param name="EventType"></param>
        /// <param name="IsShow"></param>
        public static void WriteEventLog(string EvenMessage, EventLogEntryType EventType, bool IsShow)
        {
            try
            {

                if (EventLogRegistryExist())
                {
                    using (EventLog Log = new EventLog(EvenLogName))
                    {
                        if (!EventLog.SourceExists(EvenSourceName))
                        {
                            EventLog.CreateEventSource(new EventSourceCreationData(EvenSourceName, EvenLogName));
                        }

                        Log.Source = EvenSourceName;

                        EvenMessage += "\n\n" + System.Windows.Forms.Application.ProductName + "Version:" + System.Windows.Forms.Application.ProductVersion;

                        Log.WriteEntry(EvenMessage, EventType);

                        Log.Close();
                    }
                }

                if (IsShow && ShowWriteEventLog)
                {
                    TopMostMessageBoxClass.Show("Error detected!\n\nPlease see the Windows Event Logger to know more details.", EvenSourceName, System.Windows.Forms.MessageBoxIcon.Error);
                    ShowWriteEventLog = false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Tool failed", ex);
            }
        }

        /// <summary>
        /// To write the system bug message (error type) into event viewer's application events
        /// </summary>
        /// <param name="EvenMessage"></param>
        public static void WriteEventLog(System.Exception EvenMessage)
        {
            WriteEventLog(EvenMessage, false);
        }

        /// <summary>
        /// To write the system bug message into event viewer's application events
        /// </summary>
        /// <param name="EvenMessage"></param>
        /// <param name="IsShow"></param>
        public static void WriteEventLog(System.Exception EvenMessage, bool IsShow)
        {
            try
            {
                if (EventLogRegistryExist())
                {
                    using (EventLog Log = new EventLog(EvenLogName))
                    {
                        if (!EventLog.SourceExists(EvenSourceName))
                        {
                            EventLog.CreateEventSource(new EventSourceCreationData(EvenSourceName, EvenLogName));
                        }

                        Log.Source = EvenSourceName;

                        string Message = EvenMessage.Message + "\n";
                        Message += EvenMessage.Source;
                        Message += "\n";
                        Message += EvenMessage.StackTrace;

                        Message = Message + "\n\n" + System.Windows.Forms.Application.ProductName + "Version:" + System.Windows.Forms.Application.ProductVersion;

                        Log.WriteEntry(Message, EventLogEntryType.Error);

                        Log.Close();
                    }
                }

                if (IsShow && ShowWriteEventLog)
                {
                    TopMostMessageBoxClass.Show("Error detected!\n\nPlease see the Windows Event Logger to know more details.", EvenSourceName, System.Windows.Forms.MessageBoxIcon.Error);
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
