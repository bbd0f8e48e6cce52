/*
 * Reads release metadata from INI-style files through the Win32 GetPrivateProfileString call and
 * compares two such files. GetPegrel calls IniReadValue once per key of the ReleaseInformation
 * section to fill a Pegrel. PegRelsMatch builds two Pegrel values and reports a match only when
 * all four values are equal.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Runtime.InteropServices;

namespace Pegasus.Info
{
    public struct Pegrel
    {
        public string RelNo { get; set; }
        public string VerNo { get; set; }
        public string RDesc { get; set; }
        public string BTime { get; set; }
    }

    class CAbout
    {
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        static extern int GetPrivateProfileString(
          string section, string key, string def,
          StringBuilder retVal, int size, string filePath);

        static string IniReadValue(string iniFile, string section,
                                   string key)
        {
            // The API cuts values longer than this 255-character buffer short. A missing key or
            // file leaves the empty default, so the trimmed result is then an empty string.
            var retVal = new StringBuilder(255);
            try
            {
                GetPrivateProfileString(section, key, string.Empty,
                                        retVal, 255, iniFile);
            }
            catch { }

            return retVal.ToString().Trim();
        }

        internal static Pegrel GetPegrel(string pegrelFile)
        {
            var pegRel = new Pegrel();

            pegRel.RelNo = IniReadValue(pegrelFile, "ReleaseInformation",
                                         "RELNO");
            pegRel.VerNo = IniReadValue(pegrelFile, "ReleaseInformation",
                                         "VERNO");
            pegRel.RDesc = IniReadValue(pegrelFile, "ReleaseInformation",
                                         "RDESC");
            pegRel.BTime = IniReadValue(pegrelFile, "ReleaseInformation",
                                         "BTIME");

            return pegRel;
        }

        internal static bool PegRelsMatch(string pegrelFile1, string pegrelFile2)
        {
            bool isDebugging = Debugger.IsAttached;
            
            // An interactive session with a debugger attached skips the comparison entirely and
            // always reports a match.
            if (Environment.UserInteractive && isDebugging)
            {
                return true;
            }

            var pegrel1 = GetPegrel(pegrelFile1);
            var pegrel2 = GetPegrel(pegrelFile2);

            // Comparison is exact and ordinal on the trimmed values. Two unreadable files both
            // yield empty fields and therefore count as matching.
            if (pegrel1.RelNo == pegrel2.RelNo &&
                pegrel1.VerNo == pegrel2.VerNo &&
                pegrel1.RDesc == pegrel2.RDesc &&
                pegrel1.BTime == pegrel2.BTime)
            {
                return true;
            }

            return false;
        }
}
}
