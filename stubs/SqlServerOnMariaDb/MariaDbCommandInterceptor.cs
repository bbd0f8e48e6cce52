// Part of the SQL Server stand-in (see MariaDbConfiguration.cs): rewrites, in every command EF
// runs, what EF's SQL Server SQL uses and MariaDB (in MSSQL mode) lacks.
using System;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Linq;
using System.Text.RegularExpressions;

namespace Pegasus.Stubs.SqlServerOnMariaDb
{
    /// <summary>
    /// Each Executing hook replaces the command text with Rewrite's result before the command runs,
    /// and the Executed hooks do nothing. Rewrite works on the text with regular expressions alone:
    /// type and IDENTITY changes apply only to CREATE or ALTER TABLE, while the name, function,
    /// DELETE, separator and TOP-to-LIMIT changes apply to every command.
    /// </summary>
    public class MariaDbCommandInterceptor : IDbCommandInterceptor
    {
        public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) => command.CommandText = Rewrite(command.CommandText);
        public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) => command.CommandText = Rewrite(command.CommandText);
        public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) => command.CommandText = Rewrite(command.CommandText);
        public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) { }
        public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) { }
        public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) { }

        static readonly Regex Top = new Regex(@"\bSELECT\s+(DISTINCT\s+)?TOP\s*\(\s*([^)]+?)\s*\)", RegexOptions.IgnoreCase);
        static readonly Regex CastOfConstant = new Regex(@"\bCAST\(\s*(NULL|-?\d+(?:\.\d+)?|N?'(?:[^']|'')*')\s+AS\s+\w+(?:\s*\([^)]*\))?\s*\)", RegexOptions.IgnoreCase);
        static readonly Regex TypeName = new Regex(@"\[(n?varchar|n?char|varbinary|binary|bit|datetime2?|uniqueidentifier|int|bigint|smallint|tinyint|decimal|float|real|date|time)\](?:\((max|[\d, ]+)\))?", RegexOptions.IgnoreCase);
        static readonly Regex LongName = new Regex(@"\b(CONSTRAINT|INDEX)\s+\[([^\]]{65,})\]", RegexOptions.IgnoreCase);
        static readonly Regex NextStatement = new Regex(@"(?<![;\s])\s*\n(?=(SELECT|INSERT|UPDATE|DELETE)\b)");

        public static string Rewrite(string sql)
        {
            sql = sql.Replace("[dbo].", string.Empty);
            var ddl = Regex.IsMatch(sql, @"^\s*(CREATE|ALTER)\s+TABLE\b", RegexOptions.IgnoreCase);
            if (ddl)
            {
                sql = TypeName.Replace(sql, m => MariaDbType(m.Groups[1].Value.ToLowerInvariant(), m.Groups[2].Value.ToLowerInvariant()));
                sql = Regex.Replace(sql, @"\bIDENTITY\b", "AUTO_INCREMENT");
            }
            // MariaDB names are at most 64 characters long.
            sql = LongName.Replace(sql, m => m.Groups[1].Value + " [" + m.Groups[2].Value.Substring(0, 55) + "_" + ((uint)m.Groups[2].Value.GetHashCode()).ToString("x8") + "]");
            sql = CastOfConstant.Replace(sql, "$1");
            sql = Regex.Replace(sql, @"\bSysDateTime\(\)", "NOW(6)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bSysUtcDateTime\(\)", "UTC_TIMESTAMP(6)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bscope_identity\(\)", "LAST_INSERT_ID()", RegexOptions.IgnoreCase);
            sql = sql.Replace("@@ROWCOUNT", "ROW_COUNT()");
            sql = Regex.Replace(sql, @"^(\s*)DELETE\s+\[", "$1DELETE FROM [", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            // Statements of one command are separated by a semicolon.
            if (Regex.IsMatch(sql, @"^\s*(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase))
                sql = NextStatement.Replace(sql, ";\n");
            return LimitInsteadOfTop(sql);
        }

        /// <summary>
        /// The mapped types do not always behave as in SQL Server. tinyint(1) keeps values other
        /// than 0 and 1, where bit stores any nonzero value as 1. char(36) sorts and compares GUIDs
        /// as text.
        /// </summary>
        static string MariaDbType(string type, string size)
        {
            switch (type)
            {
                case "nvarchar":
                case "varchar":
                    return size == "max" ? "longtext" : "varchar(" + size + ")";
                case "varbinary":
                    return size == "max" ? "longblob" : "varbinary(" + size + ")";
                case "bit":
                    return "tinyint(1)";
                case "datetime":
                    return "datetime(3)";
                case "datetime2":
                    return "datetime(6)";
                case "uniqueidentifier":
                    return "char(36)";
                default:
                    return size == string.Empty ? type : type + "(" + size + ")";
            }
        }

        /// <summary>
        /// "SELECT TOP (n) ..." becomes "SELECT ... LIMIT n" at the end of that SELECT: the end of
        /// the text, or the bracket that closes the subquery it stands in. Inner ones first.
        /// </summary>
        static string LimitInsteadOfTop(string sql)
        {
            foreach (Match top in Top.Matches(sql).Cast<Match>().Reverse())
            {
                var end = sql.Length;
                var depth = 0;
                var quoted = false;
                for (var i = top.Index + top.Length; i < sql.Length && end == sql.Length; i++)
                {
                    var c = sql[i];
                    if (c == '\'')
                        quoted = !quoted;
                    else if (!quoted && c == '(')
                        depth++;
                    else if (!quoted && c == ')' && depth-- == 0)
                        end = i;
                }
                sql = sql.Substring(0, end) + " LIMIT " + top.Groups[2].Value + " " + sql.Substring(end);
                sql = sql.Substring(0, top.Index) + "SELECT " + top.Groups[1].Value + sql.Substring(top.Index + top.Length);
            }
            return sql;
        }
    }
}
