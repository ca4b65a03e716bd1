/*
 * Reads and writes key/value pairs in one INI file by calling the Win32 private-profile functions
 * in kernel32. The file path is set once in the constructor and passed to every read and write.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace AmazingCallouts
{
    public class IniFile
    {
        public string path;

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public IniFile(string INIPath)
        {
            this.path = INIPath;
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        public string IniReadValue(string Section, string Key)
        {
            StringBuilder stringBuilder = new StringBuilder(255);
            // The buffer holds 255 characters including the terminator, so longer values come back
            // cut short. A missing section or key returns the empty default given here.
            GetPrivateProfileString(Section, Key, "", stringBuilder, 255, this.path);
            return stringBuilder.ToString();
        }
    }
}
