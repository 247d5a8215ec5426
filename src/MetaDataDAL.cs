/*
 * Holds the SQL text and static helpers for the metadata that describes palette fields. That
 * metadata lives in MetaDataPaletteConfiguration rows, their MetaDataField mapping rows and the
 * MetaDataTable rows those point to. The SELECT constants serve as base queries, and the ones that
 * end in a WHERE clause take extra "AND ..." conditions appended by callers, as GetMetaData does.
 * Reads go through BaseDAL.Query with a name-to-value parameter dictionary. Schema creation and
 * inserts are handed to SchemaInitHelper together with a table or key to check. The static
 * MetadataClosureMap is the only shared mutable state: AddToClosureMap fills it and
 * GetClosureListForMetadata reads it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using Microsoft.Data.SqlClient;

using HealthLevel.DataTransferObjects;
using HealthLevel.Utilities;
using System.Transactions;

namespace Foundations.CommonPlatform.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
    {
        /// <summary>
        /// Palette fields that are shown, available and undeleted: DisplayInPalette must be 'Y',
        /// Available 1 and DeletedOn null. Text columns are trimmed, and several columns are
        /// renamed with a String or SmallInt suffix, so readers bind to those alias names rather
        /// than the raw column names. The text ends right after "null" with no trailing space, so
        /// any clause appended to it must begin with a space.
        /// </summary>
        const string metaDataPaletteSql = @"SELECT     
                                        FieldKey,
                                         LTRIM(RTRIM(CategoryName)) as CategoryName, 
                                         LTRIM(RTRIM(FieldName)) as FieldName, 
                                         LTRIM(RTRIM(FieldDesc)) as FieldDesc, 
                                         LTRIM(RTRIM(DataType)) as DataTypeString,
                                       
                                         LTRIM(RTRIM(FunctionName)) as FunctionName,
                                         LTRIM(RTRIM(FunctionNameText)) as FunctionNameTextString,
                                        ScaleId as ScaleIdSmallInt,
                                        RankOrganizer,
                                        DisplayInPalette as  DisplayInPaletteString
                                    FROM MetaDataPaletteConfiguration m 
                                    WHERE DisplayInPalette = 'Y' AND m.Available = 1 AND m.DeletedOn is null";

        /// <summary>
        /// Same columns and aliases as metaDataPaletteSql, but without the DisplayInPalette filter,
        /// so hidden fields that are available and undeleted are included. The trailing space after
        /// "null" is what lets GetMetaData append "AND m.FieldKey = ..." directly.
        /// </summary>
        const string metaDataSql = @"SELECT     
                                        FieldKey,
                                         LTRIM(RTRIM(CategoryName)) as CategoryName, 
                                         LTRIM(RTRIM(FieldName)) as FieldName, 
                                         LTRIM(RTRIM(FieldDesc)) as FieldDesc, 
                                         LTRIM(RTRIM(DataType)) as DataTypeString,
                                       
                                         LTRIM(RTRIM(FunctionName)) as FunctionName,
                                         LTRIM(RTRIM(FunctionNameText)) as FunctionNameTextString,
                                        ScaleId as ScaleIdSmallInt,
                                        RankOrganizer,
                                        DisplayInPalette as  DisplayInPaletteString
                                    FROM MetaDataPaletteConfiguration m 
                                    WHERE m.Available = 1 AND m.DeletedOn is null ";

        /// <summary>
        /// Joins each available, undeleted palette field to its undeleted MetaDataField rows and to
        /// the dimension table those rows point to. The inner joins drop any palette row that has
        /// no field row, or whose field row has no table row. A field with two mapping rows comes
        /// back twice; DISTINCT removes only rows that are identical in every column. The isnull
        /// calls fall back to the dimension table when a field has no fact table of its own. For
        /// example, with fk_factTable null, MTF is null, so FactTableName becomes MF.TableName,
        /// FactTableName_PK and FactTableJoinKey become MT.PrimaryKeyName, and FactDrillGroup is
        /// null because the fact group is reached only through MTF.
        /// </summary>
        const string metaDataSqlWithColNames = @"SELECT DISTINCT
                                        MT.TableType as TableType,
                                        M.FieldKey,
                                        LTRIM(RTRIM(M.CategoryName)) as CategoryName, 
                                        LTRIM(RTRIM(M.FieldName)) as FieldName, 
                                        LTRIM(RTRIM(FieldDesc)) as FieldDesc, 
                                        LTRIM(RTRIM(M.DataType)) as DataTypeString,
                                        --M.FieldType,
                                        M.ScaleId as ScaleIdSmallInt ,
                                        M.RankOrganizer,
                                        M.ShowInUserSettings as ShowInUserSettingsString,
                                        M.ShowUserSettingsFilter as ShowUserSettingsFilterString,
                                        LTRIM(RTRIM(M.FunctionName)) as FunctionName,
                                        LTRIM(RTRIM(M.FunctionNameText)) as FunctionNameTextString,
                                        LTRIM(RTRIM(MF.ColumnName)) as ColumnName,
                                        LTRIM(RTRIM(MT.TableName)) as SqlTableName1,
                                        LTRIM(RTRIM(MT.PrimaryKeyName)) as SqlTableName1_pk, LTRIM(RTRIM(isnull(MF.AliasName,MT.AliasName))) as AliasName, 
                                       LTRIM(RTRIM(isnull(MTF.TableName, MF.TableName))) as FactTableName,
	                                    LTRIM(RTRIM(isnull(MTF.PrimaryKeyName, MT.PrimaryKeyName))) as FactTableName_PK,
                                        LTRIM(RTRIM(isnull(MTF.AliasName, MT.AliasName))) as FactTableAliasName,
	                                    LTRIM(RTRIM(isnull(MF.FactTableJoinKey, MT.PrimaryKeyName))) as FactTableJoinKey,
                                        LTRIM(RTRIM(MDFG.FactGroupName)) as FactDrillGroup,
                                        LTRIM(RTRIM(MF.SqlFilter)) as SqlFilter,

                                        MF.Get_FilterfromFact as Get_FilterfromFact,
                                        LTRIM(RTRIM(MF.Fact_Filter)) as Fact_Filter,

                                        --MF.SqlFieldName, 
                                        MF.DrillThruDefault,
                                        MDTT.DrillThruType as DrillThruType,
                                        LTRIM(RTRIM(isnull(MF.DimensionTableJoinKey, MT.PrimaryKeyName))) as DimensionTableJoinKey,
                                    	MF.IsFactColNonNullable
                                        FROM MetaDataPaletteConfiguration M	 
                                    inner join MetaDataField MF  on MF.FieldKey = M.FieldKey
                                    inner join MetaDataTable MT on MT.Id = MF.fk_TableName -- UPPER(LTRIM(RTRIM(MT.TableName))) = UPPER(LTRIM(RTRIM(MF.TableName)))
                                    left join MetaDataTable MTF on  MTF.Id = MF.fk_factTable
                                    left join MetaDataFactGroup MDFG on MTF.fk_FactGroup = MDFG._key
                                    left join MetaDataDrillThruType MDTT on MDTT._key = MF.fk_DrillThruTypeId
                                    -- left join MetaDataTable MTF on UPPER(LTRIM(RTRIM(MTF.TableName))) = UPPER(LTRIM(RTRIM(MF.FactTableName)))
                                    WHERE M.Available = 1 AND M.DeletedOn is null AND MF.DeletedOn is null ";

        /// <summary>
        /// Same joins, filters and fallbacks as metaDataSqlWithColNames, but with two differences.
        /// There is no DISTINCT, so identical rows are all kept. Several columns also keep plain
        /// names: DataType, ScaleId, FunctionNameText, TableName and PrimaryKeyName instead of
        /// DataTypeString, ScaleIdSmallInt, FunctionNameTextString, SqlTableName1 and
        /// SqlTableName1_pk. This means it must be read into a type whose member names match these
        /// plain names.
        /// </summary>
        const string metaDataSqlWithPlainColNames = @"SELECT 
                                        MT.TableType as TableType,
                                        M.FieldKey,
                                        LTRIM(RTRIM(M.CategoryName)) as CategoryName, 
                                        LTRIM(RTRIM(M.FieldName)) as FieldName, 
                                        LTRIM(RTRIM(FieldDesc)) as FieldDesc, 
                                        LTRIM(RTRIM(M.DataType)) as DataType,
                                        --M.FieldType,
                                        M.ScaleId ,
                                        M.RankOrganizer,
                                        M.ShowInUserSettings as ShowInUserSettingsString,
                                        M.ShowUserSettingsFilter as ShowUserSettingsFilterString,
                                        LTRIM(RTRIM(M.FunctionName)) as FunctionName,
                                        LTRIM(RTRIM(M.FunctionNameText)) as FunctionNameText,
                                        LTRIM(RTRIM(MF.ColumnName)) as ColumnName,
                                        LTRIM(RTRIM(MT.TableName)) as TableName,
                                        LTRIM(RTRIM(MT.PrimaryKeyName)) as PrimaryKeyName, LTRIM(RTRIM(isnull(MF.AliasName,MT.AliasName))) as AliasName, 
                                       LTRIM(RTRIM(isnull(MTF.TableName, MF.TableName))) as FactTableName,
	                                    LTRIM(RTRIM(isnull(MTF.PrimaryKeyName, MT.PrimaryKeyName))) as FactTableName_PK,
                                        LTRIM(RTRIM(isnull(MTF.AliasName, MT.AliasName))) as FactTableAliasName,
	                                    LTRIM(RTRIM(isnull(MF.FactTableJoinKey, MT.PrimaryKeyName))) as FactTableJoinKey,
                                        LTRIM(RTRIM(MDFG.FactGroupName)) as FactDrillGroup,
                                        LTRIM(RTRIM(MF.SqlFilter)) as SqlFilter,

                                        MF.Get_FilterfromFact as Get_FilterfromFact,
                                        LTRIM(RTRIM(MF.Fact_Filter)) as Fact_Filter,

                                        --MF.SqlFieldName, 
                                        MF.DrillThruDefault,
                                        MDTT.DrillThruType as DrillThruType,
                                        LTRIM(RTRIM(isnull(MF.DimensionTableJoinKey, MT.PrimaryKeyName))) as DimensionTableJoinKey,
                                    	MF.IsFactColNonNullable
                                        FROM MetaDataPaletteConfiguration M	 
                                    inner join MetaDataField MF  on MF.FieldKey = M.FieldKey
                                    inner join MetaDataTable MT on MT.Id = MF.fk_TableName --UPPER(LTRIM(RTRIM(MT.TableName))) = UPPER(LTRIM(RTRIM(MF.TableName)))
                                    left join MetaDataTable MTF on  MTF.Id = MF.fk_factTable
                                    left join MetaDataFactGroup MDFG on MTF.fk_FactGroup = MDFG._key
                                    left join MetaDataDrillThruType MDTT on MDTT._key = MF.fk_DrillThruTypeId
                                    -- left join MetaDataTable MTF on UPPER(LTRIM(RTRIM(MTF.TableName))) = UPPER(LTRIM(RTRIM(MF.FactTableName)))
                                    WHERE M.Available = 1 AND M.DeletedOn is null AND MF.DeletedOn is null ";

        /// <summary>
        /// One row per palette field and field mapping, excluding only palette rows with DeletedOn
        /// set. Unlike the queries above, it keeps unavailable fields and field rows that have
        /// their own DeletedOn set, and it returns Available as a column instead of filtering on
        /// it. Mapping columns come straight from MetaDataField, with SqlTableName1 being
        /// MF.TableName rather than a joined table name. The fact group is still reached only
        /// through the fact table, so it is null when fk_factTable is null. DataType is not trimmed
        /// here.
        /// </summary>
        private const string sqlMetadataValues = @"SELECT [_internalkey]
                                  ,M.[FieldKey]
                                  ,LTRIM(RTRIM([CategoryName])) as CategoryName
                                  ,LTRIM(RTRIM([FieldName])) as FieldName
                                  ,LTRIM(RTRIM([FieldDesc])) as FieldDesc
                                  ,[DataType] as DataTypeString
                                  ,[DisplayInPalette] as DisplayInPaletteString
                                  ,M.[Available] As Available
                                  ,[Filterable] as FilterableString
                                  ,[Measurable] as MeasurableString
                                  ,LTRIM(RTRIM([FunctionNameText])) as FunctionNameText
                                  ,[CategoryDisplayOrder]
                                  ,[FieldDisplayOrder]
                                  ,[ShowInUserSettings] as ShowInUserSettingsString
                                  ,[ShowUserSettingsFilter] as ShowUserSettingsFilterString
                                  ,[AddNewVUDefault] as AddNewVUDefaultString
                                  ,[ScaleId] As ScaleIdSmallInt
                                  ,[RankOrganizer]
                                  ,LTRIM(RTRIM([FunctionName])) as FunctionName
                                  ,[Cardinality]
                                  ,[DisplayRows]
                                  ,[IsPii]
                                  ,MF.[ColumnName] As SqlColumnName1
								  ,MF.[TableName] As SqlTableName1
								  ,MF.[AliasName] As SqlAliasName1
								  ,MF.[SqlFilter] 
								  ,MF.[FactTableName] as SqlFactTableName
								  ,MF.[FactTableJoinKey] as SqlFactTableJoinKey
								  ,LTRIM(RTRIM(MDFG.FactGroupName)) as SqlFactGroupName
								  ,MF.[DrillThruDefault] 
								  ,MDTT.[DrillThruType]
								  ,MF.[DimensionTableJoinKey]
								  ,MF.[Get_filterfromFact]
								  ,MF.[Fact_Filter] as FactFilter
                              FROM MetaDataPaletteConfiguration M
                              INNER JOIN  MetaDataField MF 
                              
                              ON MF.FieldKey = M.FieldKey
                              left join MetaDataTable MTF on  MTF.Id = MF.fk_factTable
                              left join MetaDataFactGroup MDFG on MTF.fk_FactGroup = MDFG._key
                              left join MetaDataDrillThruType MDTT on MDTT._key = MF.fk_DrillThruTypeId
                              Where M.DeletedOn is null";

        const string sqlUpdateMetaDataField = @"UPDATE [MetaDataField]
                           SET 
                              [FieldKey] = @fieldKey
                              ,[ColumnName] = @columnName
                              ,[TableName] = @tableName
                              ,[AliasName] = @aliasName
                              ,[SqlFilter] = @sqlFilter
                              ,[FactTableName] = @factTableName
                              ,[FactTableJoinKey] = @factTableJoinKey
                              ,[FactGroupName] = @factGroupName
                              ,[DrillThruDefault] = @drillThruDefault
                              ,[DrillThruType] = @drillThruType
                              ,[DimensionTableJoinKey] = @dimensionTableJoinKey
                              ,[Get_filterfromFact] = @get_filterfromFact
                              ,[Fact_Filter] = @fact_Filter
                              ,[fk_DrillThruTypeId]=@fk_DrillThruTypeId
                              ,[fk_FactGroupId] = @fk_FactGroupId
                            WHERE _idKey = @idKey";


        /// <summary>
        /// Updates every palette row that has the given FieldKey. FieldKey itself is never changed.
        /// DeletedOn is not checked, so a soft-deleted row is updated too. isClosureSetParent,
        /// Cardinality and DisplayRows are set here even though the insert below does not write
        /// them.
        /// </summary>
        const string sqlUpdateMetaData = @"UPDATE MetaDataPaletteConfiguration
                                SET [CategoryName] = @categoryName 
                              ,[FieldName] = @fieldName
                              ,[FieldDesc] = @fieldDesc
                              ,[DataType] = @dataType
                              ,[DisplayInPalette] = @displayInPalette
                              ,[Available] = @available
                              ,[Filterable] = @filterable
                              ,[Measurable] = @measurable
                              ,[FunctionNameText] = @functionNameText
                              ,[CategoryDisplayOrder] = @categoryDisplayOrder
                              ,[FieldDisplayOrder] = @fieldDisplayOrder
                              ,[ShowInUserSettings] = @showInUserSettings
                              ,[ShowUserSettingsFilter] = @showUserSettingsFilter
                              ,[AddNewVUDefault] = @addNewVUDefault
                              ,[ScaleId] = @scaleId
                              ,[RankOrganizer] = @rankOrganizer
                              ,[FunctionName] = @functionName
                              ,[Cardinality] = @cardinality
                              ,[DisplayRows] = @displayRows
                              ,[IsPii] = @isPii
                              ,[fk_CategoryId]=@fk_CategoryId
                              ,[isClosureSetParent] = @isClosureSetParent
                         WHERE [FieldKey] = @fieldKey";

        /// <summary>
        /// Writes 20 columns. Cardinality, DisplayRows, isClosureSetParent and DeletedOn are not
        /// listed, so a new row gets whatever the table gives them by default. create_metadataEntry
        /// runs this only after checking that the FieldKey is absent.
        /// </summary>
        const string sqlCreateMetaDataEntry = @"INSERT INTO MetaDataPaletteConfiguration
                                       ([FieldKey]
                                       ,[CategoryName]
                                       ,[FieldName]
                                       ,[FieldDesc]
                                       ,[DataType]
                                       ,[DisplayInPalette]
                                       ,[Available]
                                       ,[Filterable]
                                       ,[Measurable]
                                       ,[FunctionNameText]
                                       ,[CategoryDisplayOrder]
                                       ,[FieldDisplayOrder]
                                       ,[ShowInUserSettings]
                                       ,[ShowUserSettingsFilter]
                                       ,[AddNewVUDefault]
                                       ,[ScaleId]
                                       ,[RankOrganizer]
                                       ,[FunctionName]
                                       ,[IsPii]
                                       ,[fk_CategoryId])
                                 VALUES
                                       (@fieldKey
                                       ,@categoryName
                                       ,@fieldName
                                       ,@fieldDesc
                                       ,@dataType
                                       ,@displayInPalette
                                       ,@available
                                       ,@filterable
                                       ,@measurable
                                       ,@functionNameText
                                       ,@categoryDisplayOrder
                                       ,@fieldDisplayOrder
                                       ,@showInUserSettings
                                       ,@showUserSettingsFilter
                                       ,@addNewVUDefault
                                       ,@scaleId
                                       ,@rankOrganizer
                                       ,@functionName
                                       ,@isPii
                                       ,@fk_CategoryId)";

        /// <summary>
        /// Inserts one mapping row with the same fifteen columns that sqlUpdateMetaDataField sets.
        /// The _idKey that the update later targets is not written here.
        /// </summary>
        const string sqlCreateMetadataField = @"INSERT INTO [MetaDataField]
                                                       ([FieldKey]
                                                       ,[ColumnName]
                                                       ,[TableName]
                                                       ,[AliasName]
                                                       ,[SqlFilter]
                                                       ,[FactTableName]
                                                       ,[FactTableJoinKey]
                                                       ,[FactGroupName]
                                                       ,[DrillThruDefault]
                                                       ,[DrillThruType]
                                                       ,[DimensionTableJoinKey]
                                                       ,[Get_filterfromFact]
                                                       ,[Fact_Filter]
                                                       ,[fk_DrillThruTypeId]
                                                       ,[fk_FactGroupId])
                                                 VALUES
                                                       (@fieldKey
                                                       ,@columnName
                                                       ,@tableName
                                                       ,@aliasName
                                                       ,@sqlFilter
                                                       ,@factTableName
                                                       ,@factTableJoinKey
                                                       ,@factGroupName
                                                       ,@drillThruDefault
                                                       ,@drillThruType
                                                       ,@dimensionTableJoinKey
                                                       ,@get_filterfromFact
                                                       ,@fact_Filter
                                                       ,@fk_DrillThruTypeId
                                                       ,@fk_FactGroupId)";

        /// <summary>
        /// Undeleted mapping rows, with _idkey returned as FieldId, DrillThruDefault as
        /// DrillThruDefaultString and Get_filterfromFact as GetFilterfromFact. The trailing space
        /// after "null" allows an appended "AND ..." condition.
        /// </summary>
        const string sqlGetMetaDataField = @"SELECT [_idkey] as FieldId
                            ,[FieldKey] ,[ColumnName] ,[TableName]
                            ,[AliasName] ,[SqlFilter] ,[FactTableName]
                            ,[FactTableJoinKey] ,[FactGroupName] 
                            ,[DrillThruType]
                            ,[DimensionTableJoinKey] 
                            ,[DrillThruDefault] As DrillThruDefaultString
                           ,[Get_filterfromFact] as GetFilterfromFact
                            ,[Fact_Filter],[fk_DrillThruTypeId],[fk_FactGroupId]
                                FROM [MetaDataField] WHERE DeletedOn is null ";

        /// <summary>
        /// All undeleted palette rows, whatever their Available or DisplayInPalette values, with no
        /// join. It is the only palette read here that returns fk_CategoryId. The trailing space
        /// allows appended conditions.
        /// </summary>
        private const string sqlSelectMetadataPaletteConfigurations = @"SELECT [_internalkey]
                                  ,[FieldKey]
                                  ,LTRIM(RTRIM([CategoryName])) as CategoryName
                                  ,LTRIM(RTRIM([FieldName])) as FieldName
                                  ,LTRIM(RTRIM([FieldDesc])) as FieldDesc
                                  ,[DataType] as DataTypeString
                                  ,[DisplayInPalette] as DisplayInPaletteString
                                  ,[Available] As Available
                                  ,[Filterable] as FilterableString
                                  ,[Measurable] as MeasurableString
                                  ,LTRIM(RTRIM([FunctionNameText])) as FunctionNameText
                                  ,[CategoryDisplayOrder]
                                  ,[FieldDisplayOrder]
                                  ,[ShowInUserSettings] as ShowInUserSettingsString
                                  ,[ShowUserSettingsFilter] as ShowUserSettingsFilterString
                                  ,[AddNewVUDefault] as AddNewVUDefaultString
                                  ,[ScaleId] As ScaleIdSmallInt
                                  ,[RankOrganizer]
                                  ,LTRIM(RTRIM([FunctionName])) as FunctionName
                                  ,[Cardinality]
                                  ,[DisplayRows]
                                  ,[IsPii]
                                  ,[fk_CategoryId]
                              FROM  MetaDataPaletteConfiguration WHERE DeletedOn is null ";

        /// <summary>
        /// Lists each table relation with the names of both of its tables. The joins are left
        /// joins, so a relation whose table id matches no MetaDataTable row still appears, with a
        /// null name. The query has no filter or ordering.
        /// </summary>
        private const string sqlSelectMetadataTableRelation = @"Select MDT_t.TableName as TableName
                                                                        ,MDR.FK_Name
                                                                        ,MDT_r.TableName as RelatedTableName
                                                                from MetaDataTableRelation MDR left join MetadataTable MDT_t on MDR.fk_TableName=MDT_t.Id
                                                                left join MetadataTable MDT_r on MDR.fk_RelatedTableName=MDT_r.Id";

        /// <summary>
        /// Every MetaDataTable row, with no deleted filter and no ordering.
        /// </summary>
        private const string sqlSelectMetadataTable = @"SELECT [Id] ,[TableName] ,[PrimaryKeyName] 
                                        ,[AliasName],[TableType] FROM [MetaDataTable]";
        /// <summary>
        /// Adds one MetaDataFilter row. All seven parameters must be supplied, and DisplayOrder is
        /// written as given rather than computed.
        /// </summary>
        private const string sqlInsertMetaDataFilter = @"insert into dbo.MetaDataFilter(DataType, FilterCondition, DisplayText, 
                                                    Available, KeyValue, DisplayOrder, SqlFilterCondition)
                                 values (@dataType, @filterCondition, @displayText, 
                                        @available, @keyValue, @displayOrder, @sqlFilterCondition)";

        /// <summary>
        /// Passes the MapDefaultFilters name and its CREATE TABLE text to
        /// SchemaInitHelper.check_create_table.
        /// </summary>
        public static void Initialize_DefaultFiltersSchema()
        {
            // Each row links a measure field (MeasureMetaDataId) to a filter field
            // (FilterMetaDataId), and both are required. fk_MetadataFilterId may be null,
            // FilterValue holds up to 4000 characters, and Available is 1 unless set. Id is an
            // identity clustered primary key. The constraint name PK_Id must not already be taken
            // in the schema, or the CREATE fails.
            const string tableCreateStr = @"SET ANSI_NULLS ON
                                            CREATE TABLE [dbo].[MapDefaultFilters](
                                                [Id] [int] IDENTITY(1,1) NOT NULL,
                                                [MeasureMetaDataId] [int] NOT NULL,
                                                [Available] [bit] DEFAULT (1),
                                                [fk_MetadataFilterId] [int],
                                                [FilterMetaDataId] [int] NOT NULL,
                                                [FilterValue] [nvarchar](4000),
                                                CONSTRAINT [PK_Id] PRIMARY KEY CLUSTERED 	
                                                 (	
 	                                                [Id] ASC	
                                                 )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]	
                                                 ) ON [PRIMARY]	";
            // The table name passed here must match the name inside tableCreateStr, since the two
            // are given separately.
            SchemaInitHelper.check_create_table("MapDefaultFilters", tableCreateStr);


        }

        /// <summary>
        /// Registers a closure list for a metadata key. The first list registered for a key stays;
        /// a later call with the same key is ignored without any error, so replacing a list means
        /// removing the entry from MetadataClosureMap first.
        /// </summary>
        public static void AddToClosureMap(int mkey, List<DTO_MetaData> clist)
        {
            // ContainsKey before Add stops Dictionary.Add from throwing ArgumentException on a
            // duplicate key. The check and the add are two separate steps on a plain Dictionary,
            // so callers on several threads need their own locking.
            if (!MetadataClosureMap.ContainsKey(mkey))
            {
                // Stores the caller's list itself, so later changes the caller makes to that list
                // show up in the map.
                MetadataClosureMap.Add(mkey, clist);
            }
        }

        /// <summary>
        /// Returns the list that AddToClosureMap stored for the key, or null if none was
        /// registered.
        /// </summary>
        public static List<DTO_MetaData> GetClosureListForMetadata(int mkey)
        {
            // Left unassigned here; TryGetValue sets it in every case.
            List<DTO_MetaData> closureMetadataList;
            // The bool result is ignored; on a missing key, TryGetValue sets the out value to
            // null, which is what the method returns.
            MetadataClosureMap.TryGetValue(mkey, out closureMetadataList);
            // Returns the stored list itself, so a caller that changes it changes the map's entry.
            return closureMetadataList;
        }

        /// <summary>The closure lists registered by AddToClosureMap, by metadata key.</summary>
        public static Dictionary<int, List<DTO_MetaData>> MetadataClosureMap = new Dictionary<int, List<DTO_MetaData>>();

        /// <summary>
        /// The built-in bins, looked up before the stored ones and added to a field's bins by data
        /// type: a date by year, month or day, the day (40905) being a date field's default. Each
        /// read gives new instances, so a caller that changes one leaves the others as they are.
        /// </summary>
        private static List<DTO_MetaDataBin> _internaldefaultmatchbinlist => new List<DTO_MetaDataBin>
        {
            dateBin(40903, "Year"), dateBin(40904, "Month"), dateBin(40905, "Day")
        };

        /// <summary>
        /// Builds one dynamic date bin from a date part name. For example, dateBin(40904, "Month")
        /// gives Name "Month", Description "By month", SqlColumnName and SqlColumnText
        /// "ColumnName_Month", and FieldNameSuffix "_Month".
        /// </summary>
        private static DTO_MetaDataBin dateBin(int id, string datePart)
        {
            // BinDetail is set to an empty list rather than null, so readers can loop over it
            // without a null check. SqlGroupNumber is likewise an empty string, not null.
            return new DTO_MetaDataBin
            {
                Id = id, Name = datePart, Description = "By " + datePart.ToLower(), DataType = Helper.HLDataType.HLDate,
                BinType = Helper.BinType.Dynamic, SqlDataType = Helper.SqlDataType.INT, SortOrder = Helper.SortOrder.ASC,
                SqlColumnName = "ColumnName_" + datePart, SqlColumnText = "ColumnName_" + datePart, SqlGroupNumber = "",
                FieldNameSuffix = "_" + datePart, CanDrillThru = "Y", BinDetail = new List<DTO_MetaDataBinDetail>()
            };
        }

        /// <summary>The available, undeleted palette field of the key, or null.</summary>
        public static DTO_MetaData GetMetaData(int metadataId)
        {
            // The parameter key is "FieldKey" with no "@" prefix. If more than one row matches,
            // only the first one the database returns is used.
            return BaseDAL.Query<DTO_MetaData>(metaDataSql + "AND m.FieldKey = @FieldKey",
                new Dictionary<string, object> { { "FieldKey", metadataId } }).FirstOrDefault();
        }

        /// <summary>
        /// Only builds the DTO; nothing is read from or written to the database. Parameters are not
        /// in property order: filterable comes before functionNameText, and displayInPalette and
        /// measurable come last. Any other DTO property keeps its default.
        /// </summary>
        public static DTO_MetaDataPaletteConfiguration load_MetaDataPaletteConfiguration(int fieldKey, string categoryName, string fieldName,
            string fieldDesc, string dataType, bool available, string filterable, string functionNameText, int categoryDisplayOrder,
            int fieldDisplayOrder, string showInUserSettings, string showUserSettingsFilter, string addNewVUDefault, short scaleId,
            int rankOrganizer, string functionName, string displayInPalette, string measurable)
        {
            // scaleId is a short, matching the SmallInt aliases the SELECTs give ScaleId.
            return new DTO_MetaDataPaletteConfiguration
            {
                FieldKey = fieldKey, CategoryName = categoryName, FieldName = fieldName, FieldDesc = fieldDesc, DataType = dataType,
                Available = available, Filterable = filterable, FunctionNameText = functionNameText,
                CategoryDisplayOrder = categoryDisplayOrder, FieldDisplayOrder = fieldDisplayOrder,
                ShowInUserSettings = showInUserSettings, ShowUserSettingsFilter = showUserSettingsFilter,
                AddNewVUDefault = addNewVUDefault, ScaleId = scaleId, RankOrganizer = rankOrganizer, FunctionName = functionName,
                DisplayInPalette = displayInPalette, Measurable = measurable
            };
        }

        /// <summary>Inserts the palette row unless one with its FieldKey is there.</summary>
        public static void create_metadataEntry(DTO_MetaDataPaletteConfiguration config)
        {
            // Checks for an existing row by FieldKey as a string. Parameters come from reflection
            // over the public properties of the object's runtime type: each property name is a key
            // and its current value is the value. A derived type therefore also passes its extra
            // properties, and renaming a DTO property changes the key it is sent under.
            SchemaInitHelper.check_insert_row_exist("MetaDataPaletteConfiguration", "FieldKey", config.FieldKey.ToString(), sqlCreateMetaDataEntry,
                config.GetType().GetProperties().ToDictionary(property => property.Name, property => property.GetValue(config)));
        }
    }
}
