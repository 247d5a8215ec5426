/*
 * Reads drill-through column and bin metadata from the database and turns the rows into DTOs for
 * callers. GetMetaDataDrillThruColumns runs one large query that works out, for each configured
 * column of a drill-thru set, its source table, alias and primary key and the fact-table pieces
 * needed to join it, then copies each row into a DTO. GetMetaDataBinList combines the database
 * bins mapped to a field with Top/Bottom 10 entries built for ids -1 and -2 and with the in-memory
 * _internaldefaultmatchbinlist entries that match the field's data type. GetMetaDataBin checks
 * that in-memory list first and queries MetaDataBin only when no entry matches, then loads the
 * bin's rows through GetMetaDataBinDetail. Wherever CanDrillThru is copied from a query result, an
 * empty value becomes "Y".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Microsoft.Data.SqlClient;
using HealthLevel.Utilities;
using HealthLevel.DataTransferObjects;

namespace Foundations.CommonPlatform.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
	{
   		/// <summary>
   		/// Returns the columns of one drill-thru set, ordered by DisplayOrder and then Id, with the
   		/// table, alias, key and fact-join values a caller needs to assemble a left join for each
   		/// column; the list is empty when the set has no matching live columns.
   		/// </summary>
   		public static List<DTO_MetadataDrillThruColumn> GetMetaDataDrillThruColumns(int metaDataDrillThruSetId)
		{
			// Filled one DTO per query row, in the order the query returns them.
			List<DTO_MetadataDrillThruColumn> drillThruColumns = new List<DTO_MetadataDrillThruColumn>();
			// Each CASE picks the first WHEN that matches, so their order matters: a column tied
			// to a MetaDataField whose TableName equals the set's FromTableQuery gets null
			// jointable, jointablealias and join_fk, meaning it is read from the fact table with
			// no extra join; a field without FactTableJoinKey is joined through the
			// MetadataTableRelation row linking its table to the set's fact table; a custom column
			// (MetaDataId null) on another table joins back to FromTableQuery. The WHERE keeps
			// custom columns regardless of fact group, but a column with a MetaDataId is kept only
			// when its field's fact table belongs to the same fact group as the set's fact table.
			// Rows with a DeletedOn value on the column, field, palette entry or join-key field
			// are dropped.
			string gridSql = @"select	distinct 
									mdf_mdsc.FieldKey as MetaDataId
                                    , mdf_mdsc.IsFactColNonNullable
                                    , LTRIM(RTRIM(isnull(mdsc.EmptyColor, ''))) as EmptyColor
                                    , LTRIM(RTRIM(isnull(mdsc.DisplayFormat, ''))) as DisplayFormat
                                    , LTRIM(RTRIM(isnull(mdsc.javascriptTarget, ''))) as JavascriptTarget,
                                    LTRIM(RTRIM(isnull(mdsc.JavascriptTargetParams, ''))) as javascriptTargetParams, 
                                    LTRIM(RTRIM(isnull(mdsc.hideInDrillThru, ''))) as hideInDrillThru, 
                                    LTRIM(RTRIM(isnull(mdsc.EncryptforMDSCId, ''))) as EncryptforMDSCId, 
                                    LTRIM(RTRIM(isnull(mdsc.DisplayTruncateColumn, ''))) as DisplayTruncateColumn, 
                                    mdsc.fk_ocvid as OCVId
                                    ,COALESCE(mdsc.DataType, m.DataType, 'HLText') as Datatype
                                    
                                    ,  LTRIM(RTRIM(isnull(mdsc.ColumnName, mdf_mdsc.ColumnName)))            as leftjoincolumnname 
                                    ,  LTRIM(RTRIM(isnull(mdsc.FieldName, m.FieldName)))                 as displaycolumnname
                                    , 'left join ' as sqlkeyword1, 
                                    LTRIM(RTRIM(isnull(mdf_mdsc.TableName, mdsc.TableName)))             as leftjointablename
                                    , case when mdf_mdsc.TableName is not null then  LTRIM(RTRIM(isnull(mdf_mdsc.AliasName, mdf_mt.aliasname)))
                                     else  LTRIM(RTRIM(isnull(mdsc_mt.AliasName,mds_mt.AliasName))) end        as leftjoinalias
                                    , ' on ' as sqlkeyword2
                                    , case when mdf_mdsc.TableName is not null then  LTRIM(RTRIM(isnull(mdf_mdsc.AliasName, mdf_mt.aliasname)))
                                    else  LTRIM(RTRIM(mdsc_mt.AliasName)) end
											as leftjoinalias_againdot
                                    , case when mdf_mdsc.TableName is not null then mdf_mt.PrimaryKeyName else  LTRIM(RTRIM(mdsc_mt.PrimaryKeyName))
                                    end as leftjoinpk
                                    , ' = ' as sqlkeyword3
									, case 
											when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is not null and mdf_mdsc.FactTableJoinKey is null
													then  LTRIM(RTRIM(mdf_mdsc_rr.TableName))
											when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.FactTableName) = UPPER(mds.FromTableQuery)
														then  LTRIM(RTRIM(mds.FromTableQuery))
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) <> UPPER(mds.FromTableQuery) then 
														  LTRIM(RTRIM(mds.FromTableQuery))
                                            WHEN mdsc.MetaDataId IS NOT NULL
                                            AND mdf_mdsc.FactTableName IS NOT NULL
                                                THEN  LTRIM(RTRIM(mdf_mdsc.FactTableName))
											else null 
										end as jointable
									, 
										case 
                                            when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is not null and mdf_mdsc.FactTableJoinKey is null
														then  LTRIM(RTRIM(mdf_mdsc_rr_mt.AliasName))
											when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.FactTableName) = UPPER(mds.FromTableQuery)
														then  LTRIM(RTRIM(mds_mt.AliasName))
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) <> UPPER(mds.FromTableQuery) then  LTRIM(RTRIM(mds_mt.AliasName))
											 WHEN mdsc.MetaDataId IS NOT NULL
                                                AND mdf_mdsc.FactTableName IS NOT NULL
                                           THEN (SELECT DISTINCT Aliasname from MetaDataTable where UPPER(LTRIM(RTRIM(TableName)))=UPPER(LTRIM(RTRIM(mdf_mdsc.FactTableName))))
                                            else null 
										end as jointablealias
										,case 
                                            when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is not null and mdf_mdsc.FactTableJoinKey is null
														then  LTRIM(RTRIM(mdf_mdsc_rr.FK_Name))
											when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.FactTableName) = UPPER(mds.FromTableQuery)
														then  LTRIM(RTRIM(mdf_mdsc.FactTableJoinKey))
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) <> UPPER(mds.FromTableQuery) then LTRIM(RTRIM(mdsc_rr.FK_Name))
                                            WHEN mdsc.MetaDataId IS NOT NULL
                                            AND mdf_mdsc.FactTableJoinKey IS NOT NULL
                                       THEN  LTRIM(RTRIM(mdf_mdsc.FactTableJoinKey))
											else null 
										end as join_fk
									, mdsc.DisplayOrder	as DisplayOrder		
                                    , mdsc.Id as MDSColumnId
                                    from 
                                    MetaDataDrillThruSetColumn mdsc
                                    inner join MetaDataDrillThruSet mds on mds.Id = mdsc.MetaDataDrillThruSetId 
                                    inner join MetadataTable mds_mt on  mds.fk_FactTable= mds_mt.Id 
                                    left join MetaDataField mdf_mdsc on mdf_mdsc.FieldKey = mdsc.MetaDataId 
                                    left join MetaDataPaletteConfiguration m on m.Fieldkey = mdsc.MetadataId
                                    left join MetaDataTable mdf_mt on  UPPER(LTRIM(RTRIM(mdf_mt.TableName))) =  UPPER(LTRIM(RTRIM(mdf_mdsc.TableName)))
                                    
                                    left join MetaDataTable mdsc_mt on  
                                    mdsc_mt.Id = case 
														when mdsc.MetaDataId is not null then  LTRIM(RTRIM(mdf_mdsc.fk_factTable))
														when mdsc.MetaDataId is null then mdsc.fk_TableName
														end
									left join MetaDataField joinkey_mdf 
											on joinkey_mdf.fk_FactTable = case 
																when mdsc.MetaDataId is not null then  LTRIM(RTRIM(mdf_mdsc.fk_FactTable))
																when mdsc.MetaDataId is  null then  LTRIM(RTRIM(mdsc_mt.Id))
																end and joinkey_mdf.fk_FactTable is not null
									left join MetadataTable mfact_mt on mfact_mt.Id= joinkey_mdf.fk_FactTable and mfact_mt.fk_FactGroup = mds_mt.fk_FactGroup
                                    left join MetadataTableRelation mds_rr on  LTRIM(RTRIM(mds_rr.fk_TableName)) =  LTRIM(RTRIM(mds.fk_FactTable))
									left join MetadataTableRelation mdf_mdsc_rr on  LTRIM(RTRIM(mdf_mdsc_rr.fk_RelatedTableName)) = LTRIM(RTRIM(mdf_mdsc.fk_TableName))
																			and  LTRIM(RTRIM(mdf_mdsc_rr.fk_TableName)) =  LTRIM(RTRIM(mds.fk_FactTable))
									left join MetaDataTable mdf_mdsc_rr_mt on  LTRIM(RTRIM(mdf_mdsc_rr_mt.Id)) =  LTRIM(RTRIM(mdf_mdsc_rr.fk_TableName))
									left join MetadataTableRelation mdsc_rr on  LTRIM(RTRIM(mdsc_rr.fk_TableName)) =  LTRIM(RTRIM(mdsc.fk_TableName))
                                    where
                                    (mdsc.MetaDataId is NULL or mfact_mt.fk_FactGroup is not null) AND  -- need this condition for NTP drillthrus which have custom configurations without metadatas
                                    m.DeletedOn is null AND mdf_mdsc.DeletedOn is null 
									AND joinkey_mdf.DeletedOn is null
									AND mds.Id = " + metaDataDrillThruSetId.ToString() + @"
                                    and mdsc.DeletedOn is null                                    
                                    order by mdsc.DisplayOrder,mdsc.Id";

			// Runs the query once and walks the returned rows; no further database calls are made
			// per row.
			var drillThruColumnRows = Helper.GetDataSetRows(BaseDAL.Query(gridSql));
			foreach (DataRow drillthruColumnRow in drillThruColumnRows)
			{
				DTO_MetadataDrillThruColumn metaDataDrillThruColumn = new DTO_MetadataDrillThruColumn();
				// Text values are trimmed again here even though the SQL already trims them, so
				// the DTO never carries padding.
				metaDataDrillThruColumn.EmptyColor = Helper.ConvertToString(Helper.GetDataRowFieldValue(drillthruColumnRow, "EmptyColor")).Trim();
				metaDataDrillThruColumn.JavascriptTarget = Helper.ConvertToString(Helper.GetDataRowFieldValue(drillthruColumnRow, "JavascriptTarget")).Trim();
				metaDataDrillThruColumn.DisplayFormat = Helper.ConvertToString(Helper.GetDataRowFieldValue(drillthruColumnRow, "DisplayFormat")).Trim();
				metaDataDrillThruColumn.javascriptTargetParams = Helper.ConvertToString(Helper.GetDataRowFieldValue(drillthruColumnRow, "javascriptTargetParams")).Trim();
				// hideInDrillThru and DisplayTruncateColumn come back from the SQL as strings
				// after ISNULL(..., ''), and are turned into booleans by Helper.ConvertToBool.
				metaDataDrillThruColumn.hideInDrillThru = Helper.ConvertToBool(Helper.GetDataRowFieldValue(drillthruColumnRow, "hideInDrillThru"));
				metaDataDrillThruColumn.EncryptforMDSCId = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(drillthruColumnRow, "EncryptforMDSCId"));
				metaDataDrillThruColumn.fk_ocvid = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(drillthruColumnRow, "OCVId"));
                // The SQL falls back to 'HLText' when neither the column nor the palette entry has
                // a DataType; the value is parsed into Helper.HLDataType and stored as that enum's
                // name.
                metaDataDrillThruColumn.DataType = Helper.EnumParse<Helper.HLDataType>(Helper.ConvertToString(Helper.GetDataRowFieldValue(drillthruColumnRow, "DataType")), true).ToString();
				metaDataDrillThruColumn.DisplayOrder = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(drillthruColumnRow, "DisplayOrder"));
				metaDataDrillThruColumn.SqlTableName1 = Helper.ConvertToString(Helper.GetDataRowFieldValue(drillthruColumnRow, "leftjointablename")).Trim();
                // Both alias values are upper-cased, so SqlAliasName1 and SqlFactTableAliasName
                // share one casing whatever case the metadata rows use.
                metaDataDrillThruColumn.SqlAliasName1 = Helper.ConvertToString(Helper.GetDataRowFieldValue(drillthruColumnRow, "leftjoinalias")).Trim().ToUpper();
				metaDataDrillThruColumn.SqlColumnName1 = Helper.ConvertToString(Helper.GetDataRowFieldValue(drillthruColumnRow, "leftjoincolumnname")).Trim();
				metaDataDrillThruColumn.FieldName = Helper.ConvertToString(Helper.GetDataRowFieldValue(drillthruColumnRow, "displaycolumnname")).Trim();
				metaDataDrillThruColumn.MetaDataId = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(drillthruColumnRow, "MetaDataId"));
				metaDataDrillThruColumn.SqlTableName1_PK = Helper.ConvertToString(Helper.GetDataRowFieldValue(drillthruColumnRow, "leftjoinpk")).Trim();
				// Empty when the CASE in the query gave null, which marks a column that needs no
				// join to a separate fact table.
				metaDataDrillThruColumn.SqlFactTableName = Helper.ConvertToString(Helper.GetDataRowFieldValue(drillthruColumnRow, "jointable")).Trim();
                metaDataDrillThruColumn.SqlFactTableAliasName = Helper.ConvertToString(Helper.GetDataRowFieldValue(drillthruColumnRow, "jointablealias")).Trim().ToUpper();
				metaDataDrillThruColumn.SqlFactTableJoinKey = Helper.ConvertToString(Helper.GetDataRowFieldValue(drillthruColumnRow, "join_fk")).Trim();
				// Copied straight from MetaDataField, so custom columns without a MetaDataId get
				// whatever ConvertToBool makes of a null value.
				metaDataDrillThruColumn.IsFactColNonNullable = Helper.ConvertToBool(Helper.GetDataRowFieldValue(drillthruColumnRow, "IsFactColNonNullable"));
				metaDataDrillThruColumn.MDSColumnId = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(drillthruColumnRow, "MDSColumnId"));
				metaDataDrillThruColumn.DisplayTruncateColumn = Helper.ConvertToBool(Helper.GetDataRowFieldValue(drillthruColumnRow, "DisplayTruncateColumn"));
				drillThruColumns.Add(metaDataDrillThruColumn);
			}
			return drillThruColumns;
		}

		/// <summary>
		/// Builds the bin choices for one field: stored bins mapped to it, ranked Top/Bottom 10
		/// bins, and built-in bins for its data type, with a default picked for date fields that
		/// have none.
		/// </summary>
		public static List<DTO_MetaDataBin> GetMetaDataBinList(int metadataId)
		{
			// Only fields of type HLSearchList, HLList, HLDuration or HLDate return rows;
			// FieldNameSuffix is SqlColumnText with the text ColumnName removed.
			string sqlMetaDataBins = @"Select 
						M.FieldKey,
						M.FieldName,
                        --M.SqlDataType as mSqlDataType,
						M.RankOrganizer,
		                MB.Id, 
		                MB.Name,
		                MB.Description,
		                MB.DefaultBin,
						MB.BinType as BinTypetoEnum,
						MB.SqlDataType as SqlDataTypetoEnum,
                        Replace(SqlColumnText,'ColumnName','') as FieldNameSuffix,
                        MB.SortOrder as SortOrdertoEnum,
                        MB.CanDrillThru
                from 
                MetaDataPaletteConfiguration M
                inner join MetaDataBinMap MBM on MBM.MetaDataId = M.FieldKey
                inner join MetaDataBin MB on MB.Id = MBM.MetaDataBinId 
                where M.DeletedOn is null AND M.FieldKey = @MetaDataId and M.DataType in ('HLSearchList', 'HLList', 'HLDuration','HLDate') ";

			// Hold the id and field name of the current row when it is a ranked bin; both are
			// reset on each such row.
			int specialBinid = 0;
			string rankByFieldName = string.Empty;
            // Passed to BaseDAL.Query as the value for the @MetaDataId placeholder in the query.
            var sqlParams = new Dictionary<string, object>() 
            {
                {"metadataId", metadataId}
            };

			List<DTO_MetaDataBin> finalBinList = new List<DTO_MetaDataBin>();

			// Rows arrive in no set order, since the query has no ORDER BY.
			List<DTO_MetaDataBin> storedBinList = BaseDAL.Query<DTO_MetaDataBin>(sqlMetaDataBins, sqlParams);
			foreach (DTO_MetaDataBin metaDataBin in storedBinList)
			{
				DTO_MetaDataBin bin = new DTO_MetaDataBin();
				bin.Id = metaDataBin.Id;
				bin.Name = metaDataBin.Name;

				// Stored bins with a positive Id are copied field by field into a new DTO.
				if (bin.Id > 0)
				{
					bin.Description = metaDataBin.Description;
					bin.Default = metaDataBin.Default;
					bin.BinType = metaDataBin.BinType;
					bin.SqlDataType = metaDataBin.SqlDataType;
					bin.FieldNameSuffix = metaDataBin.FieldNameSuffix;
					bin.SortOrder = metaDataBin.SortOrder;
					bin.CanDrillThru = metaDataBin.CanDrillThru; 
					// A bin with no CanDrillThru value is treated as drillable.
					if (bin.CanDrillThru == "") bin.CanDrillThru = "Y";
					finalBinList.Add(bin);
				}
				else
				{
					// Ids of zero or below are markers rather than real bins: only -1 and -2
					// produce an entry, and any other such Id adds nothing.
					DTO_MetaDataBin rankedBin;
					specialBinid = bin.Id;
					rankByFieldName = metaDataBin.FieldName;

                    // For example, a row with Id -1 on a field named Admissions gives a bin named
                    // "Top 10 Admissions" that is never the default.
                    if (specialBinid == -1)
					{
						rankedBin = new DTO_MetaDataBin();
						rankedBin.Id = -1;
						rankedBin.Name = "Top 10 " + rankByFieldName;
						rankedBin.Description = metaDataBin.Description;
						rankedBin.Default = false;
						// If copying BinType throws, the error is logged through
						// ErrorHandler.AppHandleError and the ranked bin falls back to
						// Helper.BinType.Dynamic instead of failing the whole list.
						try
						{
							rankedBin.BinType = metaDataBin.BinType;
						}
						catch (System.Exception ex)
						{
                            HealthLevel.Utilities.ErrorHandler.AppHandleError(ex, @"jsmith: we need an API to update schema on fly, alter table, table name, add or delete, columnname, column type, length, defaultvalue"); 
							rankedBin.BinType = Helper.BinType.Dynamic;
						}

						rankedBin.SqlDataType = metaDataBin.SqlDataType;
						// Ranked bins carry no field-name suffix, unlike the stored bins above.
						rankedBin.FieldNameSuffix = "";
						rankedBin.SortOrder = metaDataBin.SortOrder;
						rankedBin.CanDrillThru = metaDataBin.CanDrillThru; 
						if (rankedBin.CanDrillThru == "") rankedBin.CanDrillThru = "Y";
						
						finalBinList.Add(rankedBin);
					}

                    // Same as the -1 case, with the name prefixed "Bottom 10 ".
                    if (specialBinid == -2)
					{
						rankedBin = new DTO_MetaDataBin();
						rankedBin.Id = -2;
						rankedBin.Name = "Bottom 10 " + rankByFieldName;
						rankedBin.Description = metaDataBin.Description;
						rankedBin.Default = false;
						try
						{
							rankedBin.BinType = metaDataBin.BinType;
						}
						catch (System.Exception ex)
						{
                            HealthLevel.Utilities.ErrorHandler.AppHandleError(ex, @"jsmith: we need an API to update schema on fly, alter table, table name, add or delete, columnname, column type, length, defaultvalue"); 
							rankedBin.BinType = Helper.BinType.Dynamic;
						}
						rankedBin.SqlDataType = metaDataBin.SqlDataType;
						rankedBin.FieldNameSuffix = "";
						rankedBin.SortOrder = metaDataBin.SortOrder;
						rankedBin.CanDrillThru = metaDataBin.CanDrillThru; 
						if (rankedBin.CanDrillThru == "") rankedBin.CanDrillThru = "Y";
						
						finalBinList.Add(rankedBin);
					}
				}
			}

			// When GetMetaData returns null, only the bins read from the database are returned.
			DTO_MetaData metaData = MetaDataDAL.GetMetaData(metadataId);
			if (metaData != null)
			{
				// Built-in bins whose DataType equals the field's are appended after the stored
				// ones; the list holds the same objects as _internaldefaultmatchbinlist, not
				// copies.
				var matchingInternalBins = _internaldefaultmatchbinlist.Where(abin => abin.DataType == metaData.DataType).ToList();
			    finalBinList.AddRange(matchingInternalBins);

                // For a date field where no bin is marked Default, the bin with Id 40905 is made
                // the default if it is in the list; if no such bin exists, no default is set.
                if (metaData.DataType == Helper.HLDataType.HLDate && finalBinList.Where(e => e.Default).Count() == 0)
                {
                    var dayBin = finalBinList.Where(e => e.Id == 40905).FirstOrDefault();
                    if (dayBin != null)
                    {
                        // When this bin came from _internaldefaultmatchbinlist, the flag is set on
                        // the shared object itself, so later readers of that list also see it as
                        // default.
                        dayBin.Default = true;
                    }
                }
            }
            
			return finalBinList;
		}

		/// <summary>
		/// Returns one bin by Id: null for Id 0, the in-memory entry when one matches, otherwise
		/// the row from MetaDataBin with its detail rows. metaDataId is not used by this method.
		/// </summary>
		public static DTO_MetaDataBin GetMetaDataBin(int metadataBinId, int metaDataId)
		{
            if (metadataBinId == 0) return null;
			/*
			 * This can be used for drop down or bins
			 * for dropdown we will send SQLDataType = NVARCHAR or SqlDataType = INT depending on our Text or Code kind of dropdown.
			 * for Bins, we can bring in how we want to group data. for e.g. GroupBy('child'), GroupBy('rank'), etc.
			*/
			DTO_MetaDataBin finalBin = null;

            //use the hardcoded in-memory list first, to avoid calling the DB more often.
			foreach (DTO_MetaDataBin abin in _internaldefaultmatchbinlist)
			{
				// The first entry with a matching Id wins.
				if (abin.Id == metadataBinId)
				{
					finalBin = abin;
				    break;
				}
			}
			
			// A match in the in-memory list is returned as is, and its BinDetail is not loaded
			// from the database.
			if(finalBin != null)
                return finalBin;

            // Unlike the query in GetMetaDataBinList, FieldNameSuffix here removes the text
            // [FieldName] from SqlColumnText.
            string sqlMetaDataBin = @"Select 
							MB.Id,
                            MB.Name,
                            MB.Description,
                            DataType as DataTypetoEnum,
                            SqlDataType as SqlDataTypetoEnum,
                            SqlColumn as SqlColumnName,
                            SqlColumnText,
                            SqlGroupNumber,
                            MB.DefaultBin,
                            MB.BinType as BinTypetoEnum,
							MB.SortOrder as SortOrdertoEnum,
                            MB.CanDrillThru,
                            Replace(MB.SqlColumnText,'[FieldName]','') as FieldNameSuffix
                            from 
                            MetaDataBin MB
                            WHERE  MB.Id = @metadataBinId ";

            // Binds the requested Id to @metadataBinId.
            var sqlParams = new Dictionary<string, object>() 
            {
                {"metadataBinId", metadataBinId}
            };
                        
			List<DTO_MetaDataBin> storedBinList = BaseDAL.Query<DTO_MetaDataBin>(sqlMetaDataBin, sqlParams);
			// Created before the loop, so an Id with no MetaDataBin row returns an empty DTO
			// rather than null.
			finalBin = new DTO_MetaDataBin();
			foreach (DTO_MetaDataBin dtobin in storedBinList)
			{
				// Each row replaces the previous DTO, so if several rows came back only the last
				// would be returned.
				finalBin = new DTO_MetaDataBin();
				finalBin.Id = Helper.ConvertToInt32(dtobin.Id);
				finalBin.Name = Helper.ConvertToString(dtobin.Name).Trim();
				finalBin.Description = Helper.ConvertToString(dtobin.Description).Trim();
				// BinType, DataType, SqlDataType and SortOrder are parsed into Helper enums;
				// Default is taken from the DefaultBin column.
				finalBin.BinType = Helper.EnumParse<Helper.BinType>(Helper.ConvertToString(dtobin.BinType).Trim(),false);
				finalBin.DataType = Helper.EnumParse<Helper.HLDataType>(dtobin.DataType, false);
				finalBin.SqlColumnName = Helper.ConvertToString(dtobin.SqlColumnName).Trim();
				finalBin.SqlColumnText = Helper.ConvertToString(dtobin.SqlColumnText).Trim();
				finalBin.SqlGroupNumber = Helper.ConvertToString(dtobin.SqlGroupNumber).Trim();
				finalBin.SqlDataType = Helper.EnumParse<Helper.SqlDataType>(dtobin.SqlDataType, false);
				finalBin.Default = Helper.ConvertToBool(dtobin.DefaultBin);
				finalBin.FieldNameSuffix = Helper.ConvertToString(dtobin.FieldNameSuffix).Trim();
				finalBin.SortOrder = Helper.EnumParse<Helper.SortOrder>(Helper.ConvertToString(dtobin.SortOrder).Trim(),false);
				finalBin.CanDrillThru = Helper.ConvertToString(dtobin.CanDrillThru).Trim();
				if (finalBin.CanDrillThru == "") finalBin.CanDrillThru = "Y";

				// BinDetail is filled only on this database path, by a second query for the same
				// bin Id.
				finalBin.BinDetail = GetMetaDataBinDetail(metadataBinId);
			}

			return finalBin;
		}

		/// <summary>
		/// Returns the detail rows of one bin ordered by GroupNumber, or an empty list when it has
		/// none.
		/// </summary>
		public static List<DTO_MetaDataBinDetail> GetMetaDataBinDetail(int metadataBinId)
		{
			List<DTO_MetaDataBinDetail> finalBinDetailList = new List<DTO_MetaDataBinDetail>();
			string sqlBinDetail = @"SELECT Id, MetaDataBinId, GroupNumber, DisplayText, SqlFilter as SqlFiltertoEmpty, CanDrillThru as CanDrillThru
                            FROM MetaDataBinDetail mdbd
                            WHERE mdbd.MetaDataBinId =  " + metadataBinId.ToString() + " ORDER BY mdbd.GroupNumber ";
			// Passes null parameters because the bin Id is already written into the SQL text.
			List<DTO_MetaDataBinDetail> storedBinDetailList = BaseDAL.Query<DTO_MetaDataBinDetail>(sqlBinDetail, null);
			foreach (DTO_MetaDataBinDetail binDetail in storedBinDetailList)
			{
				// A detail row with no CanDrillThru value is treated as drillable, the same rule
				// used for bins.
				if (binDetail.CanDrillThru == "") binDetail.CanDrillThru = "Y";
				finalBinDetailList.Add(binDetail);
			}

			return finalBinDetailList;
		}
    }
}
