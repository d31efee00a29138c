/*
 * Static helpers that read, write, list, search and delete registry values and keys in one of five
 * hives chosen through the nested RegistryType enum. Each helper uses the 64-bit view on 64-bit
 * Windows, opens the hive as a base key and then works on the requested subkey. A missing key is
 * answered with null, false or true instead of an exception, and failures inside the value work
 * are folded into the same answers. Exceptions that reach the outer catch go to
 * EventClass.WriteEventLog(Exception), after which the helper returns null or false. If logging
 * itself fails, its "Tool failed" exception reaches the caller.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Linq;

namespace SystemDeviceDetector
{
    class RegistryClass
    {
        //func
        /// <summary>
        /// To read the value of registry
        /// </summary>
        /// <param name="RegistryType"></param>
        /// <param name="subKey"></param>
        /// <param name="KeyName"></param>
        /// <returns></returns>
        public static object ReadRegistryKey(RegistryType RegistryType, string subKey, string KeyName)
        {
            // Returns the stored object as it is, so a DWORD comes back as a boxed int, a string
            // value as a string and a binary value as a byte[]; callers must cast.
            try
            {
                RegistryKey Registry = null;
                RegistryView RegistryView = RegistryView.Registry32;
                try
                {
                    // On 64-bit Windows the 64-bit view lets a 32-bit process see the same keys as
                    // native tools, and the empty catch keeps the 32-bit view should this check
                    // throw.
                    if (Environment.Is64BitOperatingSystem)
                    {
                        RegistryView = RegistryView.Registry64;
                    }
                }
                catch { }

                // A RegistryType outside the five named values matches no case and leaves Registry
                // null. The OpenSubKey below then throws into the outer catch, and the call is
                // logged.
                switch (RegistryType)
                {
                    case RegistryType.CLASSES_ROOT:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView);
                            break;
                        }
                    case RegistryType.CURRENT_USER:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView);
                            break;
                        }
                    case RegistryType.LOCAL_MACHINE:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView);
                            break;
                        }
                    case RegistryType.USER:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView);
                            break;
                        }
                    case RegistryType.CURRENT_CONFIG:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentConfig, RegistryView);
                            break;
                        }

                }

                // OpenSubKey opens the key read-only and gives null for a missing key, which is
                // answered with null and not logged.
                using (RegistryKey SubReg = Registry.OpenSubKey(subKey))
                {
                    if (SubReg == null)
                    {
                        return null;
                    }
                    else
                    {
                        try
                        {
                            // Registry value names are case-insensitive, so upper-casing KeyName
                            // does not change which value is found. The null default tells a
                            // missing value from a present one, and a null KeyName throws here,
                            // which the empty catch turns into null.
                            if (SubReg.GetValue(KeyName.ToUpper(), null) == null)
                            {
                                return null;
                            }
                            else
                            {
                                return SubReg.GetValue(KeyName.ToUpper());
                            }
                        }
                        catch
                        {
                        }
                        return null;
                    }
                }

            }
            catch (Exception ex)
            {
                EventClass.WriteEventLog(ex);
                return null;
            }
        }

        /// <summary>
        /// To write the value into registry
        /// </summary>
        /// <param name="RegistryType"></param>
        /// <param name="subKey"></param>
        /// <param name="KeyName"></param>
        /// <param name="KeyValue"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool WriteRegistryKey(RegistryType RegistryType, string subKey, string KeyName, object KeyValue, Microsoft.Win32.RegistryValueKind type)
        {
            // Writes KeyValue as the given kind, creating the key when missing, then reads it back
            // and returns true only when the stored value equals the one asked for.
            try
            {
                Microsoft.Win32.RegistryKey Registry = null;
                RegistryView RegistryView = RegistryView.Registry32;
                try
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        RegistryView = RegistryView.Registry64;
                    }
                }
                catch { }

                switch (RegistryType)
                {
                    case RegistryType.CLASSES_ROOT:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView);
                            break;
                        }
                    case RegistryType.CURRENT_USER:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView);
                            break;
                        }
                    case RegistryType.LOCAL_MACHINE:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView);
                            break;
                        }
                    case RegistryType.USER:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView);
                            break;
                        }
                    case RegistryType.CURRENT_CONFIG:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentConfig, RegistryView);
                            break;
                        }

                }

                // Opened writable because SetValue needs write access; a key this process may not
                // write throws here into the outer catch and is logged.
                RegistryKey SubReg = Registry.OpenSubKey(subKey, true);

                if (SubReg == null)
                {
                    // CreateSubKey also creates any missing intermediate keys. Its handle is
                    // closed and the key reopened writable, so both paths reach the using block
                    // the same way.
                    Registry.CreateSubKey(subKey).Close();
                    SubReg = Registry.OpenSubKey(subKey, true);
                }

                using (SubReg)
                {
                    try
                    {
                        // SetValue converts KeyValue to the requested kind and throws when it
                        // cannot, such as a non-numeric string written as DWord; the empty catch
                        // turns that into false.
                        SubReg.SetValue(KeyName, KeyValue, type);

                        // GetValue returns a DWORD as an int, so the expected value is converted
                        // too. Writing the string "5" as DWord reads back int 5,
                        // Convert.ToInt32("5") is 5, and the result is true. A number too large
                        // for an int throws in the conversion and gives false. For other kinds
                        // KeyValue is compared as given, and a byte[] or string[] is compared item
                        // by item.
                        if (System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(SubReg.GetValue(KeyName), type == RegistryValueKind.DWord ? Convert.ToInt32(KeyValue) : KeyValue))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch
                    { }
                }
                // Reached when SetValue, the conversion or GetValue threw.
                return false;

            }
            catch (Exception ex)
            {
                EventClass.WriteEventLog(ex);
                return false;
            }
        }

        /// <summary>
        /// To read the sub key names with the input key value
        /// </summary>
        /// <param name="RegistryType"></param>
        /// <param name="Key">the target key value</param>
        /// <returns></returns>
        public static string[] ReadRegistrySubKeyNames(RegistryType RegistryType, string Key)
        {
            // Returns the names of direct child keys only, an empty array when there are none, or
            // null when the key is missing.
            try
            {
                RegistryKey Registry = null;
                RegistryView RegistryView = RegistryView.Registry32;
                try
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        RegistryView = RegistryView.Registry64;
                    }
                }
                catch { }

                switch (RegistryType)
                {
                    case RegistryType.CLASSES_ROOT:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView);
                            break;
                        }
                    case RegistryType.CURRENT_USER:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView);
                            break;
                        }
                    case RegistryType.LOCAL_MACHINE:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView);
                            break;
                        }
                    case RegistryType.USER:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView);
                            break;
                        }
                    case RegistryType.CURRENT_CONFIG:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentConfig, RegistryView);
                            break;
                        }

                }

                using (RegistryKey Reg = Registry.OpenSubKey(Key))
                {
                    if (Reg == null)
                    {
                        return null;
                    }
                    return Reg.GetSubKeyNames();
                }
            }
            catch (Exception ex)
            {
                EventClass.WriteEventLog(ex);
                return null;
            }

        }

        /// <summary>
        /// To read the all value names with the input key value
        /// </summary>
        /// <param name="RegistryType"></param>
        /// <param name="Key">the target key value</param>
        /// <returns></returns>
        public static string[] ReadRegistryValueNames(RegistryType RegistryType, string Key)
        {
            // Returns the key's value names, listing a default value that has been set as an empty
            // string, or null when the key is missing.
            try
            {
                RegistryKey Registry = null;
                RegistryView RegistryView = RegistryView.Registry32;
                try
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        RegistryView = RegistryView.Registry64;
                    }
                }
                catch { }

                switch (RegistryType)
                {
                    case RegistryType.CLASSES_ROOT:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView);
                            break;
                        }
                    case RegistryType.CURRENT_USER:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView);
                            break;
                        }
                    case RegistryType.LOCAL_MACHINE:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView);
                            break;
                        }
                    case RegistryType.USER:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView);
                            break;
                        }
                    case RegistryType.CURRENT_CONFIG:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentConfig, RegistryView);
                            break;
                        }

                }

                // Opened read-only, so listing needs only read access.
                using (RegistryKey Reg = Registry.OpenSubKey(Key, false))
                {
                    if (Reg == null)
                    {
                        return null;
                    }
                    return Reg.GetValueNames();
                }
            }
            catch (Exception ex)
            {
                EventClass.WriteEventLog(ex);
                return null;
            }

        }

        /// <summary>
        /// To recusively search a key name and its value
        /// </summary>
        /// <param name="RegistryType"></param>
        /// <param name="Key"></param>
        /// <param name="KeyName"></param>
        /// <param name="KeyValue"></param>
        /// <returns></returns>
        public static string SearchRegistryValue(RegistryType RegistryType, string Key, string KeyName, ref object KeyValue)
        {
            // Searches depth-first, visiting every child key before the key's own value, so when
            // both "A" and "A\B" hold KeyName the result is "A\B". Returns the path of the first
            // match, built from the start Key, and leaves the match's data in KeyValue; returns
            // null when nothing matches.
            try
            {
                RegistryKey Registry = null;
                RegistryView RegistryView = RegistryView.Registry32;
                try
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        RegistryView = RegistryView.Registry64;
                    }
                }
                catch { }

                switch (RegistryType)
                {
                    case RegistryType.CLASSES_ROOT:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView);
                            break;
                        }
                    case RegistryType.CURRENT_USER:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView);
                            break;
                        }
                    case RegistryType.LOCAL_MACHINE:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView);
                            break;
                        }
                    case RegistryType.USER:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView);
                            break;
                        }
                    case RegistryType.CURRENT_CONFIG:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentConfig, RegistryView);
                            break;
                        }

                }
                try
                {
                    // A missing Key makes Parent null and the next line throw, so the empty catch
                    // moves on to the key's own value. A child that cannot be opened fails the
                    // same way inside its own recursive call.
                    RegistryKey Parent = Registry.OpenSubKey(Key);
                    string[] SubKeys = Parent.GetSubKeyNames();
                    Parent.Close();
                    int i = 0;
                    // The do-while reads SubKeys[0] before testing the length, so a key with no
                    // children throws here and the catch moves on to its own value; the recursion
                    // stops at leaf keys this way.
                    do
                    {
                        string SubKey = SubKeys[i];
                        // The child path is Key, a backslash and the child's name, so a search
                        // started at "A" that matches in child "B" returns "A\B".
                        string keyPath = SearchRegistryValue(RegistryType, Key + @"\" + SubKey, KeyName, ref KeyValue);

                        if (!string.IsNullOrEmpty(keyPath))
                        {
                            return keyPath;
                        }
                        i++;
                    }
                    while (i < SubKeys.Length);


                }
                catch { }



                try
                {
                    using (RegistryKey Reg = Registry.OpenSubKey(Key, false))
                    {

                        // Each visited key overwrites KeyValue, so after a full miss it is null.
                        // It keeps the caller's value only when the start key is missing, because
                        // Reg is then null and GetValue throws before the assignment.
                        KeyValue = Reg.GetValue(KeyName);

                        if (KeyValue != null)
                        {
                            return Key;
                        }
                        else
                        {
                            return null;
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

        /// <summary>
        /// To recusively search a subkey
        /// </summary>
        /// <param name="RegistryType"></param>
        /// <param name="Key"></param>
        /// <param name="KeyName"></param>
        /// <param name="KeyValue"></param>
        /// <returns></returns>
        public static string SearchRegistrySubkey(RegistryType RegistryType, string Key, string KeyName, string KeyValue)
        {
            // Looks only at the direct child keys of Key, not deeper. Returns the bare name of the
            // first child whose KeyName value, as upper-case text, contains KeyValue, or null when
            // none does.
            try
            {

                RegistryKey Registry = null;
                RegistryView RegistryView = RegistryView.Registry32;
                try
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        RegistryView = RegistryView.Registry64;
                    }
                }
                catch { }

                switch (RegistryType)
                {
                    case RegistryType.CLASSES_ROOT:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView);
                            break;
                        }
                    case RegistryType.CURRENT_USER:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView);
                            break;
                        }
                    case RegistryType.LOCAL_MACHINE:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView);
                            break;
                        }
                    case RegistryType.USER:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView);
                            break;
                        }
                    case RegistryType.CURRENT_CONFIG:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentConfig, RegistryView);
                            break;
                        }

                }

                try
                {
                    RegistryKey Parent = Registry.OpenSubKey(Key);
                    string[] SubKeys = Parent.GetSubKeyNames();
                    Parent.Close();
                    int i = 0;
                    // As in SearchRegistryValue, a key with no children throws on SubKeys[0], and
                    // the outer catch makes the result null.
                    do
                    {
                        string SubKey = SubKeys[i];

                        try
                        {

                            // A child that cannot be opened, or that lacks KeyName, throws inside
                            // this inner try, so only that child is skipped and the loop goes on.
                            using (RegistryKey Reg = Registry.OpenSubKey(Key + @"\" + SubKey, false))
                            {

                                // Only the stored text is upper-cased, so KeyValue must be given
                                // in upper case: a stored "Abc Def" matches "ABC" but not "Abc". A
                                // DWORD is compared through its decimal text, and a null KeyValue
                                // throws for every child, so the result is null.
                                if (Reg.GetValue(KeyName).ToString().ToUpper().Contains(KeyValue))
                                {

                                    return SubKey;
                                }

                            }

                        }

                        catch { }

                        i++;

                    }
                    while (i < SubKeys.Length);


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

        /// <summary>
        /// To delete a registry subkey tree
        /// </summary>
        /// <param name="RegistryType"></param>
        /// <param name="subKey"></param>
        /// <param name="KeyName"></param>
        /// <returns></returns>
        public static bool DeleteSubKeyTree(RegistryType RegistryType, string subKey, string KeyName)
        {
            // Deletes the child KeyName of subKey together with everything beneath it, and returns
            // true when that child no longer exists afterwards.
            try
            {
                RegistryKey Registry = null;
                RegistryView RegistryView = RegistryView.Registry32;
                try
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        RegistryView = RegistryView.Registry64;
                    }
                }
                catch { }

                switch (RegistryType)
                {
                    case RegistryType.CLASSES_ROOT:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView);
                            break;
                        }
                    case RegistryType.CURRENT_USER:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView);
                            break;
                        }
                    case RegistryType.LOCAL_MACHINE:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView);
                            break;
                        }
                    case RegistryType.USER:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView);
                            break;
                        }
                    case RegistryType.CURRENT_CONFIG:
                        {
                            Registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentConfig, RegistryView);
                            break;
                        }

                }
                RegistryKey SubReg = Registry.OpenSubKey(subKey);

                // A missing parent key counts as success, since there is nothing to delete.
                if (SubReg == null)
                {
                    return true;
                }
                else
                {
                    try
                    {
                        // The read-only handle is closed and the parent reopened writable, which
                        // deleting a child requires. Denied write access throws into the catch
                        // below and gives false.
                        SubReg.Close();
                        using (SubReg = Registry.OpenSubKey(subKey, true))
                        {
                            // Passing false makes a missing KeyName no error, so deleting an
                            // absent child still passes the check below and returns true.
                            SubReg.DeleteSubKeyTree(KeyName, false);
                        }

                        // Success is confirmed by reopening the deleted path; null means the tree
                        // is gone.
                        if (Registry.OpenSubKey(subKey + @"\" + KeyName, false) == null)
                        {

                            return true;
                        }

                    }

                    catch
                    { }

                    // Reached when the tree still exists or any step above threw.
                    return false;

                }

            }
            catch (Exception ex)
            {
                EventClass.WriteEventLog(ex);
                return false;
            }
        }

        /// <summary>
        /// To enumerate all registry keys
        /// </summary>
        public enum RegistryType
        {
            /// <summary>
            /// The values run from 0 to 4 in declaration order, and each maps onto one RegistryHive
            /// in every helper's switch; any other value leaves the base key null.
            /// </summary>
            CLASSES_ROOT,
            CURRENT_USER,
            LOCAL_MACHINE,
            USER,
            CURRENT_CONFIG,
        }


    }
}
