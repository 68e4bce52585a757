using System;
using System.IO;
using Microsoft.Win32;
using Xunit;
using ZaltefenWPFObjects;

// The tests share static settings, the registry and the data folders, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AirParrot3.Tests
{
    /// <summary>
    /// Points the app's data folders at a name of the tests' own, and removes them and the
    /// registry values the tests write when a test class is done.
    /// </summary>
    public abstract class TestEnvironment : IDisposable
    {
        internal const string APPNAME = "AirParrot 3 Tests";
        internal const string SETTINGSKEY = "Software\\Zaltefen\\AirParrot 3";

        protected TestEnvironment()
        {
            ZaltefenSettings.AppName = APPNAME;
        }

        public virtual void Dispose()
        {
            foreach (Environment.SpecialFolder folder in new[] { Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolder.ApplicationData })
            {
                string dir = Path.Combine(Environment.GetFolderPath(folder), "Zaltefen");
                if (Directory.Exists(Path.Combine(dir, APPNAME)))
                    Directory.Delete(Path.Combine(dir, APPNAME), true);
                if (Directory.Exists(dir) && Directory.GetFileSystemEntries(dir).Length == 0)
                    Directory.Delete(dir);
            }
            foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                hive.DeleteSubKeyTree(SETTINGSKEY, false);
                bool parentIsEmpty;
                using (RegistryKey parent = hive.OpenSubKey("Software\\Zaltefen"))
                    parentIsEmpty = parent != null && parent.SubKeyCount == 0 && parent.ValueCount == 0;
                if (parentIsEmpty)
                    hive.DeleteSubKey("Software\\Zaltefen");
            }
        }

        protected static void WriteRegistry(RegistryKey hive, string name, string value)
        {
            using (RegistryKey key = hive.CreateSubKey(SETTINGSKEY))
                key.SetValue(name, value);
        }
    }
}
