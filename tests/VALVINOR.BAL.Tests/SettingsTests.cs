/*
 * Checks the three configuration stores. BRConfig and BRConfig1 read key/value rows from their own
 * tables, BRConfigApp reads and writes the executable's config file, and BRConfigEx writes
 * Sys_BRConfig and serves reads from the static Connfigs cache. RuleTests checks how Util turns
 * values into SQL literals and increments numeric strings. Each settings test starts from emptied
 * tables and a cleared cache.
 */
using System;
using System.Data;
using VALVINOR.BAL;
using VALVINOR.Common;
using VALVINOR.Data;
using Xunit;

public class SettingsTests
{
    public SettingsTests()
    {
        TestDb.Reset();
        // Clearing the static cache matters because it outlives each test; without this a later
        // test would read values cached by an earlier one.
        BRConfigEx.Connfigs = null;
    }

    [Fact]
    public void BRConfigTablesAreRead()
    {
        DBHelper.Default.ExecuteNonQuery("insert into BRConfig ([key],[value]) values ('flag','1'),('rate','2.5'),('name','O''Neil')");
        // BRConfig1 gets conflicting values so the asserts prove each class reads only its own
        // table; the non-numeric 'x' is expected to read as 0.
        DBHelper.Default.ExecuteNonQuery("insert into BRConfig1 ([key],[value]) values ('flag','0'),('rate','x')");
        Assert.True(BRConfig.GetBool("flag"));
        Assert.Equal(2.5, BRConfig.GetDouble("rate"));
        Assert.Equal("O'Neil", BRConfig.GetConfig("name"));
        Assert.Null(BRConfig.GetConfig("missing"));
        Assert.False(BRConfig1.GetBool("flag"));
        Assert.Equal(0, BRConfig1.GetDouble("rate"));
    }

    [Fact]
    public void BRConfigAppKeepsSettingsInTheExeConfig()
    {
        string key = "VALVINOR.BAL.Tests";
        // Writing false first means the later true check cannot pass on a value left in the config
        // file by an earlier run.
        BRConfigApp.SetBool(key, false);
        Assert.False(BRConfigApp.GetBool(key));
        BRConfigApp.SetBool(key, true);
        Assert.True(BRConfigApp.GetBool(key));
        BRConfigApp.SetConfig(key, "4.5");
        Assert.Equal(4.5, BRConfigApp.GetDouble(key));
        // BRConfig returns null for a missing key, but BRConfigApp is expected to return an empty
        // string.
        Assert.Equal("", BRConfigApp.GetConfig(key + "-missing"));
    }

    [Fact]
    public void BRConfigExStoresCachesAndLoadsAll()
    {
        BRConfigEx.SetConfig("Printer", "P1");
        BRConfigEx.SetConfig("Printer", "P2");
        BRConfigEx.SetBool("Beep", true);
        Assert.Equal(2, DBHelper.Default.ExecuteDataSet("select * from Sys_BRConfig").Tables[0].Rows.Count);

        DBHelper.Default.ExecuteNonQuery("update Sys_BRConfig set [Value]='P3' where [Key]='Printer'");
        // The direct update bypasses the cache, so P2 is still returned until Connfigs is cleared.
        Assert.Equal("P2", BRConfigEx.GetConfig("Printer"));
        BRConfigEx.Connfigs = null;
        Assert.Equal("P3", BRConfigEx.GetConfig("Printer"));
        Assert.True(BRConfigEx.GetBool("Beep"));
        Assert.Equal(0, BRConfigEx.GetDouble("Nothing"));

        BRConfigEx.Connfigs = null;
        BRConfigEx.LoadAllConfigs();
        Assert.Equal("1", BRConfigEx.Connfigs["Beep"]);
        Assert.Equal("P3", BRConfigEx.Connfigs["Printer"]);
    }
}

public class RuleTests
{
    [Fact]
    public void FormatParamValWritesSqlLiterals()
    {
        Assert.Equal("null", Util.FormatParamVal(null));
        Assert.Equal("null", Util.FormatParamVal(DBNull.Value));
        Assert.Equal("'O''Neil'", Util.FormatParamVal("O'Neil"));
        Assert.Equal("'2024-01-05 08:09:10'", Util.FormatParamVal(new DateTime(2024, 1, 5, 8, 9, 10)));
        Assert.Equal("1", Util.FormatParamVal(true));
        Assert.Equal("2.5", Util.FormatParamVal(2.5m));
        Assert.Equal("'a'", Util.FormatParamVal(new Newtonsoft.Json.Linq.JValue("a")));
        Guid id = Guid.NewGuid();
        Assert.Equal("'" + id + "'", Util.FormatParamVal(id));
    }

    [Fact]
    public void StrIdentityCarriesAndKeepsWidth()
    {
        // Incrementing keeps the string's width, so 0099 carries to 0100.
        Assert.Equal("0008", Util.StrIdentity("0007"));
        Assert.Equal("0100", Util.StrIdentity("0099"));
        Assert.Equal(0, Util.ToInt32(DBNull.Value));
        Assert.Equal(0m, Util.ToDecimal(""));
    }
}
