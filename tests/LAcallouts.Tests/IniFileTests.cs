/*
 * Writes and reads values through IniFile in a fresh temp folder. Overwriting a key keeps the
 * other keys and sections and their order, and a new section is added at the end of the file. A
 * missing key, a missing section or a missing file each read back as an empty string.
 */
using System.IO;
using AmazingCallouts;
using Xunit;

namespace LAcallouts.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void WrittenValuesReadBackAndLeaveEachOtherAlone()
        {
            // A random subfolder means the ini file does not exist before the first write.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            IniFile ini = new IniFile(Path.Combine(folder, "LAcallouts.ini"));

            ini.IniWriteValue("Settings", "Version", "1.0.5");
            Assert.Equal("1.0.5", ini.IniReadValue("Settings", "Version"));

            ini.IniWriteValue("Settings", "Author", "BrimeLin");
            ini.IniWriteValue("Keys", "Talk", "E");
            // Rewriting Version after other keys were added shows that an overwrite replaces the
            // value in place.
            ini.IniWriteValue("Settings", "Version", "1.0.6");
            Assert.Equal("1.0.6", ini.IniReadValue("Settings", "Version"));
            Assert.Equal("BrimeLin", ini.IniReadValue("Settings", "Author"));
            Assert.Equal("E", ini.IniReadValue("Keys", "Talk"));
            // The raw text shows the overwrite kept Version first, Author was added under the same
            // section, and [Keys] came after it.
            Assert.Equal("[Settings]\nVersion=1.0.6\nAuthor=BrimeLin\n[Keys]\nTalk=E\n", File.ReadAllText(ini.path));

            Assert.Equal("", ini.IniReadValue("Settings", "Missing"));
            Assert.Equal("", ini.IniReadValue("Missing", "Version"));
            // This file is never written, so the read has no file to open at all.
            Assert.Equal("", new IniFile(Path.Combine(folder, "none.ini")).IniReadValue("Settings", "Version"));
            // Deleting recursively removes the ini file together with the folder.
            Directory.Delete(folder, true);
        }
    }
}
