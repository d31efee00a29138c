/*
 * Tests of SystemDeviceDetector's registry helpers, as MainWindow keeps its run counts with them.
 */
using Microsoft.Win32;
using SystemDeviceDetector;
using Xunit;

namespace Tests
{
    public class SystemDeviceDetectorTests
    {
        const string Key = @"Software\SystemDeviceDetectorTests";

        [Fact]
        public void RegistryWritesWithAKindSearchesSubkeysAndDeletesATree()
        {
            try
            {
                // Written with RegistryValueKind.DWord, the value reads back as the integer 3 and
                // not as a string. The lower-case name still matches.
                Assert.True(RegistryClass.WriteRegistryKey(RegistryClass.RegistryType.CURRENT_USER, Key, "COUNT", 3, RegistryValueKind.DWord));
                Assert.Equal(3, RegistryClass.ReadRegistryKey(RegistryClass.RegistryType.CURRENT_USER, Key, "count"));
                Assert.Null(RegistryClass.ReadRegistryKey(RegistryClass.RegistryType.CURRENT_USER, Key + @"\MISSING", "COUNT"));

                Assert.True(RegistryClass.WriteRegistryKey(RegistryClass.RegistryType.CURRENT_USER, Key + @"\0000", "HARDWAREID", @"PCI\VEN_10EC&DEV_8168", RegistryValueKind.String));
                Assert.True(RegistryClass.WriteRegistryKey(RegistryClass.RegistryType.CURRENT_USER, Key + @"\0001", "HARDWAREID", @"pci\ven_8086&dev_1533", RegistryValueKind.String));
                // The search needle "VEN_8086" finds the lower-case "ven_8086" in 0001's
                // HARDWAREID, so the match is a case-insensitive substring test. The result is the
                // bare subkey name, not a full path.
                Assert.Equal("0001", RegistryClass.SearchRegistrySubkey(RegistryClass.RegistryType.CURRENT_USER, Key, "HARDWAREID", "VEN_8086"));
                Assert.Null(RegistryClass.SearchRegistrySubkey(RegistryClass.RegistryType.CURRENT_USER, Key, "HARDWAREID", "VEN_1022"));

                Assert.True(RegistryClass.DeleteSubKeyTree(RegistryClass.RegistryType.CURRENT_USER, Key, "0001"));
                Assert.Equal(new[] { "0000" }, RegistryClass.ReadRegistrySubKeyNames(RegistryClass.RegistryType.CURRENT_USER, Key));
                // Deleting under a parent key that doesn't exist still returns true.
                Assert.True(RegistryClass.DeleteSubKeyTree(RegistryClass.RegistryType.CURRENT_USER, Key + @"\MISSING", "0000"));
            }
            finally
            {
                // The false argument keeps this cleanup quiet when the key is already gone.
                Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            }
        }
    }
}
