/*
 * Reads and writes database settings, each keyed by a group and an item name, and reports the
 * product version of the running assembly. Each settings call opens its own context and disposes
 * of it before returning, so no state is kept between calls.
 */
using Microsoft.Win32;
using Pegasus.Scheduler.EF;
using System.Linq;

namespace Pegasus.Scheduler
{
    /// <summary>
    /// Calls to get and save settings in the database
    /// </summary>
    static class SettingsManager
    {
        /// <summary>
        /// Get Requsite Settings Value
        /// </summary>
        /// <returns></returns>
        public static string GetSetting(string group, string name)
        {
            // Stays empty when no row matches, so callers cannot tell a missing setting from one
            // stored as an empty string.
            string result = string.Empty;

            using (Context context = EF.ContextWrapper.NewContext())
            {
                Setting setting = context.Settings.FirstOrDefault(x => x.Group == group && x.Item == name);
                if (setting != null)
                {
                    result = setting.Value;
                }
 
            }
            return result;
        }


        /// <summary>
        /// Save Requsite Settings Value
        /// </summary>
        /// <returns></returns>
        public static string SaveSetting(string group, string name, string value)
        {
            using (Context context = EF.ContextWrapper.NewContext())
            {
                Setting setting = context.Settings.FirstOrDefault(x => x.Group == group && x.Item == name);

                // No matching row means an insert: the new Setting gets its group and item and is
                // added, so the value assignment below serves both insert and update.
                if (setting == null)
                {
                    setting = new Setting();
                    setting.Group = group;
                    setting.Item = name;
                    context.Settings.Add(setting);
                }
                setting.Value = value;

                // Must run inside the using block, before the context is disposed, or the change
                // is never written.
                context.SaveChanges();

            }
            // The result is always empty; a failed save surfaces only as an exception.
            return string.Empty;
        }


        internal static string GetServiceVersion()
        {
            // Read from the version resource of the executing assembly's file on disk.
            System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            return fvi.ProductVersion;
        }
    }
}
