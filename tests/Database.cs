using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using SqlServerStandIn;

// The tests share BaseDAL's static settings.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A new SQLite file of the SQL Server stand-in for each test, with the platform tables.</summary>
static class Database
{
    public static void New()
    {
        BaseDAL.Factory = SqlServerStandInFactory.Instance;
        BaseDAL.ConnectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), "backend-test-" + Guid.NewGuid() + ".db");
        BaseDAL.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlatformTables.sql")));
    }

    /// <summary>Inserts a row of the named values.</summary>
    public static void Insert(string table, object row)
    {
        var values = row.GetType().GetProperties().ToDictionary(property => property.Name, property => property.GetValue(row));
        BaseDAL.Execute($"INSERT INTO {table} ({string.Join(", ", values.Keys)}) VALUES (@{string.Join(", @", values.Keys)})", values);
    }

    public static List<T> Query<T>(string sql)
    {
        return BaseDAL.Query<T>(sql, null);
    }
}
