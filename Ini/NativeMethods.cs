/*
 * Imports the Unicode Win32 functions that write and read INI file keys by section; reading copies
 * the value into a caller-supplied StringBuilder, limited by size.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace Ini
{
    static class NativeMethods
    {
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Unicode)]
        internal static extern int WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
        internal static extern int GetPrivateProfileString(string section, string key, string def,  StringBuilder retVal, int size, string filePath);
    }
}
