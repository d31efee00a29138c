/*
 * Tests of both parts' EventClass: an entry lands in the log, with the product name and version
 * appended, only while the eventlog services key exists. Mono keeps the log in files of a folder
 * (MONO_EVENTLOG_TYPE) and has no eventlog key of its own, so the test makes one and removes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class EventClassTests
    {
        const string EventlogKey = @"SYSTEM\CurrentControlSet\services\eventlog";
        const string LogName = "DRARIRO Motion Platform Maintenance Kit";

        static string LastMessage()
        {
            using (EventLog Log = new EventLog(LogName))
            {
                return Log.Entries.Cast<EventLogEntry>().Last().Message;
            }
        }

        [Fact]
        public void BothPartsLogOnlyWhileTheEventlogKeyExists()
        {
            string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Folder);
            bool Existed = Registry.LocalMachine.OpenSubKey(EventlogKey) != null;
            try
            {
                if (!Existed)
                {
                    IxviTra.EventClass.WriteEventLog("IxviTra without key", EventLogEntryType.Information);
                    SystemDeviceDetector.EventClass.WriteEventLog("SystemDeviceDetector without key", EventLogEntryType.Information);
                    Assert.Empty(Directory.GetFileSystemEntries(Folder));
                    Registry.LocalMachine.CreateSubKey(EventlogKey);
                }

                IxviTra.EventClass.WriteEventLog("IxviTra message", EventLogEntryType.Warning);
                Assert.StartsWith("IxviTra message\n\nIxviTraVersion:1.0.0", LastMessage());
                SystemDeviceDetector.EventClass.WriteEventLog(new InvalidOperationException("SystemDeviceDetector failure"));
                Assert.StartsWith("SystemDeviceDetector failure\n", LastMessage());
                Assert.Contains("\n\nSystemDeviceDetectorVersion:1.0.0", LastMessage());
            }
            finally
            {
                if (!Existed)
                    Registry.LocalMachine.DeleteSubKeyTree(EventlogKey, false);
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                Directory.Delete(Folder, true);
            }
        }
    }
}
