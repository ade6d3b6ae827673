using Microsoft.Win32;

namespace AAMCSLibrary.Tests
{
    /// <summary>
    /// The settings key, as the code under test sees it through ModifyRegistry.
    /// </summary>
    static class TestRegistry
    {
        const string SubKey = @"SOFTWARE\braneRia\AutoPassword Access Manager";

        // Mono's registry is case-sensitive and ModifyRegistry.Read looks names up upper-cased.
        public static void Set(string name, object value)
        {
            new ModifyRegistry().Write(name.ToUpper(), value, value is int ? RegistryValueKind.DWord : RegistryValueKind.String);
        }

        // The code's own mixed-case writes are read back as written.
        public static object Raw(string name)
        {
            using (RegistryKey k = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(SubKey))
                return k.GetValue(name);
        }
    }
}
