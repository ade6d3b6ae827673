/*
 * Reads and writes named values under one subkey of the 64-bit local-machine registry view, and
 * creates that subkey when it is absent. Each method opens the subkey from BaseRegistryKey, does
 * one get or set, then closes the subkey but leaves the base key open. Errors are traced and never
 * thrown, so readers return their default and writers do nothing.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace AAMCSLibrary{

    class ModifyRegistry{
        public string SubKey { get; set; } = "SOFTWARE\\braneRia\\AutoPassword Access Manager";
        public const string RegUninstall = "Uninstall";
        public const string RegUninstallMsgCount = "UninstallMsgCount"; 
        public const string RegPCNicknameKey = "PCNickname";
        /// <summary>
        /// Opened with the 64-bit view when the object is built, so paths are not redirected for
        /// 32-bit processes; no method here closes it.
        /// </summary>
        public RegistryKey BaseRegistryKey { get; set; } = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);

        public string Read(string keyName, string defaultString = "")
        {
            RegistryKey rk = BaseRegistryKey;
            RegistryKey sk1 = rk.OpenSubKey(SubKey);
            string data = defaultString;
            try
            {
                if (sk1 == null)
                {
                     // Creating the subkey during a read needs write access to the local-machine
                     // hive; if that is denied, the exception is traced and the default is
                     // returned.
                     sk1 = rk.CreateSubKey(SubKey);
                }


                // The lookup uses the upper-cased name while Write stores the name as given;
                // registry value names are case-insensitive, so both reach the same value.
                if(sk1 != null && sk1.GetValue(keyName.ToUpper()) != null)
                {
                    data = sk1.GetValue(keyName.ToUpper()).ToString();
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString() );
            }
            sk1?.Close();

            return data;
        }

        public int DwordRead(string keyName, int defaultValue = 0)
        {
            RegistryKey rk = BaseRegistryKey;
            RegistryKey sk1 = rk.OpenSubKey(SubKey);
            int data = defaultValue;
            try
            {
                if (sk1 == null)
                {
                    sk1 = rk.CreateSubKey(SubKey);
                }

                if (sk1 != null && sk1.GetValue(keyName.ToUpper()) != null)
                {
                    // Convert.ToInt32 also accepts a stored string, so "42" yields 42; a
                    // non-numeric string throws, is caught, and the default is kept.
                    data = Convert.ToInt32(sk1.GetValue(keyName.ToUpper()));
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString() );
            }
            sk1?.Close();

            return data;
        }

        public void Write(string keyName, object value, RegistryValueKind valueKind)
        {
            // Setting
            RegistryKey rk = BaseRegistryKey;
            // Opened writable because SetValue fails on a read-only key; CreateSubKey below
            // already returns a writable key.
            RegistryKey sk1 = rk.OpenSubKey(SubKey, true); // writeable set to true
            
            try
            {
                if (sk1 == null)
                {
                    sk1 = rk.CreateSubKey(SubKey);
                }

                if (sk1 != null)
                {
                    sk1.SetValue(keyName, value, valueKind);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString() );
            }
            sk1?.Close();
        }

        /// <summary>
        /// The path is resolved relative to BaseRegistryKey, and the SubKey property is not used.
        /// </summary>
        public void Write(string subkey, string keyName, object value, RegistryValueKind valueKind)
        {
            // Setting
            RegistryKey rk = BaseRegistryKey;
            RegistryKey sk1 = rk.OpenSubKey(subkey, true); // writeable set to true

            try
            {
                if (sk1 == null)
                {
                    sk1 = rk.CreateSubKey(subkey);
                }

                if (sk1 != null)
                {
                    sk1.SetValue(keyName, value, valueKind);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            sk1?.Close();
        }
    }
}
