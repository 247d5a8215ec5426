using System.Collections.Generic;
using System.Linq;

namespace Foundations.CommonPlatform.DataLayer
{
    /// <summary>
    /// Runs schema statements only where the database lacks what they create, so that platform
    /// initialization can run at every start.
    /// </summary>
    public static class SchemaInitHelper
    {
        private static bool exists(string sql, Dictionary<string, object> parameters)
        {
            return BaseDAL.Query<int>(sql, parameters).First() > 0;
        }

        /// <summary>Runs sql when the table is absent.</summary>
        public static void check_create_table(string table, string sql)
        {
            if (!exists("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @table",
                new Dictionary<string, object> { { "table", table } }))
            {
                BaseDAL.Execute(sql);
            }
        }

        public static bool check_column_exist(string table, string column)
        {
            return exists("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table AND COLUMN_NAME = @column",
                new Dictionary<string, object> { { "table", table }, { "column", column } });
        }

        /// <summary>Runs sql when the column is absent.</summary>
        public static void check_add_column(string table, string column, string sql)
        {
            if (!check_column_exist(table, column))
            {
                BaseDAL.Execute(sql);
            }
        }

        /// <summary>Runs sql, with its parameters if any, when no row of the table has value in column.</summary>
        public static void check_insert_row_exist(string table, string column, string value, string sql, Dictionary<string, object> parameters = null)
        {
            if (!exists("SELECT COUNT(*) FROM [" + table + "] WHERE [" + column + "] = @value",
                new Dictionary<string, object> { { "value", value } }))
            {
                BaseDAL.Execute(sql, parameters);
            }
        }
    }
}
