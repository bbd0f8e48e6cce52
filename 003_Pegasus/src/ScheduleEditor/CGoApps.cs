/*
 * Wraps a COM user object to list the systems and, for each system, the companies whose
 * single-character codes return a non-empty name, caching both in static fields. InitGoApps must
 * run first: it creates the COM object, sets the path, and probes the system count and a company
 * name, returning false if any step throws. Later calls fill the caches lazily. The cache-good
 * flag turns true once the companies of the last counted system have been loaded.
 */
using System;
using System.Runtime.InteropServices;

namespace Pegasus.ScheduleEditor
{
    static class CGoApps
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct CompInfo
        {
            public string Code;
            public string Name;
        }

        static private goappusr.clsUser goAppUsr = null;

        /// <summary>
        /// One slot per system number, filled on the first request for that system; null means not
        /// yet loaded.
        /// </summary>
        static private CompInfo[][] compCache = new CompInfo[100][];

        /// <summary>
        /// -1 marks the count as not yet fetched.
        /// </summary>
        static private int sysCountCache = -1;

        static private string[] sysCache;

        static bool goodCache = false;

        public static bool GoodCache()
        {
            return goodCache;
        }


        public static bool InitGoApps(string operaINIPath)
        {

            // Once the flag is set, the COM object is not recreated and true is returned at once.
            if (!goodCache)
            {
                try
                {
                    Type comType = Type.GetTypeFromCLSID(new Guid("3DDC9766-FD9B-41C0-A3A4-90F988B005FC"));
                    goAppUsr = (goappusr.clsUser)Activator.CreateInstance(comType);
                }
                catch (Exception x)
                {
                    CUtilities.ShowError("Unable to initialise GoAppUsr.Dll", x);
                    return false;
                }

                goAppUsr.CALLINGPRODUCT = "DOTNET";
                // The path is boxed in an object because the COM method takes it by reference.
                object operaIni = operaINIPath;
                goAppUsr.SetOperaPath(ref operaIni);
                object companyCode = "X";

                try
                {
                    // These calls act as a probe: any exception returns false, and the returned
                    // name is discarded.
                    GetSystemsCount();
                    goAppUsr.strCompanyName(ref companyCode);
                }
                catch
                {
                    return false;
                }

            }
            return true;
        }

        public static int GetSystemsCount()
        {
            if (sysCountCache == -1)
            {
                sysCountCache = (int)goAppUsr.NumberOfSystems();
            }
            return sysCountCache;
        }


        public static string[] GetSystems()
        {
            if (sysCache == null)
            {


                // Get number of systems
                int systemCount = (int)goAppUsr.NumberOfSystems();

                // Systems are numbered from zero, so index i holds the name of system i.
                string[] names = new string[systemCount];

                // Find out what they do
                for (int i = 0; i < systemCount; i++)
                {
                    object systemNumber = i;

                    names[i] = goAppUsr.GetSystemName(ref systemNumber).ToString();
                }

                sysCache = names;
            }
            // Return names of all systems
            return sysCache;
        }

        static public CompInfo[] GetCompaniesInSystem(int system, string user)
        {
            // Check that Cache is loaded
            if (compCache[system] == null)
            {
                string tempAvail = String.Empty;
                CompInfo[] result;
                string[] tempCompNames = new string[36];
                string tempName;

                string tempCompCodes = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

                object systemarg = system;

                // Select system to work with.
                goAppUsr.SetSystem(ref systemarg);

                // Each of the 36 characters is tried as a code, and those with a non-empty name
                // are appended in order; names only for '0' and 'B' give "0B".
                for (int i = 0; i < 36; i++)
                {
                    object companyCode = tempCompCodes.Substring(i, 1);
                    tempName = (string)goAppUsr.strCompanyName(ref companyCode);
                    tempCompNames[i] = tempName;
                    if (tempName != String.Empty) tempAvail = tempAvail + tempCompCodes.Substring(i, 1);
                }

                result = new CompInfo[tempAvail.Length];

                for (int i = 0; i < tempAvail.Length; i++)
                {
                    // Build CompInfoArray.
                    result[i].Code = tempAvail.Substring(i, 1);
                    // IndexOf maps the code back to its position to fetch the stored name; 'B'
                    // gives 11.
                    result[i].Name = tempCompNames[tempCompCodes.IndexOf(tempAvail.Substring(i, 1))].Trim();
                }

                compCache[system] = result;
                // With 3 counted systems, loading system 2 sets the flag.
                if (system == sysCountCache - 1) goodCache = true;
            }
            return compCache[system];
        }


    }
}
