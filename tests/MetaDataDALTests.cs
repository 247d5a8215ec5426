using System.Collections.Generic;
using Foundations.CommonPlatform.DataLayer;
using HealthLevel.DataTransferObjects;
using HealthLevel.Utilities;
using Xunit;

public class MetaDataDALTests
{
    [Fact]
    public void ClosureMapKeepsTheFirstListOfAKey()
    {
        var first = new List<DTO_MetaData> { new DTO_MetaData { FieldKey = 7 } };
        MetaDataDAL.AddToClosureMap(-70, first);
        MetaDataDAL.AddToClosureMap(-70, new List<DTO_MetaData>());

        Assert.Same(first, MetaDataDAL.GetClosureListForMetadata(-70));
        Assert.Null(MetaDataDAL.GetClosureListForMetadata(-71));
    }

    [Fact]
    public void GetMetaDataBinGivesNullForNoBinAndABuiltInBinFromMemory()
    {
        Assert.Null(MetaDataDAL.GetMetaDataBin(0, 1));

        DTO_MetaDataBin day = MetaDataDAL.GetMetaDataBin(40905, 1);
        Assert.Equal(Helper.HLDataType.HLDate, day.DataType);
        Assert.Equal("Y", day.CanDrillThru);
    }
}
