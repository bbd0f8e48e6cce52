/*
 * Runs one retrieval against the endpoint root given on the command line, keeping tokens only in
 * memory and logging to standard error, then prints the result message to standard output. The
 * exit code is 2 for too few arguments, 1 when the retrieval fails and 0 when it succeeds.
 */
using System;
using System.Collections.Generic;
using Pegasus.HMRCXml;
using Pegasus.HMRCXmlInterfaces;

namespace Pegasus.HMRCXmlExample
{
    /// <summary>
    /// The caller's part: keeps tokens in memory, logs to the console, and prints the coding
    /// notices as CSV. Usage: HMRCXmlExample ENDPOINTROOT USERNAME PASSWORD EMPREF [DATATYPE] [FROMINDEX]
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Tokens are keyed by identity. Saving replaces any token with the same identity, a
        /// missing one reads as null, and all of them are lost when the process ends.
        /// </summary>
        class MemoryStorage : IHostStorage
        {
            readonly Dictionary<string, PersistableToken> tokens = new Dictionary<string, PersistableToken>();
            public PersistableToken GetToken(string identity) => tokens.TryGetValue(identity, out var token) ? token : null;
            public void SaveToken(PersistableToken token) => tokens[token.Identity] = token;
            public void DeleteToken(string identity) => tokens.Remove(identity);
        }

        /// <summary>
        /// Writes to standard error, so standard output carries only the result message.
        /// </summary>
        class ConsoleLogging : IHostLogging
        {
            public void LogInfo(string action, string message) => Console.Error.WriteLine($"{action}: {message}");
            public void LogError(string action, string message, string detail) => Console.Error.WriteLine($"{action}: {message} ({detail})");
        }

        static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Usage: HMRCXmlExample ENDPOINTROOT USERNAME PASSWORD EMPREF [DATATYPE] [FROMINDEX]");
                return 2;
            }
            var control = new ApiControl();
            control.SetOverride("EndpointRoot", args[0]);
            var dps = new PayeDps(new MemoryStorage(), new ConsoleLogging(), control);
            // The fifth and sixth arguments are optional and default to "P6" and "0".
            var result = dps.DpsRetrieve(args[1], args[2], args[3], args.Length > 4 ? args[4] : "P6", args.Length > 5 ? args[5] : "0", null);
            Console.WriteLine(result.Message);
            return result.Success ? 0 : 1;
        }
    }
}
