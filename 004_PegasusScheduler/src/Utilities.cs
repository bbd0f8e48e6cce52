using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;

namespace Pegasus.Scheduler
{
    static class Utilities
    {
        private static string lastError;


        /// <summary>
        /// Get the requested machine setting from the Registry
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        internal static string GetSchedulerSetting(string setting)
        {
            // The empty default covers a missing value name under an existing key. GetValue
            // returns null when the key itself is absent, which also reads as empty.
            return Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Pegasus\\Scheduler Server", setting, string.Empty)?.ToString() ?? string.Empty;
        }


        /// <summary>
        /// What directory is the EXE sitting in?
        /// </summary>
        /// <returns></returns>
        internal static string GetEXEDirectory()
        {
            return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }


        /// <summary>
        /// Where the EXE is sitting on top of 'Working', which may not exist yet
        /// </summary>
        /// <returns></returns>
        internal static string GetWorkingPath()
        {
            // An EXE in C:\Svc gives C:\Svc\Working. Nothing is created here.
            return Path.Combine(GetEXEDirectory(), "Working");
        }


        /// <summary>
        /// Where the EXE is sitting on top of 'Working' and as specified, which may not exist yet
        /// </summary>
        /// <returns></returns>
        internal static string GetWorkingPath(string subPath)
        {
            // If subPath is rooted, Path.Combine returns subPath unchanged and the Working folder
            // is dropped.
            return System.IO.Path.Combine(GetWorkingPath(), subPath);
        }


        /// <summary>
        /// Create an SQL connection string from the components passed in (server, etc)
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="databaseName"></param>
        /// <param name="security"></param>
        /// <returns></returns>
        public static string GetDbConnection(string serverName, string databaseName, string security)
        {
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder
            {
                DataSource = serverName,
                InitialCatalog = databaseName,
                MultipleActiveResultSets = true,
                ApplicationName = "Pegasus Scheduler Service"
            };
            // security is appended verbatim after a semicolon, so it must be connection-string
            // key=value pairs such as "Integrated Security=True".
            return sqlConnectionStringBuilder.ToString() + ";" + security;
        }


        /// <summary>
        /// Add XML wrapper tags around a string.  This is per-request and handling a null differs from the "normal" non-nullalbe types.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static string EncloseXML(this string value, string nodeName, string nodeNameOuter = null)
        {
            // Only the exact empty string gives the self-closing form, and that form leaves out
            // nodeNameOuter. A null value takes the other branch and gives "<a></a>", because
            // appending null adds nothing. "x".EncloseXML("a", "b") gives "<b><a>x</a></b>".
            // Neither the value nor the node names are escaped here, so pass values through ToXML
            // first.
            if (value == string.Empty)
            {
                return string.Format("<{0}/>", nodeName);
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                if (!string.IsNullOrEmpty(nodeNameOuter))
                {
                    sb.Append("<" + nodeNameOuter + ">");
                }
                sb.Append("<" + nodeName + ">");
                sb.Append(value);
                sb.Append("</" + nodeName + ">");
                if (!string.IsNullOrEmpty(nodeNameOuter))
                {
                    sb.Append("</" + nodeNameOuter + ">");
                }

                return sb.ToString();
            }
        }


        /// <summary>
        /// Properly encode the value for SQL use
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToSQL<T>(this T value)
        {
            string result = string.Empty;

            if (value == null)
            {
                result = "NULL";
            }
            else
            {
                // Type names are the lowercased CLR names, such as "int32", "boolean" and
                // "string", and the cases match on those.
                string typeName = typeof(T).Name.ToLower();

                // If it's a Nullable, get the underlying type
                if (typeof(T).Name.ToLower() == "nullable`1")
                {
                    // Nullable<T> reports its name as "Nullable`1", so the switch needs the
                    // underlying type's name. A null Nullable has already become NULL above.
                    typeName = Nullable.GetUnderlyingType(typeof(T)).Name.ToLower();
                }

                switch (typeName)
                {
                    case "string":
                        // Quotes are doubled and N marks a Unicode literal, so O'Brien becomes
                        // N'O''Brien'.
                        result = "N'" + value.ToString().Replace("'", "''") + "'";
                        break;

                    case "bool":
                    case "boolean":
                        // True gives 1 and False gives 0, to suit a bit column.
                        result = ((value.ToString() == "True") ? "1" : "0");
                        break;

                    case "datetime":
                        // This gives N'yyyy-MM-ddTHH:mm:ss.fff' on a 24-hour clock with
                        // milliseconds and no zone.
                        result = string.Format("N'{0:yyyy-MM-dd}T{0:HH:mm:ss.fff}'", value);
                        break;

                    case "decimal":
                    case "double":
                    case "int":
                    case "short":
                    case "int16":
                    case "int32":
                    case "int64":
                    case "byte":
                        // Numbers use ToString() under the current culture, so the thread culture
                        // needs a point as its decimal separator for the text to be valid SQL.
                        result = value.ToString();
                        break;

                    default:
                        // Any other type, such as char, float or Guid, throws rather than
                        // producing SQL.
                        throw new NotImplementedException("ToSQL failure UNKNOWN: " + typeof(T).UnderlyingSystemType);

                }
            }
            return result;
        }


        /// <summary>
        /// Properly encode the value for use in XML
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToXML<T>(this T value)
        {
            string result = string.Empty;

            if (value == null)
            {
                // Null gives an empty string, which EncloseXML turns into a self-closing node.
                result = string.Empty;
            }
            else
            {
                string typeName = typeof(T).Name.ToLower();

                // If it's a Nullable, get the underlying type
                if (typeof(T).Name.ToLower() == "nullable`1")
                {
                    typeName = Nullable.GetUnderlyingType(typeof(T)).Name.ToLower();
                }

                switch (typeName)
                {
                    case "string":
                        // SecurityElement.Escape turns < > " ' & into entities, so a<b becomes
                        // a&lt;b.
                        result = SecurityElement.Escape(value.ToString());
                        break;

                    case "bool":
                    case "boolean":
                        result = ((value.ToString() == "True") ? "1" : "0");
                        break;

                    case "datetime":
                        // The value is formatted as it stands and Z is added as plain text. No
                        // time zone conversion happens here.
                        result = string.Format("{0:yyyy-MM-ddTHH:mm:ss.fffZ}", value);
                        break;

                    case "decimal":
                    case "double":
                    case "int":
                    case "short":
                    case "int16":
                    case "int32":
                    // Unlike ToSQL, int64 is not listed, so long values throw below.
                    case "byte":
                        result = value.ToString();
                        break;

                    default:
                        throw new NotImplementedException("ToXML failure UNKNOWN: " + typeof(T).UnderlyingSystemType);

                }
            }
            return result;
        }


        /// <summary>
        /// Fetch the text of the requested SQL manifest resource and return it
        /// </summary>
        /// <param name="resourceCode"></param>
        /// <returns></returns>
        public static string GetSQLResource(string resourceCode)
        {
            string result = string.Empty;

            try
            {
                // Code "X" reads the embedded resource Pegasus.Scheduler.DatabaseScripts.X.sql. A
                // missing resource or any read failure returns an empty string, the same as an
                // empty script.
                string path = string.Format("Pegasus.Scheduler.DatabaseScripts.{0}.sql", resourceCode);
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch
            {
                result = string.Empty;
            }
            return result;
        }


        /// <summary>
        /// Just a little syntactic sugar to make inline clamping easier to write in C#.  Usage: int result = ((bob - dave) * 100).Clamp(0, 100);
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            // if val is less than min will return min,
            // else (val is >= min) will
            // return the lesser of val and max
            if (value.CompareTo(min) < 0)
                return min;
            else if (value.CompareTo(max) > 0)
                return max;
            else
                return value;
        }


        /// <summary>
        /// Get the last error
        /// </summary>
        /// <returns></returns>
        internal static string GetLastError()
        {
            // This holds the message from the latest RunCommandWithArgs call and is empty after a
            // successful one.
            return lastError;
        }


        /// <summary>
        /// Format an exception into a set of hopefully readable strings
        /// </summary>
        public static string FormatException(Exception ex)
        {
            // This uses the same layout as SchedulerService.FormatException, without the
            // narrative.
            return string.Format("Exception:\t{1}{0}Message:\t{2}{0}Source:\t\t{3}{0}TargetSite:\t{4}{0}{0}StackTrace{0}--------------{0}{5}{0}",
                    Environment.NewLine,
                    ex.GetType(),
                    ex.Message.Replace("\r", string.Empty).Replace('\n', '\t'),
                    ex.Source,
                    ex.TargetSite.ToString(),
                    ex.StackTrace);
        }

        /// <summary>
        /// Run a .exe with args
        /// </summary>
        /// <param name="path"></param>
        /// <param name="command"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        internal static bool RunCommandWithArgs(string path, string command, string args)
        {
            bool response = true;
            lastError = string.Empty;

            Process exProcess = new Process();
            // path and command are joined with no separator, so path must end with a backslash, as
            // in "C:\Tools\" + "x.exe". path is also the working directory.
            ProcessStartInfo startInfo = new ProcessStartInfo(path + command, args);
            {
                startInfo.WorkingDirectory = path;
                
                // Redirect standard out so we can capture it and handle it as we want
                startInfo.UseShellExecute = false;
                // Redirection requires UseShellExecute to be false. CreateNoWindow keeps a console
                // window from opening.
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            };

            exProcess.StartInfo = startInfo;
            // These static buffers and lastError are shared by every call and reset here, so only
            // one command may run at a time.
            outputString = string.Empty;
            errorString = string.Empty;
            exProcess.OutputDataReceived += new DataReceivedEventHandler(OutputStreamCatcher);
            exProcess.ErrorDataReceived += new DataReceivedEventHandler(ErrorStreamCatcher);

            try
            {
                exProcess.Start();
                exProcess.BeginOutputReadLine();
                exProcess.BeginErrorReadLine();
                // With asynchronous redirection, the parameterless WaitForExit also waits for the
                // output and error handlers to reach end of stream, so errorString is complete
                // when checked below.
                exProcess.WaitForExit();

                // If it put something out on StdErr then invalidate the result.
                if (errorString.Length > 0)
                {
                    // There's something in StdErr
                    lastError = errorString;
                    // Any stderr text marks failure, even when the exit code is zero.
                    response = false;
                }

                // A negative exit code is unusual and most likely a critical error of some sort
                if (exProcess.ExitCode < 0)
                {
                    // The code is shown in hex, so exit code -1 gives "Critical Error: FFFFFFFF".
                    // This replaces any stderr text already in lastError. Positive exit codes do
                    // not count as failure.
                    lastError = string.Format("Critical Error: {0:X}", exProcess.ExitCode);
                    response = false;
                }
            }
            catch (Exception exc)
            {
                // A failure to start, such as a missing executable, lands here, with its message
                // kept as lastError.
                lastError = exc.Message;
                response = false;
            }

            exProcess.Close();
            return response;
        }


        // These buffers are filled from the output and error streams of the process being run.  If something
        // gets put in the StdErr stream, we capture it so the caller can report it.
        private static string outputString = string.Empty;
        private static string errorString = string.Empty;


        /// <summary>
        /// Move the StdOut into a bufer
        /// </summary>
        /// <param name="sendingProcess"></param>
        /// <param name="outLine"></param>
        private static void OutputStreamCatcher(object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (!string.IsNullOrEmpty(outLine.Data))
            {
                // Empty lines and the final null are skipped, so blank output lines are lost. The
                // other lines are joined with \n.
                outputString = outputString + ((outputString != string.Empty) ? "\n" : string.Empty) + outLine.Data;
            }
        }


        /// <summary>
        /// Move the StdErr into a buffer
        /// </summary>
        /// <param name="sendingProcess"></param>
        /// <param name="outLine"></param>
        private static void ErrorStreamCatcher(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // Collect the error output.
            if (!string.IsNullOrEmpty(outLine.Data))
            {
                // This runs on a thread-pool thread as lines arrive and joins them the same way as
                // the output buffer.
                errorString = errorString + ((errorString != string.Empty) ? "\n" : string.Empty) + outLine.Data;
            }
        }
    }
}
