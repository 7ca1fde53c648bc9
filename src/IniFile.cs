/*
 * Reads and rewrites plain-text INI files line by line, reopening the file named at construction
 * on every call rather than caching it. The readers scan for a "[section]" header, then look at
 * "entry=" lines until the next header, skipping lines that start with ";". WriteSetting and
 * DeleteSetting copy the file into a sibling temp file named with a trailing "~", changing or
 * dropping lines on the way. They then delete the original and move the temp file into its place.
 * Section matching is case-sensitive in ReadSetting and WriteSetting, but case-insensitive for
 * headers in DeleteSetting and GetEntries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace GetActiveDMS
{
    /// <summary>
    /// Holds only the path, so no handle stays open between calls and each method sees the file as
    /// it is now.
    /// </summary>
    class IniFile
    {
        #region Declarations

        /// <summary>
        /// Set once in the constructor; never validated, so a bad path only fails when a method
        /// touches the file.
        /// </summary>
        readonly string fileName; // The INI file used
        #endregion Declarations

        /// <summary>
        /// Initializes a new instance for the INI-file.
        /// </summary>
        public IniFile(string fileName)
        {            
            this.fileName = fileName;
        }

        /// <summary>
        /// Property for Name of the INI File
        /// </summary>
        public string FileName
        {
            get { return fileName; }
        }

        /// <summary>
        /// Read an setting from the INI File, or the default value, if it can't be read
        /// </summary>
        /// <param name="section">INI File Section</param>
        /// <param name="entry">Setting Entry</param>
        /// <param name="defaultValue">A default value</param>
        public string ReadSetting(string section, string entry, string defaultValue)
        {
            // The default is used only when the other overload throws, for example on a missing
            // file; an existing file without the entry yields "" instead.
            string retval = defaultValue;
            try
            {
                retval = ReadSetting(section, entry);
            }
            catch (Exception)
            {
            }

            return retval;
        }

        /// <summary>
        /// Read an setting from the INI File
        /// </summary>
        /// <returns>Value of the setting</returns>
        public string ReadSetting(string section, string entry)
        {
            if (!File.Exists(fileName)) {
                throw new FileNotFoundException("File <" + fileName + "> not found");
            }

            // Reset at every header, so only lines between "[section]" and the next header are
            // searched; a later duplicate of the same section is searched again.
            bool SectionFound = false;
            using (StreamReader sr = new StreamReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    line = line.Trim();

                    if (!string.IsNullOrEmpty(line) && !line.StartsWith(";", StringComparison.OrdinalIgnoreCase))
                    {
                        if (line.StartsWith("[", StringComparison.OrdinalIgnoreCase) && line.EndsWith("]", StringComparison.OrdinalIgnoreCase))
                        {
                            // Exact, case-sensitive comparison of the trimmed line: "  [OUTPUT]  "
                            // matches section OUTPUT, but "[Output]" and "[ OUTPUT ]" do not.
                            SectionFound = line == "[" + section + "]";
                        }
                        else if (SectionFound)
                        {
                            // Spaces are removed from line and entry only for this test, so
                            // "Key = v" matches entry "Key" and "My Key=v" entry "My Key";
                            // appending "=" keeps "KeyX=v" from matching "Key".
                            if (line.Replace(" ", "").StartsWith(entry.Replace(" ", "") + "=", StringComparison.OrdinalIgnoreCase))
                            {
                                // The value is everything after the first '=', trimmed: "Key = a=b
                                // " gives "a=b".
                                int eq = line.IndexOf('=');
                                return line.Substring(eq + 1).Trim();
                            }
                        }
                    }
                }

                // Reached when the section or the entry is absent.
                return "";
            }            
        }


        /// <summary>
        /// Write an string value to the INI File
        /// </summary>
        /// <param name="section">Section Entry</param>
        /// <param name="entry">Setting</param>
        /// <param name="value">The string Value</param>
        public void WriteSetting(string section, string entry, string value)
        {
            // Any leftover temp file is removed so the copy starts empty.
            string tempFileName = fileName + "~";
            if (File.Exists(tempFileName))
            {
                File.Delete(tempFileName);
            }

            using (StreamWriter swTemp = new StreamWriter(tempFileName, false))
            {
                // sectionEntryMatch is true while copying lines of the target section;
                // settingWritten makes sure the entry is emitted only once.
                bool sectionEntryMatch = false;
                bool settingWritten = false;

                // An empty file lets the reader below open it; the loop then runs zero times and
                // the tail writes the header and entry.
                if (!File.Exists(fileName))
                {
                    File.Create(FileName).Close();
                }

                using (StreamReader sr = new StreamReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Lines are not trimmed here, so an indented header is copied as an
                        // ordinary line.
                        if (!line.StartsWith(";", StringComparison.OrdinalIgnoreCase))
                        {
                            if (line.StartsWith("[", StringComparison.OrdinalIgnoreCase) && line.EndsWith("]", StringComparison.OrdinalIgnoreCase))
                            {
                                // Leaving the target section without having found the entry
                                // inserts it before the next header, keeping it inside the
                                // section.
                                if (sectionEntryMatch && !settingWritten)
                                {
                                    swTemp.WriteLine(entry + "=" + value);
                                    settingWritten = true;
                                }

                                swTemp.WriteLine(line);
                                // Any header clears the flag when it is set; a matching header
                                // sets it only if it was clear.
                                sectionEntryMatch = !sectionEntryMatch && line == "[" + section + "]";
                            }
                            else if (!settingWritten)
                            {
                                // Matched as in ReadSetting (case-insensitive, spaces removed for
                                // the test only), so "  DMSKennung = 1" is replaced as well.
                                if (sectionEntryMatch && line.Trim().Replace(" ", "").StartsWith(entry.Replace(" ", "") + "=", StringComparison.OrdinalIgnoreCase))
                                {
                                    swTemp.WriteLine(entry + "=" + value);
                                    settingWritten = true;
                                }
                                else
                                {
                                    swTemp.WriteLine(line);
                                }
                            }
                            else
                            {
                                swTemp.WriteLine(line);
                            }
                        }
                        else
                        {
                            swTemp.WriteLine(line);
                        }
                    }
                }

                // At end of file, if the target section was last, only the entry is appended;
                // otherwise a new header and the entry go at the end.
                if (!settingWritten)
                {
                    if (!sectionEntryMatch)
                        swTemp.WriteLine("[" + section + "]");

                    swTemp.WriteLine(entry + "=" + value);
                }
            }

            // Delete errors are swallowed; if the original still exists, File.Move throws and the
            // temp file stays behind.
            try
            {
                File.Delete(fileName);
            }
            catch (Exception)
            {
            }

            File.Move(tempFileName, fileName);
        }

        /// <summary>
        /// A null entry makes the overload below drop the whole section, header included.
        /// </summary>
        public void DeleteSetting(string section)
        {
            DeleteSetting(section, null);
        }

        /// <summary>
        /// Delete a setting from the INI File
        /// </summary>
        public void DeleteSetting(string section, string entry)
        {
            // Holds the name of the most recent header without brackets; entry deletion compares
            // against it.
            string sectionName = string.Empty;

            if (string.IsNullOrEmpty(section))
            {
                throw new ArgumentNullException("section");
            }

            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("File <" + fileName + "> not found");
            }

            string tempFileName = fileName + "~";
            if (File.Exists(tempFileName))
            {
                File.Delete(tempFileName);
            }

            using (StreamWriter swTemp = new StreamWriter(tempFileName, false))
            {
                // True while skipping the lines of a section being removed; the next non-matching
                // header clears it.
                bool IgnoreSettingsLines = false;
                using (StreamReader sr = new StreamReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Trimmed lines are what get written, so indentation is lost. Comment
                        // lines are kept unless they lie in a section being removed.
                        line = line.Trim();

                        if (!line.StartsWith(";", StringComparison.OrdinalIgnoreCase))
                        {
                            if (line.StartsWith("[", StringComparison.OrdinalIgnoreCase) && line.EndsWith("]", StringComparison.OrdinalIgnoreCase))
                            {
                                //--------------------------------------------------------------
                                //Section Deleting Part
                                //--------------------------------------------------------------
                                sectionName = line.Substring(1, line.Length - 2);

                                // Case-insensitive header match. With an entry given, the header
                                // is kept and only matching entries below it are dropped.
                                if (line.ToUpper(CultureInfo.InvariantCulture) == "[" + section.ToUpper(CultureInfo.InvariantCulture) + "]")
                                {
                                    if (string.IsNullOrEmpty(entry))
                                    {
                                        IgnoreSettingsLines = true;
                                    }
                                    else
                                    {
                                        swTemp.WriteLine(line);
                                    }
                                }
                                else
                                {
                                    IgnoreSettingsLines = false;
                                    swTemp.WriteLine(line);
                                }
                            }
                            else if (!IgnoreSettingsLines)
                            {
                                //--------------------------------------------------------------
                                //Setting(Entry) Deleting Part
                                //--------------------------------------------------------------
                                if (string.IsNullOrEmpty(entry))
                                {
                                    swTemp.WriteLine(line);
                                }
                                else if (!((
                                              line.Replace(" ", "").ToUpper(CultureInfo.InvariantCulture).StartsWith((entry.Replace(" ", "").ToUpper(CultureInfo.InvariantCulture) + "="),
                                                  StringComparison.OrdinalIgnoreCase)) && sectionName.Equals(section, StringComparison.OrdinalIgnoreCase)))
                                {
                                    swTemp.WriteLine(line);
                                }
                            }
                        }
                        else if (!IgnoreSettingsLines)
                        {
                            swTemp.WriteLine(line);
                        }
                    }
                }
            }
            // Same replacement step as in WriteSetting; a failed delete makes File.Move throw.
            try
            {
                File.Delete(fileName);
            }
            catch (Exception)
            {
            }

            File.Move(tempFileName, fileName);
        }

        /// <summary>
        /// Observe the already existing sections in this INI-File
        /// </summary>
        /// <returns>List with sections</returns>
        public List<string> GetSections()
        {
            // Returns names without brackets in file order; duplicates are kept and spaces inside
            // the brackets are not trimmed.
            List<string> SectionsList = new List<string>();

            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("File <" + fileName + "> not found");
            }

            using (StreamReader sr = new StreamReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (!string.IsNullOrEmpty(line) && !line.StartsWith(";", StringComparison.OrdinalIgnoreCase))
                    {
                        if (line.StartsWith("[", StringComparison.OrdinalIgnoreCase) && line.EndsWith("]", StringComparison.OrdinalIgnoreCase))
                        {
                            SectionsList.Add(line.Substring(1, line.Length - 2));
                        }
                    }
                }
            }
            return SectionsList;
        }

        /// <summary>
        /// Check the INI File for the Entries in the defined Section
        /// </summary>
        /// <param name="section">Section Entry</param>
        /// <returns>Found Entries</returns>
        public List<string> GetEntries(string section)
        {
            List<string> EntriesList = new List<string>();

            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("File <" + fileName + "> not found");
            }

            using (StreamReader sr = new StreamReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                bool SectionFound = false;
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (!string.IsNullOrEmpty(line.Trim()) && !line.Trim().StartsWith(";", StringComparison.OrdinalIgnoreCase))
                    {
                        // Case-insensitive under the current culture, unlike ReadSetting.
                        if (line.Trim().Equals("[" + section + "]", StringComparison.CurrentCultureIgnoreCase))
                        {
                            SectionFound = true;
                        }
                        else if (line.Trim().StartsWith("[", StringComparison.OrdinalIgnoreCase) && !(line.Trim().Equals("[" + section + "]", StringComparison.CurrentCultureIgnoreCase)))
                        {
                            SectionFound = false;
                        }
                        else if (SectionFound)
                        {
                            int eq = line.IndexOf('=');
                            // Requires a name before '='; lines without '=' give -1 and are
                            // skipped.
                            if (eq > 0)
                                EntriesList.Add(line.Substring(0, eq).Trim());
                        }
                    }
                }
            }
            return EntriesList;
        }
    }// class
}
