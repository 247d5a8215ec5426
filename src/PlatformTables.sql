-- The platform tables that Back end reads and the larger program creates, with the columns that
-- Back end's queries name. Initialize_BPSchema writes into the first three.
CREATE TABLE [dbo].[MetaDataPaletteConfiguration](
	[_internalkey] [int] IDENTITY(1,1) NOT NULL,
	[FieldKey] [int] NOT NULL,
	[CategoryName] [nvarchar](128) NULL,
	[FieldName] [nvarchar](128) NULL,
	[FieldDesc] [nvarchar](512) NULL,
	[DataType] [nvarchar](50) NULL,
	[DisplayInPalette] [char](1) NULL,
	[Available] [bit] NULL,
	[Filterable] [char](1) NULL,
	[Measurable] [char](1) NULL,
	[FunctionNameText] [nvarchar](128) NULL,
	[CategoryDisplayOrder] [int] NULL,
	[FieldDisplayOrder] [int] NULL,
	[ShowInUserSettings] [char](1) NULL,
	[ShowUserSettingsFilter] [char](1) NULL,
	[AddNewVUDefault] [char](1) NULL,
	[ScaleId] [smallint] NULL,
	[RankOrganizer] [int] NULL,
	[FunctionName] [nvarchar](128) NULL,
	[Cardinality] [int] NULL,
	[DisplayRows] [int] NULL,
	[IsPii] [bit] NULL,
	[fk_CategoryId] [int] NULL,
	[isClosureSetParent] [bit] NULL,
	[DeletedOn] [datetime] NULL
) ON [PRIMARY]
CREATE TABLE [dbo].[MetaDataField](
	[_idKey] [int] IDENTITY(1,1) NOT NULL,
	[FieldKey] [int] NOT NULL,
	[ColumnName] [nvarchar](128) NULL,
	[TableName] [nvarchar](128) NULL,
	[AliasName] [nvarchar](50) NULL,
	[SqlFilter] [nvarchar](1000) NULL,
	[FactTableName] [nvarchar](128) NULL,
	[FactTableJoinKey] [nvarchar](128) NULL,
	[FactGroupName] [nvarchar](128) NULL,
	[DrillThruDefault] [char](1) NULL,
	[DrillThruType] [nvarchar](50) NULL,
	[DimensionTableJoinKey] [nvarchar](128) NULL,
	[Get_filterfromFact] [char](1) NULL,
	[Fact_Filter] [nvarchar](1000) NULL,
	[fk_TableName] [int] NULL,
	[fk_FactTable] [int] NULL,
	[fk_DrillThruTypeId] [int] NULL,
	[fk_FactGroupId] [int] NULL,
	[IsFactColNonNullable] [bit] NULL,
	[DeletedOn] [datetime] NULL
) ON [PRIMARY]
CREATE TABLE [dbo].[MetaDataTable](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[TableName] [nvarchar](128) NOT NULL,
	[PrimaryKeyName] [nvarchar](128) NULL,
	[AliasName] [nvarchar](50) NULL,
	[TableType] [nvarchar](50) NULL,
	[fk_FactGroup] [int] NULL
) ON [PRIMARY]
CREATE TABLE [dbo].[MetaDataTableRelation](
	[fk_TableName] [int] NOT NULL,
	[TableName] [nvarchar](128) NULL,
	[FK_Name] [nvarchar](128) NULL,
	[fk_RelatedTableName] [int] NOT NULL
) ON [PRIMARY]
CREATE TABLE [dbo].[MetaDataFactGroup](
	[_key] [int] IDENTITY(1,1) NOT NULL,
	[FactGroupName] [nvarchar](128) NULL
) ON [PRIMARY]
CREATE TABLE [dbo].[MetaDataDrillThruType](
	[_key] [int] IDENTITY(1,1) NOT NULL,
	[DrillThruType] [nvarchar](50) NULL
) ON [PRIMARY]
CREATE TABLE [dbo].[MetaDataDrillThruSet](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[FromTableQuery] [nvarchar](128) NULL,
	[fk_FactTable] [int] NOT NULL
) ON [PRIMARY]
CREATE TABLE [dbo].[MetaDataDrillThruSetColumn](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[MetaDataDrillThruSetId] [int] NOT NULL,
	[MetaDataId] [int] NULL,
	[FieldName] [nvarchar](128) NULL,
	[ColumnName] [nvarchar](128) NULL,
	[TableName] [nvarchar](128) NULL,
	[fk_TableName] [int] NULL,
	[DataType] [nvarchar](50) NULL,
	[DisplayOrder] [int] NULL,
	[EmptyColor] [nvarchar](20) NULL,
	[DisplayFormat] [nvarchar](50) NULL,
	[javascriptTarget] [nvarchar](128) NULL,
	[JavascriptTargetParams] [nvarchar](512) NULL,
	[hideInDrillThru] [bit] NULL,
	[EncryptforMDSCId] [int] NULL,
	[DisplayTruncateColumn] [bit] NULL,
	[fk_ocvid] [int] NULL,
	[DeletedOn] [datetime] NULL
) ON [PRIMARY]
CREATE TABLE [dbo].[MetaDataBin](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[Name] [nvarchar](128) NULL,
	[Description] [nvarchar](512) NULL,
	[DataType] [nvarchar](50) NULL,
	[SqlDataType] [nvarchar](20) NULL,
	[SqlColumn] [nvarchar](512) NULL,
	[SqlColumnText] [nvarchar](512) NULL,
	[SqlGroupNumber] [nvarchar](50) NULL,
	[DefaultBin] [bit] NULL,
	[BinType] [nvarchar](20) NULL,
	[SortOrder] [nvarchar](20) NULL,
	[CanDrillThru] [char](1) NULL
) ON [PRIMARY]
CREATE TABLE [dbo].[MetaDataBinMap](
	[MetaDataId] [int] NOT NULL,
	[MetaDataBinId] [int] NOT NULL
) ON [PRIMARY]
CREATE TABLE [dbo].[MetaDataBinDetail](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[MetaDataBinId] [int] NOT NULL,
	[GroupNumber] [int] NULL,
	[DisplayText] [nvarchar](128) NULL,
	[SqlFilter] [nvarchar](1000) NULL,
	[CanDrillThru] [char](1) NULL
) ON [PRIMARY]
CREATE TABLE [dbo].[Users](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[FirstName] [nvarchar](50) NULL,
	[LastName] [nvarchar](50) NULL
) ON [PRIMARY]
CREATE TABLE [dbo].[VisualUnit](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[Deleted] [char](1) NOT NULL,
	[Preview] [char](1) NOT NULL
) ON [PRIMARY]
CREATE TABLE [dbo].[VisualUnitDetail](
	[VisualUnitId] [int] NOT NULL,
	[BusinessParameterId] [bigint] NULL
) ON [PRIMARY]
CREATE TABLE [dbo].[Target](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[TargetValue] [float] NULL,
	[TargetInputType] [int] NULL
) ON [PRIMARY]
CREATE TABLE [dbo].[UserVisualUnitTarget](
	[TargetId] [int] NOT NULL
) ON [PRIMARY]
