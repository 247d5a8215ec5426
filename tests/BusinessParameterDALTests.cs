/*
 * Checks BusinessParameterDAL against a new database for each test. xUnit makes a new instance per
 * test, so the constructor rebuilds the database, runs Initialize and adds user Ada Lovelace, whom
 * creation by user 1 refers to. The parameter helper builds a company-wide text parameter with a
 * new Guid, and create stores it as user 1 and returns its id. Each test then drives the DAL and
 * reads the results back through the DAL or through direct SQL.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using HealthLevel.DataTransferObjects;
using HealthLevel.Utilities;
using Xunit;

public class BusinessParameterDALTests
{
    /// <summary>
    /// The enum's positions as text, the form that DataType holds: HLText is "0" and Duration is
    /// "7".
    /// </summary>
    static readonly string text = ((int)Helper.HLDataType.HLText).ToString(), duration = ((int)Helper.HLDataType.Duration).ToString();
    readonly BusinessParameterDAL dal = new BusinessParameterDAL();

    public BusinessParameterDALTests()
    {
        Database.New();
        BusinessParameterDAL.Initialize("Platform");
        Database.Insert("Users", new { FirstName = "Ada", LastName = "Lovelace" });
    }

    /// <summary>
    /// The defaults give a company-wide text parameter from source 2 (scope 0, no department or
    /// user, undated, not secured), whose source name the list reads as Foundations Community.
    /// </summary>
    DTO_BusinessParameter parameter(string name, string value = "1", string dataType = null, int scope = 0, int? department = null, int? user = null,
        DateTime? validUntil = null, bool secured = false)
    {
        return new DTO_BusinessParameter
        {
            Guid = Guid.NewGuid().ToString(), SourceId = 2, _Scope = scope, Name = name, Description = name + " description", Available = "",
            ForDepartmentId = department, ForUserId = user, DataType = dataType ?? text, BPValue = value, ValidUntil = validUntil,
            IsSecured = secured, ScopeName = "Company Wide"
        };
    }

    int create(DTO_BusinessParameter parameter)
    {
        return dal.CreateNewBusinessParameter(parameter, 1);
    }

    [Fact]
    public void InitializeCreatesTheSchemaAndSeedsItOnce()
    {
        // This second run, after the constructor's, checks that seeding adds no duplicate rows.
        BusinessParameterDAL.Initialize("Platform");

        Assert.Equal(Enumerable.Range(1, 6), Database.Query<int>("SELECT Id FROM dim_BPSource ORDER BY Id"));
        Assert.Equal(new[] { -1, 0, 1, 2 }, Database.Query<int>("SELECT _key FROM dim_department WHERE _key = ETLOutputKey ORDER BY _key"));
        Assert.Equal(new[] { 1, 2 }, Database.Query<int>("SELECT FieldKey FROM MetaDataPaletteConfiguration ORDER BY FieldKey"));
        Assert.Equal(new[] { 1, 2 }, Database.Query<int>("SELECT FieldKey FROM MetaDataField ORDER BY FieldKey"));
        Assert.Equal(new[] { "BPComputed", "SingleValueReport", "computed" }, Database.Query<string>("SELECT TableName FROM MetaDataTable ORDER BY Id"));
        Assert.Equal(0, Database.Query<int>("SELECT COUNT(*) FROM BusinessParameters").Single());
    }

    [Fact]
    public void DurationMigrationConvertsOldValuesOnceWithABackup()
    {
        DTO_BusinessParameter old = parameter("Old", "01:05:30", duration);
        create(old);
        create(parameter("Out of range", "10:25:00", duration));
        create(parameter("Text", "01:05:30"));
        // The backup values asserted below exist after this drop, so the migration adds the column
        // back before writing them.
        BaseDAL.Execute("ALTER TABLE BusinessParameters DROP COLUMN BPValue_Backup");

        BusinessParameterDAL.UpdateOldBPDurationValues();
        // "01:05:30" as a duration becomes "1d:5h:30m" with the old text in BPValue_Backup.
        // "10:25:00" keeps its value, though its backup is filled. The text parameter is unchanged
        // and has no backup, which ISNULL turns into ''.
        Assert.Equal(new[] { "1d:5h:30m 01:05:30", "10:25:00 10:25:00", "01:05:30 " },
            Database.Query<string>("SELECT BPValue + ' ' + ISNULL(BPValue_Backup, '') FROM BusinessParameters ORDER BY Id"));

        // After an edit to "02:00:00", a second run leaves that value as typed, so the migration
        // does not repeat.
        old.BPValue = "02:00:00";
        dal.EditBusinessParameter(old, 1);
        BusinessParameterDAL.UpdateOldBPDurationValues();
        Assert.Equal("02:00:00", dal.GetBusinessParameterByGuid(Guid.Parse(old.Guid)).Single().BPValue);
    }

    [Fact]
    public void DurationMigrationFailureIsTracedAndMailedNotThrown()
    {
        // Dropping the table makes the migration fail, and the listener captures what gets traced
        // in place of an exception.
        BaseDAL.Execute("DROP TABLE BusinessParameters");
        var log = new StringWriter();
        var listener = new TextWriterTraceListener(log);
        Trace.Listeners.Add(listener);
        try
        {
            BusinessParameterDAL.UpdateOldBPDurationValues();
        }
        finally
        {
            // Trace.Listeners is shared by the whole process, so the listener is removed even if
            // the call throws.
            Trace.Listeners.Remove(listener);
        }
        // Flushing first ensures that every traced line is in the StringWriter.
        listener.Flush();
        Assert.Contains("Error updating duration values", log.ToString());
        // No SMTP host is set in this test, so the send fails, and SendCriticalEmail traces that
        // failure rather than throwing it.
        Assert.Contains("Sending critical e-mail 'CRITICAL ERROR INTERVENTION NEEDED: UpdateOldBPDurationValues Failed' failed", log.ToString());
    }

    [Fact]
    public void CreateReturnsTheIdAndListShowsEachScopeWithNamesAndUsage()
    {
        int company = create(parameter("Company"));
        int department = create(parameter("Department", scope: 1, department: 2));
        int user = create(parameter("User", scope: 2, user: 1));
        // Department 9 has no row, and the list below has only three entries, so this parameter is
        // left out.
        create(parameter("Unknown department", scope: 1, department: 9));
        // Company's UsedIn comes to 2: one detail row in an undeleted, unpreviewed visual unit,
        // and one target whose TargetValue is its id, reached through UserVisualUnitTarget.
        Database.Insert("VisualUnit", new { Deleted = "N", Preview = "N" });
        Database.Insert("VisualUnitDetail", new { VisualUnitId = 1, BusinessParameterId = company });
        Database.Insert("Target", new { TargetValue = company, TargetInputType = 1 });
        Database.Insert("UserVisualUnitTarget", new { TargetId = 1 });

        var list = dal.GetAllBusinessParameters(null);

        Assert.Equal(new[] { 1, 2, 3 }, new[] { company, department, user });
        Assert.Equal(new[] { "Company|Foundations Community|||Ada Lovelace|2", "Department|Foundations Community|Radiology||Ada Lovelace|0",
            "User|Foundations Community||Ada Lovelace|Ada Lovelace|0" },
            list.Select(p => string.Join("|", p.Name, p.SourceName, p.DepartmentName, p.UserFullName, p.FirstName + " " + p.LastName, p.UsedIn)));
        Assert.Equal("Department", dal.GetAllBusinessParameters(department).Single().Name);
    }

    [Fact]
    public void ReadsOneByGuidAndById()
    {
        DTO_BusinessParameter created = parameter("Budget", "125000", validUntil: new DateTime(2027, 1, 31));
        int id = create(created);

        // The Guid is looked up in upper case and still found, because text compares without case;
        // Available reads back "Y" though it was created as "".
        DTO_BusinessParameter byGuid = dal.GetBusinessParameterByGuid(Guid.Parse(created.Guid.ToUpper())).Single();
        Assert.Equal(new object[] { (long)id, "Budget", "125000", text, "Y", new DateTime(2027, 1, 31), 1 },
            new object[] { byGuid._Id, byGuid.Name, byGuid.BPValue, byGuid.DataType, byGuid.Available, byGuid.ValidUntil, byGuid._CreatedBy });
        Assert.Equal(created.Guid, dal.GetBusinessParameterById(id).Single().Guid);
        // The static overload takes a float and returns one DTO, or null when no row has that id.
        Assert.Equal(created.Guid, BusinessParameterDAL.GetBusinessParameterById((float)id).Guid);
        Assert.Null(BusinessParameterDAL.GetBusinessParameterById(id + 1f));
    }

    [Fact]
    public void EditChangesTheRowOfTheGuid()
    {
        DTO_BusinessParameter edited = parameter("Budget", "125000", validUntil: DateTime.Today);
        create(edited);
        edited.Name = "Budget 2027";
        edited.BPValue = "130000";
        edited.ValidUntil = null;
        edited.IsSecured = true;

        Assert.Equal(1, dal.EditBusinessParameter(edited, 1));
        // A Guid with no row edits nothing and returns 0.
        Assert.Equal(0, dal.EditBusinessParameter(parameter("Unknown"), 1));
        DTO_BusinessParameter read = dal.GetBusinessParameterByGuid(Guid.Parse(edited.Guid)).Single();
        Assert.Equal(new object[] { "Budget 2027", "130000", null, true }, new object[] { read.Name, read.BPValue, read.ValidUntil, read.IsSecured });
    }

    [Fact]
    public void ReferencedWhenAnUndeletedVisualUnitUsesIt()
    {
        DTO_BusinessParameter used = parameter("Used"), unused = parameter("Unused");
        // Only Deleted matters, not Preview: the first unit counts and the deleted second unit
        // does not.
        Database.Insert("VisualUnit", new { Deleted = "N", Preview = "Y" });
        Database.Insert("VisualUnit", new { Deleted = "Y", Preview = "N" });
        Database.Insert("VisualUnitDetail", new { VisualUnitId = 1, BusinessParameterId = create(used) });
        Database.Insert("VisualUnitDetail", new { VisualUnitId = 2, BusinessParameterId = create(unused) });

        Assert.True(dal.IsBusinessParameterReferenced(Guid.Parse(used.Guid)));
        Assert.False(dal.IsBusinessParameterReferenced(Guid.Parse(unused.Guid)));
    }

    [Fact]
    public void SoftDeleteHidesItFromEveryReader()
    {
        DTO_BusinessParameter deleted = parameter("Deleted", validUntil: DateTime.Today);
        int id = create(deleted);

        // The row stays, as the count below shows, but every reader skips it.
        Assert.Equal(1, dal.DeleteBusinessParameter(Guid.Parse(deleted.Guid)));
        Assert.Empty(dal.GetAllBusinessParameters(null));
        Assert.Empty(dal.GetBusinessParameterByGuid(Guid.Parse(deleted.Guid)));
        Assert.Empty(dal.GetBusinessParameterById(id));
        Assert.Null(BusinessParameterDAL.GetBusinessParameterById((float)id));
        Assert.Empty(BusinessParameterDAL.GetBusinessParametersList(text, false));
        Assert.Equal(1, Database.Query<int>("SELECT COUNT(*) FROM BusinessParameters").Single());
    }

    [Fact]
    public void EmailListGivesTheExpirationOfEachDatedParameter()
    {
        // 15:00 today still gives 0; a week back gives 7 and "1week"; a week ahead gives -7 and
        // "-1week"; the undated parameter is absent.
        create(parameter("Today", validUntil: DateTime.Today.AddHours(15)));
        create(parameter("Week past", validUntil: DateTime.Today.AddDays(-7)));
        create(parameter("Week ahead", validUntil: DateTime.Today.AddDays(7)));
        create(parameter("Undated"));

        Assert.Equal(new[] { "1 Today 0 today", "2 Week past 7 1week", "3 Week ahead -7 -1week" },
            BusinessParameterDAL.GetBusinessParameterEmailList().Select(info => $"{info.Id} {info.BPName} {info.Df} {info.ExpirationType}"));
    }

    [Fact]
    public void ListsByDataTypeAndSecurity()
    {
        create(parameter("Open text"));
        create(parameter("Secured text", secured: true));
        // The duration parameter is excluded by its data type, and the secured flag splits the two
        // text parameters.
        create(parameter("Open duration", "1d", duration));

        Assert.Equal("Open text", BusinessParameterDAL.GetBusinessParametersList(text, false).Single().Name);
        Assert.Equal("Secured text", BusinessParameterDAL.GetBusinessParametersList(text, true).Single().Name);
    }

    /// <summary>
    /// 2d:5h:30m is 2·86400 + 5·3600 + 30·60 = 192600, and 3h:2m:1s is 10800 + 120 + 1 = 10921. A
    /// unit letter may be upper case, and DataType is given here as the enum's name. Colon text
    /// like 10:25:00, null, and HLText values come back unchanged.
    /// </summary>
    [Theory]
    [InlineData("Duration", "2d:5h:30m", "192600")]
    [InlineData("Duration", "3h:2m:1s", "10921")]
    [InlineData("Duration", "45m", "2700")]
    [InlineData("Duration", "59S", "59")]
    [InlineData("Duration", "10:25:00", "10:25:00")]
    [InlineData("Duration", null, null)]
    [InlineData("HLText", "2d", "2d")]
    public void ConvertBPValueGivesADurationInSeconds(string dataType, string value, string expected)
    {
        Assert.Equal(expected, BusinessParameterDAL.ConvertBPValue(new DTO_BusinessParameter { DataType = dataType, BPValue = value }));
    }
}
