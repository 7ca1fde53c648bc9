/*
 * Runs the program's real entry point on INI files, with and without the HKEY_CLASSES_ROOT key it
 * looks for. Both cases sit in this one class, so xunit never runs them in parallel.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace GetActiveDMS.Tests
{
    public class ProgramTests : IDisposable
    {
        const string Key = @"ODMA32\DATEVDMS\ACTIVE";

        readonly string folder = Path.Combine(Path.GetTempPath(), "GetActiveDMS.Tests." + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Registry.ClassesRoot.DeleteSubKeyTree(Key, false);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Calls Main of the program's assembly with the file's path, as the calling program does.
        /// </summary>
        static void Run(string iniFile)
        {
            typeof(IniFile).Assembly.EntryPoint.Invoke(null, new object[] { new[] { iniFile } });
        }

        [Fact]
        public void WritesThreeWhenKeyExists()
        {
            string iniFile = Path.Combine(folder, "present.ini");
            File.WriteAllLines(iniFile, new[] { "[INPUT]", "a=1", "[OUTPUT]", "DMSKennung = 1", "[LAST]", "b=2" });
            Registry.ClassesRoot.CreateSubKey(Key).Close();

            Run(iniFile);

            Assert.Equal(new[] { "[INPUT]", "a=1", "[OUTPUT]", "DMSKennung=3", "[LAST]", "b=2" }, File.ReadAllLines(iniFile));
        }

        [Fact]
        public void CreatesFileWithOneWhenKeyIsAbsent()
        {
            string iniFile = Path.Combine(folder, "absent.ini");
            Registry.ClassesRoot.DeleteSubKeyTree(Key, false);

            Run(iniFile);

            Assert.Equal(new[] { "[OUTPUT]", "DMSKennung=1" }, File.ReadAllLines(iniFile));
        }
    }
}
