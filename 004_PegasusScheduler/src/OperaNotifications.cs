/*
 * Creates, removes, resizes and checks scheduled user notifications and lockouts through a COM
 * notification service that is created late-bound from a ProgID. Every public method builds a
 * fresh instance, calls Setup with the variant's system folder, works on it and then calls
 * CloseData. MakeNotification returns a comma-separated list of "system|id" pairs. The other
 * public methods take that same string back as their ID argument.
 */
using System;
using System.Data.SqlClient;
using Opera = Pegasus.ScheduleEditor.COpera;

namespace Pegasus.Scheduler
{
    static class OperaNotifications
    {
        /// <summary>
        /// The ProgID that every method resolves; GetTypeFromProgID is called with throwOnError
        /// true, so an unregistered component raises an exception instead of returning null.
        /// </summary>
        private const string NotificationProgID = "PegasusNotificationServices.clsNotificationServices";

        /// <summary>
        /// Expects notify to contain at least three '|' separators: the behaviour, then the warning
        /// amount, then the unit word, then the message. For example, "Shutdown|15|Minutes|Back
        /// soon" gives behaviour "Shutdown", warningTime "15 M" and message "Back soon".
        /// </summary>
        public static string MakeNotification(string variant, string user, string scope, string notify, int repeatMode, string days, string baseDate, string time)
        {
            string result = string.Empty;
            string[] notifyParts = notify.Split('|');
            string behaviour = notifyParts[0];
            string warningTime = notifyParts[1] + " " + (notifyParts[2].Substring(0, 1));
            // The message starts after the first three fields and their three separators, so any
            // '|' inside the message is kept.
            string message = notify.Substring(notifyParts[0].Length + notifyParts[1].Length + notifyParts[2].Length + 3);

            // Both "Lockout only" and "Shutdown" lock users out, but only "Shutdown" also sets the
            // forced flag.
            bool isLockout = behaviour == "Lockout only" || behaviour == "Shutdown";
            bool isForced = behaviour == "Shutdown";

            // A scope containing "00+" makes a single notification with system -1 and no
            // companies, so the result is "-1|id".
            if (scope.Contains("00+"))
            {
                result = "-1|" + NewNotification(variant, user, -1, string.Empty, baseDate, time, warningTime, isLockout, repeatMode, days, message, isForced);
            }
            else
            {
                // Each entry is a two-digit system number followed by company codes. For example,
                // "01AB*,02" gives system 1 with company "AB" and system 2 with no companies.
                string[] systemsAndCompanies = scope.Split(',');

                foreach (string systemAndCompany in systemsAndCompanies)
                {
                    string systemString = systemAndCompany.Substring(0, 2);
                    string company = systemAndCompany.Substring(2);
                    // int.Parse drops leading zeros, so "01" is stored in the result as "1".
                    int system = int.Parse(systemString);
                    company = company.Replace("*", string.Empty);
                    string ret = system.ToString() + "|" + NewNotification(variant, user, system, company, baseDate, time, warningTime, isLockout, repeatMode, days, message, isForced);

                    // A comma is added only before the second and later pairs, so the output is
                    // "1|id1,2|id2".
                    result += (result != string.Empty ? "," : string.Empty) + ret;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the ID that WriteMessage gives back, or an empty string when Setup returns
        /// false.
        /// </summary>
        private static string NewNotification(string variant, string user, int systemNumber, string companyList, string baseDate, string startTime, string warningTime, bool isLockout, int repeatMode, string days, string message, bool isForced)
        {
            string retVal = string.Empty;

            dynamic instance;
            Type type = Type.GetTypeFromProgID(NotificationProgID, true);
            instance = Activator.CreateInstance(type);

            string operaSystemFolder = Opera.GetOperaSystemFolder(variant);

            try
            {
                if (instance.Setup(operaSystemFolder, user, systemNumber.ToString(), companyList))
                {
                    string[] warningParts = warningTime.Split(' ');
                    int preTime = int.Parse(warningParts[0]);
                    string preTimeUnit = warningParts[1].Substring(0, 1);
                    string lockMethod = isLockout ? "shutdown" : "X";

                    // Message-only notifications ignore the supplied warning time and always use
                    // 60 minutes.
                    if (!isLockout)
                    {
                        preTime = 60;
                        preTimeUnit = "M";
                    }

                    string extra = string.Empty;

                    retVal = instance.WriteMessage(systemNumber.ToString(), companyList, baseDate, startTime, preTimeUnit, preTime, lockMethod,
                        "Scheduler", message, extra, isLockout, repeatMode, 1, days, "M", isForced);

                    // Commas are stripped from the ID because MakeNotification uses commas to
                    // separate its "system|id" pairs.
                    retVal = retVal.Replace(",", string.Empty);

                    // A lockout that was written successfully gets its lockout duration set to 60.
                    if (retVal != string.Empty && isLockout)
                    {
                        instance.ChangeLockoutDuration(retVal, 60);
                    }
                }
            }
            finally
            {
                // CloseData runs whether Setup fails, succeeds or a later call throws.
                instance.CloseData();
            }

            return retVal;
        }

        /// <summary>
        /// lockoutIDs uses the "system|id,system|id" format from MakeNotification. The method
        /// returns true whether or not any message was deleted.
        /// </summary>
        public static bool RemoveNotification(string variant, string user, string lockoutIDs)
        {
            if (!String.IsNullOrEmpty(lockoutIDs))
            {
                dynamic instance;
                Type type = Type.GetTypeFromProgID(NotificationProgID, true);
                instance = Activator.CreateInstance(type);

                string operaSystemFolder = Opera.GetOperaSystemFolder(variant);

                string[] IDSplit = lockoutIDs.Split(',');

                // Setup opens with system "0". Each entry then switches to its own system through
                // SetSystemID before deleting its message ID.
                if (instance.Setup(operaSystemFolder, user, "0", string.Empty))
                {
                    foreach (var splitID in IDSplit)
                    {
                        var systemID = splitID.Split('|')[0];
                        var notificationID = splitID.Split('|')[1];
                        instance.SetSystemID(systemID);
                        instance.DeleteMessage(notificationID);
                    }

                }

                instance.CloseData();

            }

            return true;
        }

        /// <summary>
        /// Uses the same ID format as RemoveNotification. When isMessageOnly is set, duration is
        /// passed with the unit "M"; otherwise it goes to ChangeLockoutDuration. The method always
        /// returns true.
        /// </summary>
        public static bool AdjustNotificationDuration(string variant, string user, string lockoutIDs, int duration, bool isMessageOnly)
        {
            if (lockoutIDs.Length > 0)
            {
                dynamic instance;
                Type type = Type.GetTypeFromProgID(NotificationProgID, true);
                instance = Activator.CreateInstance(type);

                string operaSystemFolder = Opera.GetOperaSystemFolder(variant);

                string[] IDSplit = lockoutIDs.Split(',');

                if (instance.Setup(operaSystemFolder, user, "0", string.Empty))
                {
                    foreach (var splitID in IDSplit)
                    {
                        var systemID = splitID.Split('|')[0];
                        var notificationID = splitID.Split('|')[1];

                        instance.SetSystemID(systemID);

                        if (isMessageOnly)
                        {
                            instance.ChangeMessageDuration(notificationID, duration, "M");
                        }
                        else
                        {
                            instance.ChangeLockoutDuration(notificationID, duration);
                        }
                    }
                }

                instance.CloseData();
            }

            return true;
        }

        /// <summary>
        /// Checks only the system of the first entry: a count above zero from IsLockMessageActive
        /// means a lockout is active on that system, whatever notification IDs were passed.
        /// </summary>
        public static bool CheckIfInLockout(string variant, string user, string lockoutIDs)
        {
            bool returnVal = false;

            if (lockoutIDs.Length > 0)
            {
                dynamic instance;
                Type type = Type.GetTypeFromProgID(NotificationProgID, true);
                instance = Activator.CreateInstance(type);

                string operaSystemFolder = Opera.GetOperaSystemFolder(variant);

                if (instance.Setup(operaSystemFolder, user, "0", string.Empty))
                {
                    var systemID = lockoutIDs.Split('|')[0];
                    instance.SetSystemID(systemID);

                    if (instance.IsLockMessageActive() > 0)
                    {
                        returnVal = true;
                    }
                }

                instance.CloseData();
            }

            return returnVal;
        }

        /// <summary>
        /// Checks only the first "system|guid" pair in messageIDs.
        /// </summary>
        public static bool CheckIfInMessage(string variant, string user, string messageIDs)
        {
            bool returnVal = false;

            if (messageIDs.Length > 0)
            {
                dynamic instance;
                Type type = Type.GetTypeFromProgID(NotificationProgID, true);
                instance = Activator.CreateInstance(type);

                string operaSystemFolder = Opera.GetOperaSystemFolder(variant);

                if (instance.Setup(operaSystemFolder, user, "0", string.Empty))
                {
                    var systemID = messageIDs.Split('|')[0];
                    var messageGUID = messageIDs.Split(',')[0].Split('|')[1];

                    instance.SetSystemID(systemID);

                    // The returned list is treated as '#'-delimited. Adding a leading '#' lets the
                    // first item match, so "a#b#" becomes "#a#b#", which contains "#b#". A GUID
                    // matches only when a '#' follows it.
                    string all = instance.GetNonShutdownMessage(1);
                    if (("#" + all).Contains("#" + messageGUID + "#"))
                    {
                        returnVal = true;
                    }
                }

                instance.CloseData();
            }

            return returnVal;
        }

    }
}
