/*
 * Creates and maintains the business-parameter tables and reads and writes their rows through
 * BaseDAL. A static start-up path builds the BusinessParameters, dim_BPSource and dim_department
 * tables with seed rows, registers metadata entries, and then runs a one-time migration of
 * duration values from "DD:HH:MM" text to "Xd:Xh:Xm" text. Instance methods insert, list, fetch,
 * edit and soft-delete parameters using named-parameter dictionaries, and most reads keep only
 * rows whose Available is 'Y'. Select lists alias columns to DTO property names such as _Id and
 * _DataType. Static helpers feed expiry e-mails and turn a duration value into a count of seconds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using HealthLevel.DataTransferObjects;
using HealthLevel.Utilities;
using System.Linq;
using System.Transactions;
using System.Text.RegularExpressions;
using static HealthLevel.Utilities.Helper;
namespace Foundations.CommonPlatform.DataLayer
{
    /// <summary>
    /// Instance methods handle single-parameter CRUD and record the last inserted id in Id. Static
    /// methods cover schema set-up, migration, expiry lists and value conversion.
    /// </summary>
    public class BusinessParameterDAL : BaseDAL
    {
        /// <summary>
        /// Set by CreateNewBusinessParameter to the identity of the row it just inserted. No other
        /// shown member reads it.
        /// </summary>
        private int Id;
        // Method called for platform initialization.
        public static void Initialize(string defaultDatabase)
        {
            // The schema must exist before the migration runs, because the migration alters
            // BusinessParameters and reads its DataType and BPValue columns.
            Initialize_BPSchema();
            UpdateOldBPDurationValues();
        }

        public static void Initialize_BPSchema()
        {
            // The CREATE script already includes IsSecured and ScopeName. The ALTER scripts
            // further down add the same two columns with the same defaults, each paired with a
            // check_add_column call keyed on that column's name.
            string sql = @"SET ANSI_NULLS ON
                                            SET QUOTED_IDENTIFIER ON
                                            SET ANSI_PADDING ON
                                            CREATE TABLE [dbo].[BusinessParameters](
	                                            [Id] [bigint] IDENTITY(1,1) NOT NULL,
	                                            [Guid] [nvarchar](50) NOT NULL,
	                                            [SourceId] [int] NOT NULL,
	                                            [Scope] [int] NOT NULL,
	                                            [Name] [nvarchar](50) NOT NULL,
	                                            [Description] [nvarchar](128) NULL,
	                                            [CreatedBy] [int] NOT NULL,
	                                            [CreatedOn] [datetime] NOT NULL,
	                                            [LastUpdatedOn] [datetime] NOT NULL,
	                                            [Available] [char](1) NOT NULL,
	                                            [ForDepartmentId] [int] NULL,
	                                            [ForUserId] [int] NULL,
	                                            [DataType] [varchar](20) NOT NULL,
	                                            [DataTypeLength] [int] NOT NULL,
	                                            [BPValue] [nvarchar](50) NULL,
	                                            [ValidUntil] [datetime] NULL,
                                                [ScopeName] [nvarchar](24) NOT NULL default 'Company Wide',
                                                IsSecured bit  NOT NULL default 0,
                                            ) ON [PRIMARY] ";
            // The call is keyed on the table name, so this CREATE script is tied to
            // BusinessParameters.
            SchemaInitHelper.check_create_table("BusinessParameters", sql);

            sql = @"ALTER TABLE [dbo].[BusinessParameters]
                                      ADD IsSecured bit  NOT NULL default 0;";
            // On SQL Server, adding a NOT NULL column with a default fills every existing row, so
            // earlier rows get IsSecured = 0.
            SchemaInitHelper.check_add_column("BusinessParameters", "IsSecured", sql);

            sql = @"ALTER TABLE [dbo].[BusinessParameters]
                                      ADD ScopeName  nvarchar(24)  NOT NULL default 'Company Wide';";
            // Existing rows get ScopeName 'Company Wide' through the same default mechanism.
            SchemaInitHelper.check_add_column("BusinessParameters", "ScopeName", sql);

            // On a fresh table, IDENTITY(1,1) numbers the seed rows 1 to 6 in insert order.
            // GetAllBusinessParameters inner-joins SourceId to this Id, so a parameter whose
            // SourceId has no row here drops out of that list.
            sql = @"SET ANSI_NULLS ON
                                SET QUOTED_IDENTIFIER ON
                                CREATE TABLE [dbo].[dim_BPSource](
	                                [Id] [int] IDENTITY(1,1) NOT NULL,
	                                [FriendlyName] [nvarchar](50) NULL,
	                                [StandardCode] [nvarchar](10) NULL,
	                                [ETLMatchValue] [nvarchar](50) NULL,
	                                [ETLOutputKey] [int] NULL,
	                                [Available] [bit] NULL
                                ) ON [PRIMARY]

                                Insert into dim_BPSource (FriendlyName, Available)
                                Values  ('Customer Specific',  1),
	                                   ('Foundations Community',  1),
	                                   ('ACC',  1),
	                                   ('ACR',  1),
	                                   ('CMS',  1),
	                                   ('Add more', 1)
                                ";

            SchemaInitHelper.check_create_table("dim_BPSource", sql);

            // IDENTITY(-1,1) gives the four seed rows _key values -1, 0, 1 and 2, the same numbers
            // as their ETLOutputKey values. Department-scoped parameters (Scope 1) join
            // ForDepartmentId to _key.
            sql = @" CREATE TABLE [dbo].[dim_department](
	                                [_key] [int] IDENTITY(-1,1) NOT NULL,
	                                [FriendlyName] [nvarchar](128) NULL,
	                                [ETLMatchValue] [nvarchar](128) NULL,
	                                [ETLOutputKey] [int] NULL,
	                                [Available] [bit] NULL
                                ) ON [PRIMARY]

                                Insert into dim_Department (FriendlyName, ETLMatchValue, ETLOutputKey, Available)
                                Values ('Unknown', 'Unknown', -1, 0),
	                                   ('Reserved', 'Reserved', 0, 0),
	                                   ('Cardiology', 'Cardiology', 1, 1),
	                                   ('Radiology', 'Radiology', 2, 1) ";

            SchemaInitHelper.check_create_table("dim_department", sql);

            // Builds and stores a metadata palette entry from positional arguments. A second entry
            // follows with 2 as its first argument.
            DTO_MetaDataPaletteConfiguration config = MetaDataDAL.load_MetaDataPaletteConfiguration(1, "Business Parameters", "Business Parameter", "Reference values, budgets, target an such", "HLBusinessParameter", true, "N", "BPCOmputed", 900, 1, "N", "N", "N", 0,
                0, null, "Y", "Y");
            MetaDataDAL.create_metadataEntry(config);

            config = MetaDataDAL.load_MetaDataPaletteConfiguration(2, "Business Parameters", "Summary Report Value", "Use the first measure of another summary report", "HLSingleValueReport", true, "N", "SVRComputed", 900, 1, "N", "N", "N", 0,
                0, null, "Y", "Y");
            MetaDataDAL.create_metadataEntry(config);


            sql = @"INSERT INTO [dbo].[MetaDataField](
                             [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [DrillThruDefault], [FactGroupName], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                      SELECT 1, N'Business Parameter', N'BPComputed', N'BP', NULL,  N'BPComputed', NULL, N'N', N'IGNORE', NULL, NULL, NULL, NULL UNION ALL
                      SELECT 2, N'HLSingleValueReport', N'SingleValueReport', N'SVU', NULL, N'BPComputed', NULL, N'N', N'IGNORE', NULL, NULL, NULL, NULL";
            // The single INSERT adds both FieldKey 1 and FieldKey 2, while the existence check is
            // keyed on FieldKey 1 alone.
            SchemaInitHelper.check_insert_row_exist("MetaDataField", "FieldKey", "1", sql);

            sql = @"INSERT INTO[dbo].[MetaDataTable]( [TableName], [PrimaryKeyName], [AliasName], [TableType])
            VALUES( 'BPComputed', 'ignore', 'BP', 'Fact' ),
                  ('SingleValueReport','ignore', 'SVU', 'Fact'),
                  ('computed',	'ignore',	'XC',	'Fact')";
            // The statement inserts three rows, while the check is keyed on the BPComputed table
            // name only.
            SchemaInitHelper.check_insert_row_exist("MetaDataTable", "TableName", "BPComputed", sql);
        }
        /// <summary>
        /// A one-time migration gated on the BPValue_Backup column. Once that column exists, the
        /// whole body inside the transaction scope is skipped on later start-ups. Exceptions are
        /// caught here and not rethrown, so a failure is reported but does not stop the caller.
        /// </summary>
        public static void UpdateOldBPDurationValues()
        {
            try
            {

                TransactionOptions transaction_options = new TransactionOptions();
                transaction_options.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
                // Required joins an ambient transaction if one exists and otherwise starts a new
                // one at ReadCommitted.
                using (TransactionScope transaction_scope = new TransactionScope(TransactionScopeOption.Required, transaction_options))
                {
                    // Check if backup column exists
                    if (!SchemaInitHelper.check_column_exist("BusinessParameters", "BPValue_Backup"))
                    {
                        string sql = @"
                    ALTER TABLE BusinessParameters 
                    ADD BPValue_Backup VARCHAR(50) NULL";
                        // Adding this column is also what marks the migration as done for later
                        // runs, because the gate above tests for it.
                        SchemaInitHelper.check_add_column("BusinessParameters", "BPValue_Backup", sql);
                        // Logging
                        TracerHelper.Info("Backup column 'BPValue_Backup' created in 'BusinessParameters' table.", "Platform", "UpdateOldBPDurationValues");
                        // First, backup existing duration values
                        string BackupSql = $@"
                    UPDATE BusinessParameters
                    SET BPValue_Backup = BPValue
                    WHERE DataType = {(int)Helper.HLDataType.Duration}
                    AND BPValue_Backup IS NULL";
                        // Copies the raw BPValue of every Duration row into the backup before any
                        // conversion. The IS NULL condition keeps an existing backup from being
                        // overwritten. The enum's integer value is written directly into the SQL
                        // text.
                        BaseDAL.Execute(BackupSql);
                        
                        //Logging
                        TracerHelper.Info("Backed up existing duration values.", "Platform", "UpdateOldBPDurationValues");
                        // Convert from OLD format with bounds checking
                        string convertSql = $@"
                    UPDATE BusinessParameters
                    SET BPValue = 
                        CAST(CAST(SUBSTRING(BPValue, 1, 2) AS INT) AS VARCHAR) + 'd:' +
                        CAST(CAST(SUBSTRING(BPValue, 4, 2) AS INT) AS VARCHAR) + 'h:' +
                        CAST(CAST(SUBSTRING(BPValue, 7, 2) AS INT) AS VARCHAR) + 'm'
                    WHERE 
                        DataType = {(int)Helper.HLDataType.Duration}
                        AND BPValue IS NOT NULL
                        AND BPValue <> ''
                        AND BPValue LIKE '[0-9][0-9]:[0-9][0-9]:[0-9][0-9]'
                        AND CAST(SUBSTRING(BPValue, 4, 2) AS INT) <= 23
                        AND CAST(SUBSTRING(BPValue, 7, 2) AS INT) <= 59
                        AND BPValue NOT LIKE '%[dDhHmMsS]%'";
                        // Converts old-format values field by field. For example, '01:02:30' gives
                        // SUBSTRING(1,2)='01'→1, SUBSTRING(4,2)='02'→2 and SUBSTRING(7,2)='30'→30,
                        // so the result is '1d:2h:30m'. Only exact NN:NN:NN values with the middle
                        // field ≤ 23 and the last field ≤ 59 are rewritten. Values already
                        // containing a d/h/m/s letter are excluded. The returned count is logged.
                        int RecordsUpdated = BaseDAL.Execute(convertSql);
                        TracerHelper.Info($"Converted {RecordsUpdated} duration values from OLD to NEW format.", "Platform", "UpdateOldBPDurationValues");
                        
                        // Counts rows that still match the old pattern after conversion, which are
                        // the ones rejected by the bounds checks, such as '00:24:00' or
                        // '00:05:75'.
                        string ValidationSql = $@"
                      SELECT COUNT(*) 
                      FROM BusinessParameters
                      WHERE DataType = {(int)Helper.HLDataType.Duration}
                      AND BPValue LIKE '[0-9][0-9]:[0-9][0-9]:[0-9][0-9]'
                      AND BPValue NOT LIKE '%[dDhHmMsS]%'";
                        var remainingCount = BaseDAL.Query<int>(ValidationSql, null).FirstOrDefault();
                        // Rows left unconverted only produce a log warning. The migration still
                        // commits, and those values keep their old text.
                        if (remainingCount > 0)
                        {
                            TracerHelper.Info($"WARNING: {remainingCount} duration values still in OLD format (may have invalid data).", "Platform", "UpdateOldBPDurationValues");
                        }
                        else
                        {
                            TracerHelper.Info("All valid duration values successfully converted to NEW format.", "Platform", "UpdateOldBPDurationValues");
                        }
                        // Reached only after every step succeeds. An exception jumps to the catch
                        // block, and the scope is disposed without being completed.
                        transaction_scope.Complete();
                    }                  
                }                
            }
            catch (Exception ex)
            {
                // The error is logged with the exception message, and a critical e-mail carries
                // the full ex.ToString() text, including the stack trace.
                TracerHelper.Error("Error updating duration values: " + ex.Message, "Platform", "UpdateOldBPDurationValues");
                ErrorHandler.SendCriticalEmail("CRITICAL ERROR INTERVENTION NEEDED: UpdateOldBPDurationValues Failed", ex.ToString());
            }
        }
        /// <summary>
        /// Inserts one row and reads back scope_identity() in the same batch, cast to INT, so the
        /// new Id comes from this insert. The value is stored in the Id field and also returned.
        /// CreatedOn and LastUpdatedOn both take the application server's local DateTime.Now,
        /// whereas EditBusinessParameter uses the database's GETDATE().
        /// </summary>
        public int CreateNewBusinessParameter(DTO_BusinessParameter BParam, int userId)
        {
            string sql = @"INSERT INTO BusinessParameters (Guid, SourceId, Scope, Name, Description, CreatedBy, CreatedOn, LastUpdatedOn, Available, ForDepartmentId, ForUserId, DataType, DataTypeLength, BPValue, ValidUntil,IsSecured, ScopeName) 
						 VALUES (@Guid, @SourceId, @Scope, @Name, @Description, @CreatedBy, @CreatedOn, @LastUpdatedOn, @Available, @ForDepartmentId, @ForUserId, @DataType, @DataTypeLength, @BPValue, @ValidUntil,@IsSecured,@ScopeName); SELECT CAST(scope_identity() AS INT)";

            Dictionary<string, object> p = new Dictionary<string, object>
            {
                { "Guid", BParam.Guid },
                { "SourceId", BParam.SourceId },
                { "Scope", BParam._Scope },
                { "Name", BParam.Name },
                { "Description", BParam.Description },
                { "CreatedBy", userId },
                { "CreatedOn", DateTime.Now },
                { "LastUpdatedOn", DateTime.Now },
            };
            // An empty Available becomes 'Y', so the new row appears in the reads that filter on
            // Available = 'Y'.
            p.Add("Available", BParam.Available != "" ? BParam.Available : "Y");
            // Missing department and user ids are sent as DBNull. GetAllBusinessParameters relies
            // on these nulls for its company-wide branch.
            p.Add("ForDepartmentId", BParam.ForDepartmentId.HasValue ? BParam.ForDepartmentId.Value : (object)DBNull.Value);
            p.Add("ForUserId", BParam.ForUserId.HasValue ? BParam.ForUserId.Value : (object)DBNull.Value);
            p.Add("DataType", BParam.DataType);
            // DataTypeLength is always stored as 0 on insert. No shown method changes it later.
            p.Add("DataTypeLength", 0);
            p.Add("BPValue", BParam.BPValue);
            p.Add("ValidUntil", BParam.ValidUntil);
            p.Add("IsSecured", BParam.IsSecured);
            p.Add("ScopeName", BParam.ScopeName);

            int newId = BaseDAL.ExecuteAndReturnIdentity(sql, p);
            Id = newId;
            return newId;
        }

        /// <summary>
        /// Combines three UNION branches by scope. Scope 1 rows join a department, Scope 2 rows
        /// join a user whose full name becomes UserFullName, and Scope 0 rows must have neither a
        /// department nor a user. Only Available = 'Y' rows are included, and the outer inner join
        /// to Users on CreatedBy drops rows whose creator is missing. UsedIn adds two counts:
        /// references from non-deleted, non-preview visual units, plus targets with TargetInputType
        /// 1 whose TargetValue equals the parameter Id and which are assigned to a
        /// UserVisualUnitTarget. For example, 2 visual-unit details plus 1 target gives UsedIn = 3.
        /// </summary>
        public List<DTO_BusinessParameter> GetAllBusinessParameters(int? bpId)
        {
            string sql = @"SELECT T.*, U.FirstName, U.LastName, (ISNULL(bpRefCount.bpRefCounter, 0) + ISNULL(BpTrgtRefCount.BpTrgtRefCounter, 0)) as UsedIn
                            FROM
                            (
	                            SELECT BP.[Id] AS [_Id], BP.[Guid] AS [Guid], BP.[Name] AS [Name], BP.[Description] AS [Description], BP.[Scope] AS [_Scope], BP.[CreatedBy] AS [_CreatedBy], BP.[CreatedOn] AS [_CreatedOn], BP.[LastUpdatedOn] AS [_LastUpdatedOn], 
	                            	BP.[SourceId] AS [SourceId], BP.[DataType] AS [_DataType], BP.[DataTypeLength] AS [DataTypeLength], BP.[BPValue] AS [BPValue], BP.[ValidUntil] AS [ValidUntil],BP.[IsSecured] AS [IsSecured],BP.[ScopeName] As [ScopeName], BPS.FriendlyName as SourceName, 
	                            D.FriendlyName as DepartmentName, NULL as UserFullName
	                            FROM BusinessParameters BP 
		                            JOIN dim_Department D ON (BP.Scope = 1 AND BP.ForDepartmentId = D._key)
		                            JOIN dim_BPSource BPS ON (BP.SourceId = BPS.Id)
	                            AND BP.ForDepartmentId IS NOT NULL
	                            AND BP.Available = 'Y'
	                            UNION
	                            SELECT BP.[Id] AS [_Id], BP.[Guid] AS [Guid], BP.[Name] AS [Name], BP.[Description] AS [Description], BP.[Scope] AS [_Scope], BP.[CreatedBy] AS [_CreatedBy], BP.[CreatedOn] AS [_CreatedOn], BP.[LastUpdatedOn] AS [_LastUpdatedOn], 
	                            	BP.[SourceId] AS [SourceId], BP.[DataType] AS [_DataType], BP.[DataTypeLength] AS [DataTypeLength], BP.[BPValue] AS [BPValue], BP.[ValidUntil] AS [ValidUntil],BP.[IsSecured] AS [IsSecured], BP.[ScopeName] As [ScopeName], BPS.FriendlyName as SourceName,
	                            NULL as DepartmentName, U.FirstName + ' ' + U.LastName as UserFullName
	                            FROM BusinessParameters BP 
		                            JOIN Users U ON (BP.Scope = 2 AND BP.ForUserId = U.Id)
		                            JOIN dim_BPSource BPS ON (BP.SourceId = BPS.Id)
	                            AND BP.ForUserId IS NOT NULL
	                            AND BP.Available = 'Y'  
	                            UNION
	                            SELECT BP.[Id] AS [_Id], BP.[Guid] AS [Guid], BP.[Name] AS [Name], BP.[Description] AS [Description], BP.[Scope] AS [_Scope], BP.[CreatedBy] AS [_CreatedBy], BP.[CreatedOn] AS [_CreatedOn], BP.[LastUpdatedOn] AS [_LastUpdatedOn], 
	                            	BP.[SourceId] AS [SourceId], BP.[DataType] AS [_DataType], BP.[DataTypeLength] AS [DataTypeLength], BP.[BPValue] AS [BPValue], BP.[ValidUntil] AS [ValidUntil],BP.[IsSecured] AS [IsSecured],BP.[ScopeName] As [ScopeName], BPS.FriendlyName as SourceName,
	                            NULL as DepartmentName, NULL as UserFullName
	                            FROM BusinessParameters BP 
		                            JOIN dim_BPSource BPS ON (BP.SourceId = BPS.Id)
	                            AND BP.Scope = 0
	                            AND BP.ForDepartmentId IS NULL AND BP.ForUserId IS NULL
	                            AND BP.Available = 'Y'
                            ) T
                            JOIN Users U ON (T._CreatedBy = U.Id) 
                            LEFT JOIN (
								SELECT bp.Guid, COUNT(VUD.VisualUnitId) as bprefcounter
								FROM VisualUnit VU 
								INNER JOIN VisualUnitDetail VUD ON (VU.Id = VUD.VisualUnitId) 
								INNER JOIN BusinessParameters BP ON (BP.Id = VUD.BusinessParameterId) 
								WHERE VU.Deleted = 'N' AND VU.Preview = 'N'
								GROUP BY bp.Guid                          
								) bpRefCount on bpRefCount.Guid = T.Guid
                            LEFT JOIN (
                                SELECT BP.Guid, Count(*) as BpTrgtRefCounter 
                                FROM BusinessParameters BP
                                INNER JOIN Target TR ON (TR.TargetValue = BP.ID)
                                INNER JOIN UserVisualUnitTarget UVUT ON (UVUT.TargetId = TR.Id)
                                WHERE TR.TargetInputType = 1 
                                GROUP BY BP.Guid
                                ) BpTrgtRefCount on BpTrgtRefCount.Guid = T.Guid
                            WHERE (1 = 1) ";
            // A null bpId lists every active parameter. Otherwise the result is limited to the one
            // id, and is empty if that row is inactive or fails a join.
            if (bpId != null)
            {
                sql += " AND T._Id = @BPId ";
            }
            // Sorted by name, with ties broken by creation time.
            sql += " ORDER BY T.Name, T._CreatedOn  ";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            if (bpId != null)
            {
                parameters["BPID"] = bpId.Value;
            }
            return BaseDAL.Query<DTO_BusinessParameter>(sql, parameters);
        }

        /// <summary>
        /// Returns a list that is empty when no active row has this Guid. This select includes
        /// ScopeName, unlike the by-id queries.
        /// </summary>
        public List<DTO_BusinessParameter> GetBusinessParameterByGuid(Guid guid)
        {
            string sql = @"SELECT 
                        bp.[Id] AS [_Id], 
                        bp.[Guid] AS [Guid], 
                        bp.[SourceId] AS [SourceId], 
                        bp.[Scope] AS [_Scope], 
                        bp.[Name] AS [Name], 
                        bp.[CreatedBy] AS [_CreatedBy], 
                        bp.[CreatedOn] AS [_CreatedOn], 
                        bp.[LastUpdatedOn] AS [_LastUpdatedOn], 
                        bp.[Available] AS [Available], 
                        bp.[DataType] AS [_DataType], 
                        bp.[DataTypeLength] AS [DataTypeLength], 
                        bp.[Description] AS [Description], 
                        bp.[ForDepartmentId] AS [ForDepartmentId], 
                        bp.[ForUserId] AS [ForUserId], 
                        bp.[BPValue] AS [BPValue], 
                        bp.[ValidUntil] AS [ValidUntil], 
                        bp.[IsSecured] AS [IsSecured],
                        bp.[ScopeName] As [ScopeName]
                        FROM [BusinessParameters] AS bp
                        WHERE Available = 'Y'  
						AND Guid = @Guid";

            Dictionary<string, object> parameters = new Dictionary<string, object> { { "Guid", guid } };
            return BaseDAL.Query<DTO_BusinessParameter>(sql, parameters);
        }


        /// <summary>
        /// Same columns as the by-Guid query except ScopeName, so returned DTOs leave ScopeName at
        /// the DTO's default.
        /// </summary>
        public List<DTO_BusinessParameter> GetBusinessParameterById(int id)
        {
            string sql = @"SELECT 
                        bp.[Id] AS [_Id], 
                        bp.[Guid] AS [Guid], 
                        bp.[SourceId] AS [SourceId], 
                        bp.[Scope] AS [_Scope], 
                        bp.[Name] AS [Name], 
                        bp.[CreatedBy] AS [_CreatedBy], 
                        bp.[CreatedOn] AS [_CreatedOn], 
                        bp.[LastUpdatedOn] AS [_LastUpdatedOn], 
                        bp.[Available] AS [Available], 
                        bp.[DataType] AS [_DataType], 
                        bp.[DataTypeLength] AS [DataTypeLength], 
                        bp.[Description] AS [Description], 
                        bp.[ForDepartmentId] AS [ForDepartmentId], 
                        bp.[ForUserId] AS [ForUserId], 
                        bp.[BPValue] AS [BPValue], 
                        bp.[ValidUntil] AS [ValidUntil], 
                        bp.[IsSecured] AS [IsSecured]
                        FROM [BusinessParameters] AS bp
                        WHERE Available = 'Y'  
						AND Id = @Id";

            Dictionary<string, object> parameters = new Dictionary<string, object> { { "Id", id } };
            return BaseDAL.Query<DTO_BusinessParameter>(sql, parameters);
        }



        /// <summary>
        /// Updates by Guid without checking Available, so a soft-deleted row can still be edited.
        /// Scope, source, department, user, DataTypeLength and ScopeName are not changed. The
        /// result comes from the same BaseDAL.Execute whose return the migration logs as a row
        /// count.
        /// </summary>
        public int EditBusinessParameter(DTO_BusinessParameter BParam, int userId)
        {
            string sql = @"UPDATE BusinessParameters SET 
							Name = @Name, 
                            Description = @Description, 
                            DataType = @DataType,
                            BPValue = @BPValue, 
                            ValidUntil = @ValidUntil,
                            IsSecured=@isSecured,
                            LastUpdatedOn=GETDATE()
                            WHERE Guid = @Guid ";

            var parameters = new Dictionary<string, object>
            {
                { "Name", BParam.Name },
                { "Description", BParam.Description },
                { "DataType", BParam.DataType },
                { "BPValue", BParam.BPValue },
                { "ValidUntil", BParam.ValidUntil.HasValue ? BParam.ValidUntil.Value : (object)DBNull.Value },
                { "Guid", Helper.ConvertToGuid(BParam.Guid) },
                { "isSecured", BParam.IsSecured },
            };
            return BaseDAL.Execute(sql, parameters);
        }

        /// <summary>
        /// Counts detail rows from visual units with Deleted = 'N'. Unlike UsedIn in
        /// GetAllBusinessParameters, this count includes preview units and ignores target
        /// references. Any count above zero returns true.
        /// </summary>
        public bool IsBusinessParameterReferenced(Guid guid)
        {
            string sql = @"SELECT COUNT(VUD.VisualUnitId) 
                            FROM VisualUnit VU 
                            INNER JOIN VisualUnitDetail VUD ON (VU.Id = VUD.VisualUnitId) 
                            INNER JOIN BusinessParameters BP ON (BP.Id = VUD.BusinessParameterId) 
                            WHERE VU.Deleted = 'N'
                            AND BP.Guid = @Guid ";

            Dictionary<string, object> parameters = new Dictionary<string, object> { { "Guid", guid } };
            return BaseDAL.Query<int>(sql, parameters).FirstOrDefault() > 0;
        }

        /// <summary>
        /// A soft delete: the row stays in place with Available = 'N', so references by Id or Guid
        /// still point at it. The Available = 'Y' reads stop returning it. No reference check is
        /// made here.
        /// </summary>
        public int DeleteBusinessParameter(Guid guid)
        {
            string sql = @"UPDATE BusinessParameters SET 
							Available = 'N'  
							WHERE Guid = @Guid ";
            
            Dictionary<string, object> parameters = new Dictionary<string, object> { { "Guid", guid } };
            return BaseDAL.Execute(sql, parameters);
        }

        /// <summary>
        /// df is DATEDIFF in days from ValidUntil to today, so it is positive once the date has
        /// passed. For example, ValidUntil yesterday gives df = 1 ('1day'), and ValidUntil seven
        /// days ahead gives df = -7 ('-1week'). '2week' is produced only on Mondays and only when
        /// df ≥ 14. Any other df leaves ExpirationText NULL, while the row is still returned. Only
        /// active rows with a ValidUntil are read.
        /// </summary>
        public static List<DTO_BusinessParameterEmailInfos> GetBusinessParameterEmailList()
        {
            string sql = @"DECLARE @today DATE= CAST(GETDATE() AS DATE);
SELECT Name AS BPName, df,
       ValidUntil,
       [Id] AS [_Id],
       CASE
           WHEN df = 0
           THEN 'today'
           WHEN df = -1
           THEN '-1day'
           WHEN df = 1
           THEN '1day'
           WHEN df = 7
           THEN '1week'
           WHEN df = -7
           THEN '-1week'
           WHEN df = -14
           THEN '-2week'
           WHEN df >= 14
                AND DATEName(DW, @today) = 'Monday'
           THEN '2week'
       END ExpirationText
FROM
(
    SELECT Name, 
           DATEDIFF(dd,  validuntil,@today) AS df, 
           ValidUntil, 
           Id
    FROM BusinessParameters
    WHERE ValidUntil IS NOT NULL AND Available = 'Y'
) t;";

            List<DTO_BusinessParameterEmailInfos> emailDetails = BaseDAL.Query<DTO_BusinessParameterEmailInfos>(sql, null);

            List<DTO_BusinessParameterEmailInfos> list = new List<DTO_BusinessParameterEmailInfos>();
            // A null or empty query result gives an empty list instead of null.
            if (emailDetails != null && emailDetails.Count > 0)
            {
                foreach (DTO_BusinessParameterEmailInfos item in emailDetails)
                {
                    DTO_BusinessParameterEmailInfos info = new DTO_BusinessParameterEmailInfos();
                    // Each row is copied into a fresh DTO, with Id and ValidUntil passed through
                    // the Helper converters.
                    info.Id = Helper.ConvertToInt32(item.Id);
                    info.BPName = item.BPName;
                    info.Df = item.Df;
                    info.EmailType = item.EmailType;
                    info.ValidUntil = Helper.ConvertToDateTime(item.ValidUntil);
                    info.ExpirationType = item.ExpirationType;
                    list.Add(info);
                }
            }
            return list;
        }

        /// <summary>
        /// DataType is compared case-insensitively, with a separate branch that matches when both
        /// the column and the argument are null. Available is checked case-insensitively for 'y'.
        /// IsSecured must equal the flag exactly, so secured and unsecured parameters never appear
        /// in the same result.
        /// </summary>
        public static List<DTO_BusinessParameter> GetBusinessParametersList(string dataType, bool isSecured)
        {
            string sql = @"SELECT 
                        bp.[Id] AS [_Id], 
                        bp.[Guid] AS [Guid], 
                        bp.[SourceId] AS [SourceId], 
                        bp.[Scope] AS [_Scope], 
                        bp.[Name] AS [Name], 
                        bp.[CreatedBy] AS [_CreatedBy], 
                        bp.[CreatedOn] AS [_CreatedOn], 
                        bp.[LastUpdatedOn] AS [_LastUpdatedOn], 
                        bp.[Available] AS [Available], 
                        bp.[DataType] AS [_DataType], 
                        bp.[DataTypeLength] AS [DataTypeLength], 
                        bp.[Description] AS [Description], 
                        bp.[ForDepartmentId] AS [ForDepartmentId], 
                        bp.[ForUserId] AS [ForUserId], 
                        bp.[BPValue] AS [BPValue], 
                        bp.[ValidUntil] AS [ValidUntil], 
                        bp.[IsSecured] AS [IsSecured]
                        FROM [BusinessParameters] AS bp
                        WHERE (((LOWER(bp.[DataType])) = (LOWER(@dataType))) OR ((LOWER(bp.[DataType]) IS NULL)
                     AND (LOWER(@dataType) IS NULL))) AND ((LOWER(bp.[Available]) = 'y' )) 
                        AND (bp.[IsSecured] = @isSecured)";
            Dictionary<string, object> parameters = new Dictionary<string, object> {
                                                                                    { "dataType", dataType } ,
                                                                                    { "isSecured", isSecured }
                                                                                    };
            return BaseDAL.Query<DTO_BusinessParameter>(sql, parameters);
        }

        /// <summary>
        /// A static overload that takes the id as a float. It returns only the first active match,
        /// or null when none exists, and omits ScopeName like the int overload.
        /// </summary>
        public static DTO_BusinessParameter GetBusinessParameterById(float id)
        {
            string sql = @"SELECT 
                        bp.[Id] AS [_Id], 
                        bp.[Guid] AS [Guid], 
                        bp.[SourceId] AS [SourceId], 
                        bp.[Scope] AS [_Scope], 
                        bp.[Name] AS [Name], 
                        bp.[CreatedBy] AS [_CreatedBy], 
                        bp.[CreatedOn] AS [_CreatedOn], 
                        bp.[LastUpdatedOn] AS [_LastUpdatedOn], 
                        bp.[Available] AS [Available], 
                        bp.[DataType] AS [_DataType], 
                        bp.[DataTypeLength] AS [DataTypeLength], 
                        bp.[Description] AS [Description], 
                        bp.[ForDepartmentId] AS [ForDepartmentId], 
                        bp.[ForUserId] AS [ForUserId], 
                        bp.[BPValue] AS [BPValue], 
                        bp.[ValidUntil] AS [ValidUntil], 
                        bp.[IsSecured] AS [IsSecured]
                        FROM [BusinessParameters] AS bp
                        WHERE Available = 'Y'  
						AND Id = @Id";

            Dictionary<string, object> parameters = new Dictionary<string, object> { { "Id", id } };
            return BaseDAL.Query<DTO_BusinessParameter>(sql, parameters).FirstOrDefault();
        }
        /// <summary>
        /// For Duration parameters, returns the value as total seconds in string form. Every other
        /// data type, and any duration text the pattern rejects, such as the old '01:02:30' form,
        /// comes back unchanged.
        /// </summary>
        public static string ConvertBPValue(DTO_BusinessParameter bpData)
        {
            string bpValue = bpData.BPValue;
            // The stored DataType string is parsed into the HLDataType enum to choose the
            // conversion.
            Helper.HLDataType dataType = EnumParse<Helper.HLDataType>(bpData.DataType);

            switch (dataType)
            {
				// The pattern accepts d, h, m and s parts in that order, separated by colons,
				// starting at any of the four units with no gaps. Days take 1 to 3 digits, hours 0
				// to 23, and minutes and seconds 0 to 59. For example, '2h:5m:10s' matches, while
				// '2h:10s' does not.
				case Helper.HLDataType.Duration:
					// Parse NEW format: Xd:Xh:Xm or Xs
					Match durationMatch = Regex.Match(
						ConvertToString(bpValue),
						@"^(?:(?<days>[0-9]{1,3})[dD](?::(?<hours>[01]?\d|2[0-3])[hH](?::(?<minutes>[0-5]?\d)[mM](?::(?<seconds>[0-5]?\d)[sS])?)?)?|(?<hours>[01]?\d|2[0-3])[hH](?::(?<minutes>[0-5]?\d)[mM](?::(?<seconds>[0-5]?\d)[sS])?)?|(?<minutes>[0-5]?\d)[mM](?::(?<seconds>[0-5]?\d)[sS])?|(?<seconds>[0-5]?\d)[sS])$",
						RegexOptions.IgnoreCase
					);
					if (durationMatch.Success)
					{
						// A unit that is not present yields an empty group Value, which is passed
						// to ConvertToInt32.
						int days = ConvertToInt32(durationMatch.Groups["days"].Value);
						int hours = ConvertToInt32(durationMatch.Groups["hours"].Value);
						int minutes = ConvertToInt32(durationMatch.Groups["minutes"].Value);
						int seconds = ConvertToInt32(durationMatch.Groups["seconds"].Value);

						// For example, '1d:2h:30m' gives 86400 + 7200 + 1800 = 95400. The largest
						// accepted value, 999d:23h:59m:59s, gives 86,399,999, which fits in an
						// int.
						bpValue = (days * 24 * 60 * 60 + hours * 60 * 60 + minutes * 60 + seconds).ToString();
					}
					break;
			}

            return bpValue;
        }
    }
}
