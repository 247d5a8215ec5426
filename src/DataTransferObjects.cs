/*
 * Carries rows between the business-parameter and metadata queries and their callers, with
 * BaseDAL.Query filling each settable property from the column of the same name, in any case.
 * Where queries return one value under different names, a second property forwards to the first,
 * so either column fills it. Properties ending in "toEnum" are write-only: they parse the column's
 * text into an enum through Helper.EnumParse, so a query can return enum names while callers read
 * typed values.
 */
using System;
using System.Collections.Generic;
using HealthLevel.Utilities;

namespace HealthLevel.DataTransferObjects
{
    /// <summary>A business parameter, with the aliases that the queries return.</summary>
    public class DTO_BusinessParameter
    {
        /// <summary>
        /// It is long rather than int, and the tests compare it with the int that creation returns,
        /// cast to long.
        /// </summary>
        public long _Id { get; set; }
        public string Guid { get; set; }
        public int SourceId { get; set; }
        /// <summary>
        /// The tests use 0 for company, 1 for department together with ForDepartmentId, and 2 for
        /// user together with ForUserId.
        /// </summary>
        public int _Scope { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int _CreatedBy { get; set; }
        public DateTime _CreatedOn { get; set; }
        public DateTime _LastUpdatedOn { get; set; }
        /// <summary>
        /// Creation is given "" here, yet the tests read "Y" back, so the stored value does not
        /// come from this property.
        /// </summary>
        public string Available { get; set; }
        public int? ForDepartmentId { get; set; }
        public int? ForUserId { get; set; }
        /// <summary>
        /// The HLDataType's number as text, as the example and the tests set it: "0" for HLText,
        /// "7" for Duration.
        /// </summary>
        public string DataType { get; set; }
        /// <summary>The queries return the data type under this name.</summary>
        public string _DataType { get => DataType; set => DataType = value; }
        public int DataTypeLength { get; set; }
        public string BPValue { get; set; }
        /// <summary>
        /// Null means undated, and the expiry list leaves such parameters out.
        /// </summary>
        public DateTime? ValidUntil { get; set; }
        public bool IsSecured { get; set; }
        public string ScopeName { get; set; }
        public string SourceName { get; set; }
        public string DepartmentName { get; set; }
        public string UserFullName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Filled by the list query; the tests expect 2 for a parameter referenced by one visual
        /// unit detail and one target.
        /// </summary>
        public int UsedIn { get; set; }
    }

    /// <summary>
    /// One row of the expiry list; _Id and ExpirationText alias Id and ExpirationType, so a query
    /// may return either name.
    /// </summary>
    public class DTO_BusinessParameterEmailInfos
    {
        public int Id { get; set; }
        public int _Id { get => Id; set => Id = value; }
        public string BPName { get; set; }
        public int Df { get; set; }
        /// <summary>
        /// Not nullable, since only parameters with a ValidUntil reach this list.
        /// </summary>
        public DateTime ValidUntil { get; set; }
        public string EmailType { get; set; }
        /// <summary>
        /// Text such as "today", "1week" or "-1week" in the tests.
        /// </summary>
        public string ExpirationType { get; set; }
        public string ExpirationText { get => ExpirationType; set => ExpirationType = value; }
    }

    /// <summary>The values of one MetaDataPaletteConfiguration row, one property for each parameter of its insert.</summary>
    public class DTO_MetaDataPaletteConfiguration
    {
        public int FieldKey { get; set; }
        public string CategoryName { get; set; }
        public string FieldName { get; set; }
        public string FieldDesc { get; set; }
        public string DataType { get; set; }
        public string DisplayInPalette { get; set; }
        public bool Available { get; set; }
        public string Filterable { get; set; }
        public string Measurable { get; set; }
        public string FunctionNameText { get; set; }
        public int CategoryDisplayOrder { get; set; }
        public int FieldDisplayOrder { get; set; }
        public string ShowInUserSettings { get; set; }
        public string ShowUserSettingsFilter { get; set; }
        public string AddNewVUDefault { get; set; }
        public short ScaleId { get; set; }
        public int RankOrganizer { get; set; }
        public string FunctionName { get; set; }
        public bool IsPii { get; set; }
        /// <summary>
        /// Nullable, so a row may have no category.
        /// </summary>
        public int? fk_CategoryId { get; set; }
    }

    /// <summary>A palette field as the metadata queries return it.</summary>
    public class DTO_MetaData
    {
        public int FieldKey { get; set; }
        public string CategoryName { get; set; }
        public string FieldName { get; set; }
        public string FieldDesc { get; set; }
        public Helper.HLDataType DataType { get; set; }
        /// <summary>
        /// Reading gives the enum's name. Writing parses with ignoreCase, so "hltext", "HLText" or
        /// the number "0" all set HLText, while empty or unknown text throws from Enum.Parse.
        /// </summary>
        public string DataTypeString { get => DataType.ToString(); set => DataType = Helper.EnumParse<Helper.HLDataType>(value, true); }
        public string FunctionName { get; set; }
        public string FunctionNameTextString { get; set; }
        public short ScaleIdSmallInt { get; set; }
        public int RankOrganizer { get; set; }
        public string DisplayInPaletteString { get; set; }
    }

    /// <summary>A bin of a field; the queries return each enum as text under its name plus "toEnum".</summary>
    public class DTO_MetaDataBin
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>The field's name, which a Top 10 or Bottom 10 bin's name ends with.</summary>
        public string FieldName { get; set; }
        public string Description { get; set; }
        public bool Default { get; set; }
        public bool DefaultBin { get => Default; set => Default = value; }
        public Helper.HLDataType DataType { get; set; }
        /// <summary>
        /// Write-only and case-sensitive, unlike DataTypeString: "HLText" parses but "hltext"
        /// throws.
        /// </summary>
        public string DataTypetoEnum { set => DataType = Helper.EnumParse<Helper.HLDataType>(value); }
        public Helper.BinType BinType { get; set; }
        public string BinTypetoEnum { set => BinType = Helper.EnumParse<Helper.BinType>(value); }
        public Helper.SqlDataType SqlDataType { get; set; }
        public string SqlDataTypetoEnum { set => SqlDataType = Helper.EnumParse<Helper.SqlDataType>(value); }
        public Helper.SortOrder SortOrder { get; set; }
        public string SortOrdertoEnum { set => SortOrder = Helper.EnumParse<Helper.SortOrder>(value); }
        public string SqlColumnName { get; set; }
        public string SqlColumnText { get; set; }
        public string SqlGroupNumber { get; set; }
        public string FieldNameSuffix { get; set; }
        public string CanDrillThru { get; set; }
        /// <summary>
        /// It has no initializer, so it is null until code assigns it.
        /// </summary>
        public List<DTO_MetaDataBinDetail> BinDetail { get; set; }
    }

    public class DTO_MetaDataBinDetail
    {
        public int Id { get; set; }
        public int MetaDataBinId { get; set; }
        public int GroupNumber { get; set; }
        public string DisplayText { get; set; }
        /// <summary>"" when the column is NULL.</summary>
        public string SqlFilter { get; set; } = "";
        /// <summary>
        /// A second, write-only column name for SqlFilter.
        /// </summary>
        public string SqlFiltertoEmpty { set => SqlFilter = value; }
        public string CanDrillThru { get; set; }
    }

    /// <summary>A column of a drill-through set with the table, alias, key and join that it needs.</summary>
    public class DTO_MetadataDrillThruColumn
    {
        public int MetaDataId { get; set; }
        public int MDSColumnId { get; set; }
        public string FieldName { get; set; }
        public string DataType { get; set; }
        public int DisplayOrder { get; set; }
        public string EmptyColor { get; set; }
        public string DisplayFormat { get; set; }
        public string JavascriptTarget { get; set; }
        public string javascriptTargetParams { get; set; }
        public bool hideInDrillThru { get; set; }
        public int EncryptforMDSCId { get; set; }
        public bool DisplayTruncateColumn { get; set; }
        public int fk_ocvid { get; set; }
        /// <summary>
        /// The four properties ending in 1 describe one joined table: its name, alias, column and
        /// primary key.
        /// </summary>
        public string SqlTableName1 { get; set; }
        public string SqlAliasName1 { get; set; }
        public string SqlColumnName1 { get; set; }
        public string SqlTableName1_PK { get; set; }
        public string SqlFactTableName { get; set; }
        public string SqlFactTableAliasName { get; set; }
        public string SqlFactTableJoinKey { get; set; }
        public bool IsFactColNonNullable { get; set; }
    }
}
