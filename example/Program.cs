// The example: Back end's business-parameter jobs on the SQL Server stand-in (stubs/), in a new SQLite file.
using System;
using System.Collections.Generic;
using System.IO;
using Foundations.CommonPlatform.DataLayer;
using HealthLevel.DataTransferObjects;
using HealthLevel.Utilities;
using SqlServerStandIn;

// Each BaseDAL call opens a new connection from Factory and ConnectionString, so both are set
// before the first call; the Guid gives every run a fresh database file.
BaseDAL.Factory = SqlServerStandInFactory.Instance;
BaseDAL.ConnectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), "backend-example-" + Guid.NewGuid() + ".db");
BaseDAL.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlatformTables.sql")));
// The parameters below name user 1 as their creator, and the tests read this first row back as
// that user's FirstName and LastName.
BaseDAL.Execute("INSERT INTO Users (FirstName, LastName) VALUES (@FirstName, @LastName)",
    new Dictionary<string, object> { { "FirstName", "Ada" }, { "LastName", "Lovelace" } });

// Initialize builds and seeds the schema before any DAL call; the tests show that a second run
// adds no rows.
BusinessParameterDAL.Initialize("Platform");
MetaDataDAL.Initialize_DefaultFiltersSchema();

var dal = new BusinessParameterDAL();
// DataType holds the enum's number as text: HLText is "0" and Duration is "7".
dal.CreateNewBusinessParameter(new DTO_BusinessParameter
{
    Guid = Guid.NewGuid().ToString(), SourceId = 1, Name = "Yearly budget", Description = "Radiology budget", Available = "",
    DataType = ((int)Helper.HLDataType.HLText).ToString(), BPValue = "125000", ScopeName = "Company Wide"
}, 1);
dal.CreateNewBusinessParameter(new DTO_BusinessParameter
{
    Guid = Guid.NewGuid().ToString(), SourceId = 5, Name = "Report turnaround", Description = "Target time to report", Available = "",
    DataType = ((int)Helper.HLDataType.Duration).ToString(), BPValue = "1d:4h:30m", ValidUntil = DateTime.Today.AddDays(7), ScopeName = "Company Wide"
}, 1);

Console.WriteLine("Business parameters:");
foreach (DTO_BusinessParameter parameter in dal.GetAllBusinessParameters(null))
{
    // For a duration, ConvertBPValue gives seconds, so by the arithmetic the tests check,
    // 1d:4h:30m prints as 86400 + 14400 + 1800 = 102600.
    Console.WriteLine($"  {parameter._Id} {parameter.Name} ({parameter.SourceName}, by {parameter.FirstName} {parameter.LastName}, used in {parameter.UsedIn}): "
        + $"{parameter.BPValue} -> {BusinessParameterDAL.ConvertBPValue(parameter)}");
}
Console.WriteLine("Expiry list:");
// Only the second parameter has a ValidUntil, and the tests show that undated parameters are not
// listed.
foreach (DTO_BusinessParameterEmailInfos info in BusinessParameterDAL.GetBusinessParameterEmailList())
{
    Console.WriteLine($"  {info.Id} {info.BPName}: valid until {info.ValidUntil:yyyy-MM-dd}, {info.Df} days past, {info.ExpirationType}");
}
