using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Dapper;
using Microsoft.Data.SqlClient;

namespace Foundations.CommonPlatform.DataLayer
{
    /// <summary>
    /// Base of the data access classes: runs SQL on the platform database, one connection per call,
    /// so work inside an ambient TransactionScope enlists where the provider can. Rows are mapped to
    /// DTOs by Dapper, each column setting the property of its name.
    /// </summary>
    public class BaseDAL
    {
        /// <summary>The provider of the connections: SQL Server unless the caller sets another.</summary>
        public static DbProviderFactory Factory = SqlClientFactory.Instance;

        /// <summary>The connection string of the platform database, set by the caller.</summary>
        public static string ConnectionString;

        private static DbConnection Open()
        {
            DbConnection connection = Factory.CreateConnection();
            connection.ConnectionString = ConnectionString;
            connection.Open();
            return connection;
        }

        /// <summary>The parameters as Dapper takes them: null for DBNull.Value, a SQL NULL either way.</summary>
        private static Dictionary<string, object> values(Dictionary<string, object> parameters)
        {
            return parameters?.ToDictionary(parameter => parameter.Key, parameter => parameter.Value is DBNull ? null : parameter.Value);
        }

        public static int Execute(string sql)
        {
            return Execute(sql, null);
        }

        /// <summary>Returns the number of rows changed.</summary>
        public static int Execute(string sql, Dictionary<string, object> parameters)
        {
            using (DbConnection connection = Open())
            {
                return connection.Execute(sql, values(parameters));
            }
        }

        /// <summary>Returns the value that the statement selects, such as a new identity.</summary>
        public static int ExecuteAndReturnIdentity(string sql, Dictionary<string, object> parameters)
        {
            using (DbConnection connection = Open())
            {
                return connection.ExecuteScalar<int>(sql, values(parameters));
            }
        }

        /// <summary>
        /// A DTO gets each column in the property of its name, in any case; a simple type gets the
        /// first column. Parameters may be null.
        /// </summary>
        public static List<T> Query<T>(string sql, Dictionary<string, object> parameters)
        {
            using (DbConnection connection = Open())
            {
                return connection.Query<T>(sql, values(parameters)).ToList();
            }
        }

        /// <summary>Returns the rows as the one table of a DataSet, its columns taking values of any type.</summary>
        public static DataSet Query(string sql)
        {
            DataSet dataSet = new DataSet();
            using (DbConnection connection = Open())
            using (IDataReader reader = connection.ExecuteReader(sql))
            {
                DataTable table = dataSet.Tables.Add();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add(reader.GetName(i), typeof(object));
                }
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            return dataSet;
        }
    }
}
