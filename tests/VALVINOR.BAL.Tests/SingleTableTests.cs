/*
 * Exercises single-table business objects over T_Goods against the database that TestDb.Reset
 * empties before each test. Rows are built from the object's own schema and written through
 * Insert, Modify, Delete and SaveAll. SQL then reads back the rows, the Sys_Log text and the
 * Sys_ActionLog entries to check them. The constructor sets the current user because the change
 * log and the audit fields copy its name and ID. The last two tests cover GoodsEntity, which saves
 * its properties by reflection and round-trips through JSON.
 */
using System;
using System.Data;
using System.Linq;
using VALVINOR.BAL;
using VALVINOR.BAL.Users;
using VALVINOR.Data;
using Xunit;

public class SingleTableTests
{
    public SingleTableTests()
    {
        TestDb.Reset();
        SysUser.UserID = Guid.NewGuid();
        SysUser.UserName = "张三";
    }

    /// <summary>
    /// GetNewItem supplies a row shaped like T_Goods; the ID must be set here because it is the
    /// char(36) primary key.
    /// </summary>
    private static DataRow NewGoods(IBAL bal, string no, decimal price)
    {
        DataRow row = bal.GetNewItem();
        row["ID"] = Guid.NewGuid();
        row["NO"] = no;
        row["Name"] = "苹果" + no;
        row["Price"] = price;
        return row;
    }

    private static string[] LogActions(string no)
    {
        // Sys_Log rows are found by the goods number because GoodsLog uses NO as its key; each row
        // is flattened to Action|Content|UserName.
        DataTable t = DBHelper.Default.ExecuteDataSet("select [Action],[Content],[UserName] from Sys_Log where [Key]='" + no + "'").Tables[0];
        return t.Rows.Cast<DataRow>().Select(r => r["Action"] + "|" + r["Content"] + "|" + r["UserName"]).ToArray();
    }

    [Fact]
    public void InsertModifyDeleteWriteTheChangeLog()
    {
        Goods bal = new Goods { LogWriter = new GoodsLog() };
        DataRow row = NewGoods(bal, "G001", 2.5m);
        bal.Insert(row);

        DataRow saved = bal.GetRowByID(row["ID"]);
        Assert.Equal("苹果G001", saved["Name"]);
        saved["Price"] = 3m;
        bal.Modify(saved);
        Assert.Equal(3m, bal.GetRowByID(row["ID"])["Price"]);
        bal.Delete(saved);
        Assert.Null(bal.GetRowByID(row["ID"]));

        string[] log = LogActions("G001");
        Assert.Contains("新增|编号:G001,名称:苹果G001,价格:2.5|张三", log);
        // The old price is read back from the decimal(10,2) column, so it appears as 2.50, while
        // the new value 3 is logged as assigned.
        Assert.Contains("修改|价格:2.50→3|张三", log);
        Assert.Contains("删除|编号:G001,名称:苹果G001,价格:3|张三", log);
    }

    [Fact]
    public void IsRepeatAndExistsLookAtStoredRows()
    {
        Goods bal = new Goods();
        DataRow row = NewGoods(bal, "G002", 1m);
        bal.Insert(row);
        Assert.True(bal.Exists("NO", "G002"));
        Assert.False(bal.Exists("NO", "G999"));
        // IsRepeat counts a match only on another ID: a fresh Guid finds G002, but the row's own
        // ID does not.
        Assert.True(bal.IsRepeat(Guid.NewGuid(), "NO", "G002"));
        Assert.False(bal.IsRepeat(row["ID"], "NO", "G002"));
    }

    [Fact]
    public void SaveAllInsertsModifiesAndDeletes()
    {
        Goods bal = new Goods();
        DataRow keep = NewGoods(bal, "S1", 1m);
        DataRow drop = NewGoods(bal, "S2", 1m);
        bal.Insert(keep);
        bal.Insert(drop);

        DataTable table = (DataTable)bal.GetDataTable("[NO]='S1'");
        table.Rows[0]["Price"] = 9m;
        DataRow added = table.NewRow();
        added["ID"] = Guid.NewGuid();
        added["NO"] = "S3";
        table.Rows.Add(added);
        // The table holds only S1 and the new S3, so S2, which the filter covers but the table
        // lacks, is expected to be deleted and S1's price changed to 9.
        bal.SaveAll(table, "[NO] like 'S%'");

        DataTable now = (DataTable)bal.GetDataTable("", "NO");
        Assert.Equal(new[] { "S1", "S3" }, now.Rows.Cast<DataRow>().Select(r => (string)r["NO"]).ToArray());
        Assert.Equal(9m, now.Rows[0]["Price"]);
    }

    [Fact]
    public void AFailedLogRollsTheInsertBack()
    {
        // Using a column that does not exist as the log key makes the log write fail; the insert
        // must then not remain in T_Goods.
        Goods bal = new Goods { LogWriter = new GoodsLog("NoSuchColumn") };
        DataRow row = NewGoods(bal, "G003", 1m);
        Assert.ThrowsAny<Exception>(() => bal.Insert(row));
        Assert.False(bal.Exists("NO", "G003"));
    }

    [Fact]
    public void AuditStampsTheUserAndRefusesASecondAudit()
    {
        AuditGoods bal = new AuditGoods();
        DataRow row = NewGoods(bal, "A001", 1m);
        Assert.False(bal.IsAudit(row));
        bal.Insert(row);
        DataRow saved = bal.GetRowByID(row["ID"]);
        Assert.Equal(SysUser.UserID, saved["CEmpID"]);
        Assert.Equal("张三", saved["CEmpName"]);
        bal.Modify(saved);
        Assert.Equal(SysUser.UserID, bal.GetRowByID(row["ID"])["MEmpID"]);

        bal.Audit(saved);
        Assert.True(bal.IsAudit(saved));
        Assert.Equal("张三", bal.GetRowByID(row["ID"])["AuditName"]);
        // A row that is already audited is refused with an exception whose message the test
        // matches.
        Exception err = Assert.ThrowsAny<Exception>(() => bal.Audit(saved));
        Assert.Contains("不能重复审核", err.Message);

        bal.UnAudit(saved);
        Assert.False(bal.IsAudit(saved));
    }

    [Fact]
    public void AuditWithActionLogKeepsTheAuditOnTheRow()
    {
        AuditLogGoods bal = new AuditLogGoods();
        DataRow row = NewGoods(bal, "A002", 1m);
        bal.Insert(row);
        Guid auditor = Guid.NewGuid();
        bal.Audit(row, auditor, "李四", DateTime.Now);
        Assert.True(bal.IsAudit(row));
        Assert.Equal(auditor, bal.GetRowByID(row["ID"])["AuditID"]);
        bal.UnAudit(row);
        Assert.False(bal.IsAudit(row));
        // Three action-log rows are expected for T_Goods after the insert, the audit and the
        // un-audit.
        Assert.Equal(3, DBHelper.Default.ExecuteDataSet("select * from Sys_ActionLog where [TableName]='T_Goods'").Tables[0].Rows.Count);
    }

    [Fact]
    public void ActionLogRecordsEachActionWithTheTerminal()
    {
        LoggedGoods bal = new LoggedGoods();
        DataRow row = NewGoods(bal, "L001", 1m);
        bal.Insert(row);
        row["Price"] = 2m;
        bal.Modify(row);
        bal.Delete(row);
        DataTable log = DBHelper.Default.ExecuteDataSet("select [Act],[TerNO],[KeyValue] from Sys_ActionLog order by [ID]").Tables[0];
        // Act is expected as 1, 2 and 3 for insert, modify and delete, and TerNO as 05, the Memo
        // of the TerNO row that TestDb.Reset seeds in Sys_ActionConfig.
        Assert.Equal(new[] { "1|05", "2|05", "3|05" }, log.Rows.Cast<DataRow>().Select(r => r["Act"] + "|" + r["TerNO"]).ToArray());
        Assert.Equal(row["ID"].ToString(), log.Rows[0]["KeyValue"]);
    }

    [Fact]
    public void EntityIsSavedByReflectionAndPaged()
    {
        for (int i = 1; i <= 5; i++)
            new GoodsEntity { ID = Guid.NewGuid(), NO = "E" + i, Name = "梨", Price = i }.Insert();
        GoodsEntity e = new GoodsEntity { ID = Guid.NewGuid(), NO = "E6", Name = "桃", Price = 6 };
        e.Insert();
        e.Name = "杏";
        e.Modify();
        Assert.Equal(6, e.GetCount("[NO] like 'E%'"));
        Assert.Equal(1, e.GetCount("[Name]='杏'"));
        Assert.Equal(6, e.GetCount(null));
        // The unset nullable AuditDate becomes DBNull in the row rather than a default date.
        Assert.Equal(DBNull.Value, e.ToDataRow()["AuditDate"]);

        // With six rows ordered by NO, the arguments 4 and 2 return the fifth and sixth rows, E5
        // and E6.
        DataTable page = e.GetDataTable("[NO] like 'E%'", "NO", 4, 2);
        Assert.Equal(new[] { "E5", "E6" }, page.Rows.Cast<DataRow>().Select(r => (string)r["NO"]).ToArray());
        e.Delete();
        Assert.Equal(5, e.GetCount(""));
    }

    [Fact]
    public void EntityReadsBackWhatItWroteAsJson()
    {
        GoodsEntity e = new GoodsEntity { ID = Guid.NewGuid(), NO = "E1", Name = "梨", Price = 2.5m, IsAuto = true };
        GoodsEntity copy = new GoodsEntity();
        copy.FromJson(e.ToJson());
        // The TableName set by the constructor and the IsAuto flag must survive the round trip
        // along with the column properties.
        Assert.Equal(new object[] { e.ID, "E1", "梨", 2.5m, true, "T_Goods" }, new object[] { copy.ID, copy.NO, copy.Name, copy.Price, copy.IsAuto, copy.TableName });
        Assert.Equal(e.UnSaveColumns, copy.UnSaveColumns);
    }
}
