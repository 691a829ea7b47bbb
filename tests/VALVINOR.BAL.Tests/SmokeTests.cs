using System.Data;
using VALVINOR.Data;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void Works()
    {
        DataTable t = DBHelper.Default.ExecuteDataSet("select * from [Sys_Log]").Tables[0];
        Assert.Equal(7, t.Columns.Count);
    }
}
