/*
 * Small string helpers that parse yes/no style switches and check that exactly one of two optional
 * inputs was given.
 */
using System;
using System.Collections.Generic;

namespace Pegasus.HMRCXml
{
    static class Utils
    {
        #region Check for "Switches"
        private static readonly List<string> _valsForTrue = new List<string>(new[] { "true", "t", "yes", "y", "1" });

        /// <summary>
        /// Case-insensitive: "Yes" and "T" are true, null is false, and a value like "maybe" is
        /// neither true nor false.
        /// </summary>
        public static bool IsTrue(this string value)
        {
            return _valsForTrue.Contains((value ?? string.Empty).ToLower());
        }

        private static readonly List<string> _valsForFalse = new List<string>(new[] { "false", "f", "no", "n", "0" });

        public static bool IsFalse(this string value)
        {
            return _valsForFalse.Contains((value ?? string.Empty).ToLower());
        }
        #endregion

        internal static bool EnsureOnlyOneProvided(string choice1, string choice2)
        {
            var hasChoice1 = !String.IsNullOrWhiteSpace(choice1);
            var hasChoice2 = !String.IsNullOrWhiteSpace(choice2);
            // Exclusive or: both blank or both filled return false.
            return hasChoice1 ^ hasChoice2;
        }
    }
}
