using Foundations.CommonPlatform.DataLayer;
using HealthLevel.DataTransferObjects;
using Xunit;

public class BusinessParameterDALTests
{
    [Theory]
    [InlineData("Duration", "2d:5h:30m", "192600")]
    [InlineData("Duration", "3h:2m:1s", "10921")]
    [InlineData("Duration", "45m", "2700")]
    [InlineData("Duration", "59S", "59")]
    [InlineData("Duration", "10:25:00", "10:25:00")]
    [InlineData("HLText", "2d", "2d")]
    public void ConvertBPValueGivesADurationInSeconds(string dataType, string value, string expected)
    {
        var parameter = new DTO_BusinessParameter { DataType = dataType, BPValue = value };
        Assert.Equal(expected, BusinessParameterDAL.ConvertBPValue(parameter));
    }
}
