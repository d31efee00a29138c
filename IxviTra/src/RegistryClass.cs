/*
 * Static helpers that read, write, list and search registry values in one of five hives. Each
 * helper opens the hive in the 64-bit view on 64-bit Windows, so a 32-bit process sees the same
 * keys as native tools. It then opens the requested subkey and returns null or false when that key
 * is missing. Unexpected exceptions go to EventClass.WriteEventLog(Exception), which logs them and
 * ends the process.
 */
using System;
using Microsoft.Win32;

namespace IxviTra
{
    class RegistryClass
    {
        static bool Is64BitSystem=false;

        /// <summary>
        /// Each value maps one-to-one onto a RegistryHive in every method's switch; a value outside
        /// this set leaves regKey null, so the following OpenSubKey throws into the outer catch.
        /// </summary>
        public enum RegistryType
        {
            CLASSES_ROOT=0,
            CURRENT_USER=1,
            LOCAL_MACHINE=2,
            USER=3,
            CURRENT_CONFIG=4
        }

        /// <summary>
        /// Returns the named value as text, or null when the key or value is missing or reading it
        /// fails.
        /// </summary>
        public static string ReadRegistryKey(RegistryType RegistryType, string subKey, string KeyName)
        {
            try
            {
                RegistryKey regKey = null;
                RegistryView View = RegistryView.Registry32;
                // Is64BitOperatingSystem picks the view; the empty catch keeps the 32-bit view
                // should that check throw.
                try
                {
                    if (System.Environment.Is64BitOperatingSystem)
                    {
                        View = RegistryView.Registry64;
                    }
                }
                catch { }

                switch (RegistryType)
                {
                    case RegistryType.CLASSES_ROOT:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, View);
                        break;
                    case RegistryType.CURRENT_USER:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, View);
                        break;
                    case RegistryType.LOCAL_MACHINE:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, View);
                        break;
                    case RegistryType.USER:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.Users, View);
                        break;
                    case RegistryType.CURRENT_CONFIG:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentConfig, View);
                        break;
                }

                using (RegistryKey regKeyCur = regKey.OpenSubKey(subKey))
                {
                    if (regKeyCur == null)
                        return null;

                    try
                    {
                        // Upper-casing does not change the lookup because registry value names are
                        // case-insensitive; the null default separates a missing value from a present
                        // one, and ToString turns a DWORD 5 into "5" but a multi-string into
                        // "System.String[]".
                        if (regKeyCur.GetValue(KeyName.ToUpper(), null) != null)
                            return regKeyCur.GetValue(KeyName.ToUpper()).ToString();
                    }
                    catch { }
                }

                return null;   
            }
            catch (System.Exception ex)
            {
                EventClass.WriteEventLog(ex);
                return null;
            }
        }

        /// <summary>
        /// Writes KeyValue under KeyName, creating the key when missing, then reads it back and
        /// returns true only if the stored value equals the given one, arrays item by item.
        /// </summary>
        public static bool WriteRegistryKey(RegistryType RegistryType, string subKey, string KeyName, object KeyValue)
        {
            try
            {
                RegistryKey regKey = null;
                RegistryView View = RegistryView.Registry32;
                try
                {
                    if (System.Environment.Is64BitOperatingSystem)
                    {
                        View = RegistryView.Registry64;
                    }
                }
                catch { }

                switch (RegistryType)
                {
                    case RegistryType.CLASSES_ROOT:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, View);
                        break;
                    case RegistryType.CURRENT_USER:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, View);
                        break;
                    case RegistryType.LOCAL_MACHINE:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, View);
                        break;
                    case RegistryType.USER:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.Users, View);
                        break;
                    case RegistryType.CURRENT_CONFIG:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentConfig, View);
                        break;
                }

                // Opened writable because SetValue needs write access.
                RegistryKey regKeyCur = regKey.OpenSubKey(subKey, true);
                if (regKeyCur == null)
                {
                    // CreateSubKey also creates missing intermediate keys; its result is closed
                    // and the key is reopened writable.
                    regKey.CreateSubKey(subKey).Close();
                    regKeyCur = regKey.OpenSubKey(subKey, true);
                }
                using (regKeyCur)
                {
                    try
                    {
                        // The registry type follows the object's type: an int round-trips as a
                        // DWORD and compares equal, as does a string, and a byte[] or string[] comes
                        // back as a new array that is compared item by item.
                        regKeyCur.SetValue(KeyName, KeyValue);
                        if (System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(regKeyCur.GetValue(KeyName), KeyValue))
                            return true;
                        else
                            return false;
                    }
                    catch { }
                }

                // Reached when SetValue or GetValue throws, for example on denied access.
                return false;
            }
            catch (System.Exception ex)
            {
                EventClass.WriteEventLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the names of the key's direct child keys, an empty array when it has none, or
        /// null when the key is missing.
        /// </summary>
        public static string[] ReadRegistrySubKeyNames(RegistryType RegistryType, string Key)
        {
            try
            {
                RegistryKey regKey = null;
                RegistryView View = RegistryView.Registry32;
                try
                {
                    if (System.Environment.Is64BitOperatingSystem)
                    {
                        View = RegistryView.Registry64;
                    }
                }
                catch { }

                switch (RegistryType)
                {
                    case RegistryType.CLASSES_ROOT:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, View);
                        break;
                    case RegistryType.CURRENT_USER:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, View);
                        break;
                    case RegistryType.LOCAL_MACHINE:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, View);
                        break;
                    case RegistryType.USER:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.Users, View);
                        break;
                    case RegistryType.CURRENT_CONFIG:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentConfig, View);
                        break;
                }

                using (RegistryKey regKeyCur = regKey.OpenSubKey(Key))
                {
                    if (regKeyCur == null)
                        return null;

                    return regKeyCur.GetSubKeyNames();
                }
            }
            catch (System.Exception ex)
            {
                EventClass.WriteEventLog(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the key's value names, with a set default value listed as an empty string, or
        /// null when the key is missing; the using block closes the subkey on both paths.
        /// </summary>
        public static string[] ReadRegistryValueNames(RegistryType RegistryType, string Key)
        {
            try
            {
                RegistryKey regKey = null;
                RegistryView View = RegistryView.Registry32;
                try
                {
                    if (System.Environment.Is64BitOperatingSystem)
                    {
                        View = RegistryView.Registry64;
                    }
                }
                catch { }

                switch (RegistryType)
                {
                    case RegistryType.CLASSES_ROOT:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, View);
                        break;
                    case RegistryType.CURRENT_USER:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, View);
                        break;
                    case RegistryType.LOCAL_MACHINE:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, View);
                        break;
                    case RegistryType.USER:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.Users, View);
                        break;
                    case RegistryType.CURRENT_CONFIG:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentConfig, View);
                        break;
                }
                using (RegistryKey regKeyCur = regKey.OpenSubKey(Key, false))
                {
                    if (regKeyCur == null)
                        return null;

                    return regKeyCur.GetValueNames();
                }
            }
            catch (Exception ex)
            {
                EventClass.WriteEventLog(ex);
                return null;
            }
        }

        /// <summary>
        /// Depth-first search in which every child key is searched before the key's own value, so
        /// when both "A" and "A\B" hold KeyName the result is "A\B"; returns the path of the first
        /// match with its data in KeyValue, or null when nothing matches.
        /// </summary>
        public static string SearchRegistryValue(RegistryType RegistryType, string Key, string KeyName, ref object KeyValue)
        {
            try
            {
                RegistryKey regKey = null;
                RegistryView View = RegistryView.Registry32;
                try
                {
                    if (System.Environment.Is64BitOperatingSystem)
                    {
                        View = RegistryView.Registry64;
                    }
                }
                catch { }

                switch (RegistryType)
                {
                    case RegistryType.CLASSES_ROOT:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, View);
                        break;
                    case RegistryType.CURRENT_USER:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, View);
                        break;
                    case RegistryType.LOCAL_MACHINE:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, View);
                        break;
                    case RegistryType.USER:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.Users, View);
                        break;
                    case RegistryType.CURRENT_CONFIG:
                        regKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentConfig, View);
                        break;
                }

                try
                {
                    // A missing key makes OpenSubKey return null, and the resulting exception is
                    // swallowed so the search falls through; a child key that cannot be opened is
                    // skipped the same way inside its own call.
                    RegistryKey regKeyCur = regKey.OpenSubKey(Key);
                    string[] SubKeys = regKeyCur.GetSubKeyNames();
                    regKeyCur.Close();
                    for (int i = 0; i < SubKeys.Length; i++)
                    {
                        string SubKey = SubKeys[i];
                        string result = SearchRegistryValue(RegistryType, Key + @"\" + SubKey, KeyName, ref KeyValue);
                        if (!string.IsNullOrEmpty(result))
                            return result;
                    }
                }
                catch { }

                try
                {
                    using (RegistryKey regKeyCur = regKey.OpenSubKey(Key, false))
                    {
                        // Each visit overwrites KeyValue, so after a miss it is null, except when
                        // the start key is missing, where it keeps the caller's value.
                        KeyValue = regKeyCur.GetValue(KeyName);
                        if (KeyValue != null)
                        {
                            return Key;
                        }
                    }
                }
                catch { }
                return null;

            }
            catch (Exception ex)
            {
                EventClass.WriteEventLog(ex);
                return null;
            }
        }
    }
}
