// Stand-in for SQL Server: a DbProviderFactory whose connections are SQLite's (Microsoft.Data.Sqlite),
// for BaseDAL.Factory where no SQL Server can be had. The connection string is SQLite's. Before a command
// runs, its T-SQL is turned into SQLite's, no more than the T-SQL of Back end needs; SQLite does the work.
// SQLite ignores TransactionScope.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }
    }

    /// <summary>A SQLite connection with SQL Server's functions that the T-SQL calls, and its LIKE.</summary>
    public class StandInConnection : SqliteConnection
    {
        public override void Open()
        {
            base.Open();
            CreateFunction("GETDATE", () => DateTime.Now);
            // Day boundaries crossed from start to end, the only part that the T-SQL asks for.
            CreateFunction("DATEDIFF", (string datePart, DateTime start, DateTime end) => (end.Date - start.Date).Days);
            // The English name of the day, the only part (DW) that the T-SQL asks for.
            CreateFunction("DATENAME", (string datePart, DateTime date) => date.DayOfWeek.ToString());
            CreateFunction("like", (string pattern, string value) => value == null ? (bool?)null : Like(pattern, value));
        }

        public override SqliteCommand CreateCommand()
        {
            return new StandInCommand { Connection = this };
        }

        /// <summary>T-SQL's LIKE without case: % any text, _ one character, [...] and [^...] one of a set or not.</summary>
        private static bool Like(string pattern, string value)
        {
            string regex = Regex.Replace(pattern, @"\[\^?[^\]]*\]|%|_|[^\[%_]+", m =>
                m.Value == "%" ? ".*" : m.Value == "_" ? "." : m.Value[0] == '[' ? m.Value : Regex.Escape(m.Value));
            return Regex.IsMatch(value, "^" + regex + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }

    /// <summary>A SQLite command that takes T-SQL, and parameters named as on SQL Server.</summary>
    public class StandInCommand : SqliteCommand
    {
        public override string CommandText
        {
            get => base.CommandText;
            set => base.CommandText = TSql.ToSqlite(value);
        }

        public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            foreach (SqliteParameter parameter in Parameters)
            {
                // SQL Server matches @names in any case; a Guid binds as its text.
                Match name = Regex.Match(CommandText, "@" + Regex.Escape(parameter.ParameterName.TrimStart('@')) + @"\b", RegexOptions.IgnoreCase);
                if (name.Success)
                {
                    parameter.ParameterName = name.Value;
                }
                if (parameter.Value is Guid)
                {
                    parameter.Value = parameter.Value.ToString();
                    parameter.ResetSqliteType();
                }
            }
            return base.ExecuteReader(behavior);
        }
    }

    /// <summary>Turns the T-SQL that Back end sends into SQLite's.</summary>
    public static class TSql
    {
        private const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private const string literal = @"'(?:[^']|'')*'";

        public static string ToSqlite(string sql)
        {
            sql = Regex.Replace(sql, @"\[dbo\]\.", "", options);
            sql = Regex.Replace(sql, @"CONSTRAINT\s+\S+\s+PRIMARY KEY CLUSTERED\s*\([^)]*\)\s*WITH\s*\([^)]*\)\s*ON \[PRIMARY\]", "", options);
            sql = Regex.Replace(sql, @",(\s*\))", "$1", options);
            // T-SQL needs no ';' between two statements, SQLite does.
            sql = Regex.Replace(sql, @"\bSET\s+\w+\s+ON\b|\bON \[PRIMARY\]", ";", options);
            sql = Regex.Replace(sql, @"CREATE TABLE\s+\[?(\w+)\]?\s*\(\s*(\[?\w+\]?)\s+\S+\s+IDENTITY\((-?\d+),\s*(-?\d+)\)([^;]*;)", identity, options);
            // Text compares without case, as under SQL Server's default collation.
            sql = Regex.Replace(sql, @"(?<!\bAS\s+)(\[?\b(?:n?var)?char\b\]?(?:\(\s*\w+\s*\))?)", "$1 COLLATE NOCASE", options);
            Match declare = Regex.Match(sql, @"DECLARE\s+(@\w+)\s+\w+\s*=\s*(.*?);", options);
            if (declare.Success)
            {
                sql = sql.Remove(declare.Index, declare.Length);
                sql = Regex.Replace(sql, Regex.Escape(declare.Groups[1].Value) + @"\b", "(" + declare.Groups[2].Value + ")", options);
            }
            sql = Regex.Replace(sql, literal + @"|\bN(?=')", m => m.Value == "N" ? "" : m.Value, options);
            sql = Regex.Replace(sql, @"\+(?=\s*')|" + literal + @"(\s*\+)?", m =>
                m.Value == "+" ? "||" : m.Groups[1].Success ? m.Value.TrimEnd('+') + "||" : m.Value, options);
            sql = Regex.Replace(sql, @"\bISNULL\(", "IFNULL(", options);
            sql = Regex.Replace(sql, @"\bscope_identity\(\)", "last_insert_rowid()", options);
            sql = Regex.Replace(sql, @"\bCAST\(([^()]*(?:\([^()]*\)[^()]*)*) AS DATE\)", "date($1)", options);
            sql = Regex.Replace(sql, @"\b(DATEDIFF|DATENAME)\(\s*(\w+)", "$1('$2'", options);
            sql = Regex.Replace(sql, @"INFORMATION_SCHEMA\.TABLES", "(SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table')", options);
            sql = Regex.Replace(sql, @"INFORMATION_SCHEMA\.COLUMNS",
                "(SELECT t.name AS TABLE_NAME, c.name AS COLUMN_NAME FROM sqlite_master t, pragma_table_info(t.name) c WHERE t.type = 'table')", options);
            return sql;
        }

        /// <summary>
        /// IDENTITY(1,1) numbers as SQLite's AUTOINCREMENT; another seed or step through a trigger
        /// that gives each new row the largest key plus the step, or the seed.
        /// </summary>
        private static string identity(Match m)
        {
            string table = m.Groups[1].Value, column = m.Groups[2].Value, seed = m.Groups[3].Value, step = m.Groups[4].Value;
            if (seed == "1" && step == "1")
            {
                return $"CREATE TABLE {table}({column} INTEGER PRIMARY KEY AUTOINCREMENT{m.Groups[5].Value}";
            }
            return $"CREATE TABLE {table}({column} INTEGER PRIMARY KEY{m.Groups[5].Value}"
                + $" CREATE TRIGGER {table}_identity AFTER INSERT ON {table} BEGIN UPDATE {table} SET {column} ="
                + $" (SELECT IFNULL(MAX({column}) + {step}, {seed}) FROM {table} WHERE rowid <> NEW.rowid) WHERE rowid = NEW.rowid; END;";
        }
    }
}
