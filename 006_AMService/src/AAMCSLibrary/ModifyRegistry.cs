/*
 * Reads and writes values under one fixed subkey of the 64-bit local machine registry hive. Each
 * method starts from the shared BaseRegistryKey, opens the subkey, creates it if missing, and
 * closes only that subkey handle before returning. Exceptions raised inside that work are traced,
 * and the reading methods then return the caller's default.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace AAMCSLibrary
{
    //https://docs.microsoft.com/en-us/dotnet/api/microsoft.win32.registry.localmachine?view=net-5.0
    //https://docs.microsoft.com/en-us/dotnet/api/microsoft.win32.registrykey.getvalue?view=net-5.0
    //https://docs.microsoft.com/en-us/dotnet/api/microsoft.win32.registrykey.setvalue?view=net-5.0
    // Accessing the registry requires permission (by default, Administrator for the local machine registry hive).


    //https://docs.microsoft.com/en-us/dotnet/api/microsoft.win32.registrykey.createsubkey?view=net-5.0#microsoft-win32-registrykey-createsubkey(system-string)
    class ModifyRegistry
    {
        public string SubKey { get; set; } = @"SOFTWARE\braneRia\AutoPassword Access Manager";
        /// <summary>
        /// Opened once per instance when the object is constructed; the methods below close only
        /// the subkeys they open from it, never this handle.
        /// </summary>
        public RegistryKey BaseRegistryKey { get; set; } = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        public const string RegUninstall   = "Uninstall";        
        public const string RegUninstallMsgCount    = "UninstallMsgCount";
        public const string RegPCNicknameKey    = "PCNickname";

        /// <summary>
        /// Returns the value's text via ToString, or defaultString when the value is absent or the
        /// lookup throws. The name is upper-cased before lookup; registry value names are
        /// case-insensitive, so a value written as PCNickname is still found as PCNICKNAME.
        /// </summary>
        public string Read(string keyName, string defaultString = "")
        {
            // Opening the registry key
            RegistryKey rk = BaseRegistryKey;
            // Open a subKey as read-only
            RegistryKey sk1 = rk.OpenSubKey(SubKey);
            string returnString = defaultString;
            try
            {
                // If the RegistrySubKey doesn't exist -> (null)
                if (sk1 == null)
                {
                    // CreateSubKey opens the key for writing and needs write permission on the
                    // hive; if it throws, the catch keeps the default in place.
                    sk1 = rk.CreateSubKey(@SubKey);
                }

                if (sk1 != null)
                {
                    if (sk1.GetValue(keyName.ToUpper()) != null)
                    {
                        returnString = sk1.GetValue(keyName.ToUpper()).ToString();
                    }
                }
            }
            catch (Exception e)
            {
                // Something went wrong
                Trace.WriteLine(e.ToString());
            }
            // Runs after the catch, so the handle is closed on both success and failure; the null
            // check covers a key that could be neither opened nor created.
            sk1?.Close();
            return returnString;
        }

        /// <summary>
        /// Like Read, but converts the stored value with Convert.ToInt32: a stored string "42"
        /// gives 42, while non-numeric text or a number beyond int range throws inside the try and
        /// yields defaultValue.
        /// </summary>
        public int DwordRead(string keyName, int defaultValue = 0)
        {
            // Opening the registry key
            RegistryKey rk = BaseRegistryKey;
            // Open a subKey as read-only
            RegistryKey sk1 = rk.OpenSubKey(@SubKey);
            int returnValue = defaultValue;
            try
            {
                // If the RegistrySubKey doesn't exist -> (null)
                if (sk1 == null)
                {
                    sk1 = rk.CreateSubKey(@SubKey);
                }

                if (sk1 != null)
                {
                    if (sk1.GetValue(keyName.ToUpper()) != null)
                    {
                        returnValue = Convert.ToInt32(sk1.GetValue(keyName.ToUpper()));
                    }
                }
            }
            catch (Exception e)
            {
                // Something went wrong
                Trace.WriteLine(e.ToString());
            }
            sk1?.Close();
            return returnValue;
        }

        // write data.
        public void Write(string keyName,  object value, RegistryValueKind valueKind)
        {
            // Setting
            RegistryKey rk = BaseRegistryKey;
            // The true flag opens the key writable; OpenSubKey sits outside the try, so an
            // exception it raises reaches the caller untraced.
            RegistryKey sk1 = rk.OpenSubKey(@SubKey, true);
            try
            {
                // If the RegistrySubKey doesn't exist -> (null)
                if (sk1 == null)
                {
                    sk1 = rk.CreateSubKey(@SubKey);
                }

                if (sk1 != null)
                {
                    // SetValue throws ArgumentException when value cannot be stored as valueKind;
                    // the catch traces it, so the caller gets no failure signal.
                    sk1.SetValue(keyName, value, valueKind);
                }
            }
            catch (Exception e)
            {
                // Something went wrong
                Trace.WriteLine(e.ToString());
            }
            sk1?.Close();
        }

        // write a string value.
        public void Write(string keyName, object value)
        {
            Write(keyName, value, RegistryValueKind.String);
        }

        // write to specific sub key.
        public void Write(string subkey, string keyName, object value, RegistryValueKind valueKind)
        {
            // Setting
            RegistryKey rk = BaseRegistryKey;
            // This path is relative to BaseRegistryKey, not to SubKey, so callers pass the full
            // path under the hive.
            RegistryKey sk1 = rk.OpenSubKey(@subkey, true);
            try
            {
                // If the RegistrySubKey doesn't exist -> (null)
                if (sk1 == null)
                {
                    sk1 = rk.CreateSubKey(@subkey);
                }

                if (sk1 != null)
                {
                    sk1.SetValue(keyName, value, valueKind);
                }
            }
            catch (Exception e)
            {
                // Something went wrong
                Trace.WriteLine(e.ToString());
            }
            sk1?.Close();
        }
    }
}
