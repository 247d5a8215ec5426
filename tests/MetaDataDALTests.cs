/*
 * These tests give each case a fresh platform database, seed it with metadata rows, and check what
 * MetaDataDAL and BusinessParameterDAL read back. Seeds often carry padding, lower case or
 * out-of-order rows, so the asserts also pin down trimming, parsing, defaults and sort order. The
 * field and bin helpers write the palette, bin and bin-map rows that most reads join on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using HealthLevel.DataTransferObjects;
using HealthLevel.Utilities;
using Xunit;

public class MetaDataDALTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so every test starts on its own empty database file.
    /// </summary>
    public MetaDataDALTests()
    {
        Database.New();
    }

    /// <summary>
    /// Yields a live palette field unless available is 0 or deletedOn is set. The category is
    /// padded so that reads must trim it to "Exams".
    /// </summary>
    static void field(int key, string name, string dataType, int available = 1, DateTime? deletedOn = null)
    {
        Database.Insert("MetaDataPaletteConfiguration", new { FieldKey = key, CategoryName = " Exams ", FieldName = name, DataType = dataType,
            DisplayInPalette = "Y", Available = available, DeletedOn = deletedOn });
    }

    /// <summary>
    /// Bins get ids 1, 2, 3 in call order. The map row links the bin just inserted, taken as
    /// MAX(Id), to the field key. An empty canDrillThru is read back as "Y", and " 1 " as group
    /// number "1".
    /// </summary>
    static void bin(int field, string name, string dataType, int defaultBin, string canDrillThru = "")
    {
        Database.Insert("MetaDataBin", new { Name = name, Description = "By " + name, DataType = dataType, SqlDataType = "INT",
            SqlColumn = "ColumnName_" + name, SqlColumnText = "ColumnName_" + name, SqlGroupNumber = " 1 ", DefaultBin = defaultBin,
            BinType = "Dynamic", SortOrder = "DESC", CanDrillThru = canDrillThru });
        Database.Insert("MetaDataBinMap", new { MetaDataId = field, MetaDataBinId = Database.Query<int>("SELECT MAX(Id) FROM MetaDataBin").Single() });
    }

    [Fact]
    public void DefaultFiltersSchemaIsCreatedOnce()
    {
        MetaDataDAL.Initialize_DefaultFiltersSchema();
        Database.Insert("MapDefaultFilters", new { MeasureMetaDataId = 1, FilterMetaDataId = 2 });
        // The second call must leave the table and its row in place: one row, with Id 1 and
        // Available defaulted to 1.
        MetaDataDAL.Initialize_DefaultFiltersSchema();

        Assert.Equal(new[] { 1, 1 }, Database.Query<int>("SELECT Id FROM MapDefaultFilters UNION ALL SELECT Available FROM MapDefaultFilters"));
    }

    [Fact]
    public void ClosureMapKeepsTheFirstListOfAKey()
    {
        var first = new List<DTO_MetaData> { new DTO_MetaData { FieldKey = 7 } };
        MetaDataDAL.AddToClosureMap(-70, first);
        // A second list under the same key must not replace the first, and a key never added gives
        // null.
        MetaDataDAL.AddToClosureMap(-70, new List<DTO_MetaData>());

        Assert.Same(first, MetaDataDAL.GetClosureListForMetadata(-70));
        Assert.Null(MetaDataDAL.GetClosureListForMetadata(-71));
    }

    [Fact]
    public void GetMetaDataGivesAnAvailableUndeletedFieldWithItsDataType()
    {
        // " hldate " must come back parsed as HLDate and the name trimmed to "Exam date".
        field(20, " Exam date ", " hldate ");
        field(21, "Unavailable", "HLText", available: 0);
        field(22, "Deleted", "HLText", deletedOn: DateTime.Today);

        DTO_MetaData metaData = MetaDataDAL.GetMetaData(20);
        Assert.Equal(new object[] { 20, "Exams", "Exam date", Helper.HLDataType.HLDate, "Y" },
            new object[] { metaData.FieldKey, metaData.CategoryName, metaData.FieldName, metaData.DataType, metaData.DisplayInPaletteString });
        Assert.Null(MetaDataDAL.GetMetaData(21));
        Assert.Null(MetaDataDAL.GetMetaData(22));
        // Unavailable, deleted and unknown keys all give null.
        Assert.Null(MetaDataDAL.GetMetaData(23));
    }

    [Fact]
    public void BinListGivesStoredThenBuiltInBinsOfTheDataType()
    {
        field(20, "Exam date", "HLDate");
        bin(20, "FiscalYear", "HLDate", 0);
        field(21, "Report date", "HLDate");
        bin(21, "Week", "HLDate", 1, "N");
        field(22, "Comment", "HLText");
        bin(22, "Initial", "HLText", 1);

        // Each bin is flattened to one string so the whole list, in order, is compared at once.
        Func<int, IEnumerable<string>> bins = metaDataId => MetaDataDAL.GetMetaDataBinList(metaDataId)
            .Select(b => $"{b.Id} {b.Name} {b.Default} {b.CanDrillThru} {b.FieldNameSuffix} {b.BinType} {b.SortOrder}");
        // Field 20's stored bin has DefaultBin 0, so the built-in Day bin (40905) becomes the
        // default. After the stored bins come Year, Month and Day, sorted ASC with drill-through
        // "Y".
        Assert.Equal(new[] { "1 FiscalYear False Y _FiscalYear Dynamic DESC", "40903 Year False Y _Year Dynamic ASC",
            "40904 Month False Y _Month Dynamic ASC", "40905 Day True Y _Day Dynamic ASC" }, bins(20));
        // Here the stored Week bin is the default, so Day is not. Its "N" drill-through is kept.
        Assert.Equal(new[] { "2 Week True N _Week Dynamic DESC", "40903 Year False Y _Year Dynamic ASC",
            "40904 Month False Y _Month Dynamic ASC", "40905 Day False Y _Day Dynamic ASC" }, bins(21));
        // The HLText field gives no bins at all, even though a bin is mapped to it.
        Assert.Empty(bins(22));
    }

    [Fact]
    public void GetMetaDataBinGivesABuiltInOrStoredBinWithItsDetails()
    {
        bin(20, "FiscalYear  ", "HLDate", 1);
        Database.Insert("MetaDataBinDetail", new { MetaDataBinId = 1, GroupNumber = 2, DisplayText = "Second half", SqlFilter = "Month > 6", CanDrillThru = "N" });
        // Details are inserted as group 2 then group 1, and the first has no SqlFilter.
        Database.Insert("MetaDataBinDetail", new { MetaDataBinId = 1, GroupNumber = 1, DisplayText = "First half", CanDrillThru = "" });

        // Id 0 gives null, while a built-in id gives that bin without any stored row.
        Assert.Null(MetaDataDAL.GetMetaDataBin(0, 20));
        Assert.Equal("Day", MetaDataDAL.GetMetaDataBin(40905, 20).Name);
        DTO_MetaDataBin stored = MetaDataDAL.GetMetaDataBin(1, 20);
        Assert.Equal(new object[] { 1, "FiscalYear", "By FiscalYear", Helper.HLDataType.HLDate, Helper.SqlDataType.INT, Helper.BinType.Dynamic,
            Helper.SortOrder.DESC, "1", "ColumnName_FiscalYear", true, "Y" },
            new object[] { stored.Id, stored.Name, stored.Description, stored.DataType, stored.SqlDataType, stored.BinType,
                stored.SortOrder, stored.SqlGroupNumber, stored.SqlColumnText, stored.Default, stored.CanDrillThru });
        // Details come back sorted by group number. A missing filter reads as empty, hence the
        // double space, and an empty drill-through reads as "Y".
        Assert.Equal(new[] { "1 First half  Y", "2 Second half Month > 6 N" }, stored.BinDetail.Select(d => $"{d.GroupNumber} {d.DisplayText} {d.SqlFilter} {d.CanDrillThru}"));
        // An unknown stored id gives a bin whose Id is 0, not null.
        Assert.Equal(0, MetaDataDAL.GetMetaDataBin(2, 20).Id);
    }

    [Fact]
    public void DrillThruColumnsGiveTheJoinOfEachLiveColumnInOrder()
    {
        // Table ids follow insert order: FactExam 1, DimPatient 2, Accession 3.
        Database.Insert("MetaDataTable", new { TableName = "FactExam", PrimaryKeyName = "ExamId", AliasName = "fe", TableType = "Fact", fk_FactGroup = 1 });
        Database.Insert("MetaDataTable", new { TableName = "DimPatient", PrimaryKeyName = "PatientKey", AliasName = "dp", TableType = "Dimension" });
        Database.Insert("MetaDataTable", new { TableName = "Accession", PrimaryKeyName = "AccessionId", AliasName = "acc", TableType = "Dimension" });
        Database.Insert("MetaDataTableRelation", new { fk_TableName = 1, TableName = "FactExam", FK_Name = "fk_Patient", fk_RelatedTableName = 2 });
        // This relation runs from Accession to FactExam, yet its key still joins Accession to the
        // fact table.
        Database.Insert("MetaDataTableRelation", new { fk_TableName = 3, TableName = "Accession", FK_Name = "fk_Exam", fk_RelatedTableName = 1 });
        field(10, "Patient name", "HLText");
        field(11, "Exam date", "HLDate");
        Database.Insert("MetaDataField", new { FieldKey = 10, ColumnName = "PatientName", TableName = "DimPatient", FactTableName = "FactExam", fk_TableName = 2, fk_FactTable = 1 });
        Database.Insert("MetaDataField", new { FieldKey = 11, ColumnName = "ExamDate", TableName = "FactExam", FactTableName = "FactExam", FactTableJoinKey = "ExamId",
            fk_TableName = 1, fk_FactTable = 1, IsFactColNonNullable = 1 });
        Database.Insert("MetaDataDrillThruSet", new { FromTableQuery = "FactExam", fk_FactTable = 1 });
        Database.Insert("MetaDataDrillThruSetColumn", new { MetaDataDrillThruSetId = 1, MetaDataId = 10, DisplayOrder = 2, hideInDrillThru = 1 });
        Database.Insert("MetaDataDrillThruSetColumn", new { MetaDataDrillThruSetId = 1, MetaDataId = 11, DisplayOrder = 1, EmptyColor = " red " });
        Database.Insert("MetaDataDrillThruSetColumn", new { MetaDataDrillThruSetId = 1, FieldName = "Accession", ColumnName = "AccessionNo", TableName = "Accession",
            fk_TableName = 3, DisplayOrder = 2 });
        // A deleted column with the lowest order, which must be left out.
        Database.Insert("MetaDataDrillThruSetColumn", new { MetaDataDrillThruSetId = 1, MetaDataId = 10, DisplayOrder = 0, DeletedOn = DateTime.Today });

        // Rows are ordered by DisplayOrder and then by column id: 2 (order 1), 1 (order 2), 3
        // (order 2). A column on the fact table itself gets empty join parts. Columns on other
        // tables get the fact table, its upper-cased alias "FE" and the relation's key. The free
        // column gets MetaDataId 0, type HLText and its own field name. " red " comes back
        // trimmed.
        Assert.Equal(new[]
        {
            "2 11 Exam date HLDate FactExam FE ExamId ExamDate |||True False red",
            "1 10 Patient name HLText DimPatient DP PatientKey PatientName FactExam|FE|fk_Patient|False True ",
            "3 0 Accession HLText Accession ACC AccessionId AccessionNo FactExam|FE|fk_Exam|False False "
        }, MetaDataDAL.GetMetaDataDrillThruColumns(1).Select(c => $"{c.MDSColumnId} {c.MetaDataId} {c.FieldName} {c.DataType} {c.SqlTableName1} {c.SqlAliasName1} "
            + $"{c.SqlTableName1_PK} {c.SqlColumnName1} {c.SqlFactTableName}|{c.SqlFactTableAliasName}|{c.SqlFactTableJoinKey}|{c.IsFactColNonNullable} {c.hideInDrillThru} {c.EmptyColor}"));
    }

    [Fact]
    public void InitializeCreatesThePaletteEntriesOfBusinessParameters()
    {
        BusinessParameterDAL.Initialize("Platform");

        // Initialize must add two palette fields, keys 1 and 2, with the business-parameter and
        // single-value-report data types.
        Assert.Equal(new[] { "1 Business Parameter HLBusinessParameter Y", "2 Summary Report Value HLSingleValueReport Y" },
            new[] { MetaDataDAL.GetMetaData(1), MetaDataDAL.GetMetaData(2) }.Select(m => $"{m.FieldKey} {m.FieldName} {m.DataType} {m.DisplayInPaletteString}"));
        // The string concatenation puts Measurable, Filterable, display order and function name in
        // one value per row, ordered by FieldKey.
        Assert.Equal(new[] { "Y N 900 BPCOmputed", "Y N 900 SVRComputed" },
            Database.Query<string>("SELECT Measurable + ' ' + Filterable + ' ' + CAST(CategoryDisplayOrder AS VARCHAR) + ' ' + FunctionNameText FROM MetaDataPaletteConfiguration ORDER BY FieldKey"));
    }
}
