/*
 * Tests of IniFile's five jobs and the rules they rest on, each on small files in a temporary folder.
 */
using System;
using System.IO;
using Xunit;

namespace GetActiveDMS.Tests
{
    /// <summary>
    /// Each test gets its own folder, removed afterwards.
    /// </summary>
    public class IniFileTests : IDisposable
    {
        /// <summary>
        /// A new GUID in the name gives each test instance its own folder, and xunit builds a new
        /// instance for every test, so tests never see each other's files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "GetActiveDMS.Tests." + Guid.NewGuid().ToString("N"));

        public IniFileTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Deleting recursively also removes the INI files the test wrote into the folder.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Writes the lines into a new file of the folder and returns an IniFile on it.
        /// </summary>
        IniFile Ini(params string[] lines)
        {
            // A GUID file name lets one test call Ini more than once without the files overwriting
            // each other.
            string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".ini");
            File.WriteAllLines(path, lines);
            return new IniFile(path);
        }

        [Fact]
        public void ReadSetting_ReadsTrimmedValueOfItsOwnSectionOnly()
        {
            // The value is split only at the first '=' and then trimmed, so " k = a=b " reads as
            // "a=b"; keys may contain spaces.
            IniFile ini = Ini("[A]", " k = a=b ", "My Key=m", "[B]", "j=2");

            Assert.Equal("a=b", ini.ReadSetting("A", "k"));
            Assert.Equal("m", ini.ReadSetting("A", "My Key"));
            // A key that exists only under another section, or a section that does not exist,
            // reads as the empty string.
            Assert.Equal("", ini.ReadSetting("A", "j"));
            Assert.Equal("", ini.ReadSetting("B", "k"));
            Assert.Equal("", ini.ReadSetting("C", "k"));
        }

        [Fact]
        public void ReadSetting_GivesDefaultWhenFileIsMissing()
        {
            IniFile ini = new IniFile(Path.Combine(folder, "missing.ini"));

            // With a default given, a missing file yields that default; the two-argument call in
            // the last test throws instead.
            Assert.Equal("dflt", ini.ReadSetting("A", "k", "dflt"));
        }

        [Fact]
        public void WriteSetting_ReplacesEntryOrAddsItToItsSectionOrANewOne()
        {
            IniFile ini = Ini("; c", "[A]", "k=1", "[B]", "j=2");

            // Keys match without regard to case, and the rewritten line takes the casing passed
            // in, so "k=1" becomes "K=9".
            ini.WriteSetting("A", "K", "9");
            // A new key goes at the end of its own section, before "[B]", rather than at the end
            // of the file.
            ini.WriteSetting("A", "n", "5");
            ini.WriteSetting("B", "m", "6");
            // An unknown section is appended with its entry after the last line of the file.
            ini.WriteSetting("C", "o", "7");

            Assert.Equal(new[] { "; c", "[A]", "K=9", "n=5", "[B]", "j=2", "m=6", "[C]", "o=7" }, File.ReadAllLines(ini.FileName));
            // No file named like the INI with a trailing tilde may be left behind after writing.
            Assert.False(File.Exists(ini.FileName + "~"));
        }

        [Fact]
        public void WriteSetting_ReplacesEntryWrittenWithSpacesOrIndented()
        {
            // Replacing must find keys written with spaces around '=' or indented, and write them
            // back as plain "key=value".
            IniFile ini = Ini("[OUTPUT]", "DMSKennung = 1", "  Other=5", "My Key=7", "[X]");

            ini.WriteSetting("OUTPUT", "DMSKennung", "3");
            ini.WriteSetting("OUTPUT", "Other", "6");
            ini.WriteSetting("OUTPUT", "My Key", "8");

            Assert.Equal(new[] { "[OUTPUT]", "DMSKennung=3", "Other=6", "My Key=8", "[X]" }, File.ReadAllLines(ini.FileName));
        }

        [Fact]
        public void WriteSetting_CreatesMissingFile()
        {
            IniFile ini = new IniFile(Path.Combine(folder, "new.ini"));

            ini.WriteSetting("S", "e", "v");

            Assert.Equal(new[] { "[S]", "e=v" }, File.ReadAllLines(ini.FileName));
        }

        [Fact]
        public void DeleteSetting_DropsEntryOfItsSectionOrWholeSection()
        {
            // "[a]" counts as the same section as "[A]", so deleting section A below removes both.
            IniFile ini = Ini("[A]", "x = 1", "y=2", "[B]", "x=3", "[a]", "z=4");

            ini.DeleteSetting("A", "x");
            Assert.Equal(new[] { "[A]", "y=2", "[B]", "x=3", "[a]", "z=4" }, File.ReadAllLines(ini.FileName));

            ini.DeleteSetting("A");
            Assert.Equal(new[] { "[B]", "x=3" }, File.ReadAllLines(ini.FileName));
        }

        [Fact]
        public void DeleteSetting_KeepsCommentsOutsideRemovedSection()
        {
            IniFile ini = Ini("; head", "[A]", "; note", "x=1", "y=2", "[B]", "; b", "z=3");

            ini.DeleteSetting("A", "x");
            Assert.Equal(new[] { "; head", "[A]", "; note", "y=2", "[B]", "; b", "z=3" }, File.ReadAllLines(ini.FileName));

            // Removing a section also removes the comments inside it, but comments in other
            // sections stay.
            ini.DeleteSetting("B");
            Assert.Equal(new[] { "; head", "[A]", "; note", "y=2" }, File.ReadAllLines(ini.FileName));
        }

        [Fact]
        public void GetSections_ListsNamesInFileOrder()
        {
            // A commented "[X]" is not a section, blank lines are skipped, and surrounding spaces
            // around brackets are ignored.
            IniFile ini = Ini("; [X]", "[B]", "b=1", "", "  [A]  ");

            Assert.Equal(new[] { "B", "A" }, ini.GetSections());
        }

        [Fact]
        public void GetEntries_ListsNamesOfItsSectionSkippingComments()
        {
            // Lines without '=' and commented lines are skipped, and entries of a section that
            // appears twice are listed from both parts in order.
            IniFile ini = Ini("[B]", "bx=0", "[A]", "; zz=0", "kk = 1", "no value", "bb=2", "[B]", "by=3");

            Assert.Equal(new[] { "kk", "bb" }, ini.GetEntries("a"));
            Assert.Equal(new[] { "bx", "by" }, ini.GetEntries("B"));
        }

        [Fact]
        public void GetEntries_ListsOneCharacterNamesAndSkipsIndentedComments()
        {
            IniFile ini = Ini("[A]", "  ; x=1", "a=1", "bb=2");

            Assert.Equal(new[] { "a", "bb" }, ini.GetEntries("A"));
        }

        [Fact]
        public void MissingFileOrEmptySectionNameThrows()
        {
            IniFile ini = new IniFile(Path.Combine(folder, "missing.ini"));

            Assert.Throws<FileNotFoundException>(() => ini.ReadSetting("A", "k"));
            Assert.Throws<FileNotFoundException>(() => ini.DeleteSetting("A", "k"));
            Assert.Throws<FileNotFoundException>(() => ini.GetSections());
            Assert.Throws<FileNotFoundException>(() => ini.GetEntries("A"));
            // An empty section name is rejected with ArgumentNullException, even when the file
            // exists.
            Assert.Throws<ArgumentNullException>(() => Ini("[A]").DeleteSetting(""));
        }
    }
}
