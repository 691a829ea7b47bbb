/*
 * Exercises the VALVINOR.BAL bill and single-table classes against a database that TestDb.Reset
 * rebuilds before every test. NewBill builds bills in memory. Insert, Modify, Audit, UnAudit and
 * Delete store and change them, and Column checks the results by reading tables back with raw SQL.
 * The same operations also run through DoAction, the string entry point: it takes an action name
 * plus JSON or a where clause and answers with JSON or a flag string. SysUser's static identity
 * feeds the creator, audit and log fields, so each test sets it up front.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using VALVINOR.BAL.Users;
using VALVINOR.Data;
using Xunit;

public class BillTests
{
    public BillTests()
    {
        TestDb.Reset();
        // A fresh user id each time lets the CEmpID check match only this test's writes.
        SysUser.UserID = Guid.NewGuid();
        SysUser.UserName = "张三";
    }

    /// <summary>
    /// Builds an unsaved bill row plus an empty item table; "1=0" matches no rows, so only the
    /// columns come back.
    /// </summary>
    private static DataRow NewBill<T>(T bill, string no, params string[] goods) where T : VALVINOR.BAL.HandlerTwoBAL
    {
        DataRow rec = bill.GetNewItem();
        rec["ID"] = Guid.NewGuid();
        rec["BillNo"] = no;
        rec["Memo"] = "m";
        bill.ItemTable = bill.ItemHandler.GetDataTable("1=0");
        foreach (string name in goods)
            bill.ItemTable.Rows.Add(Guid.NewGuid(), rec["ID"], name, 1m);
        return rec;
    }

    private static string[] Column(string sql)
    {
        // Flattens every row of the first result set into one string with its fields joined by
        // '|', for example "桃|2.00".
        return DBHelper.Default.ExecuteDataSet(sql).Tables[0].Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
    }

    private static bool IsOpen(DBHelper helper)
    {
        // Reads the helper's private connection to prove that an operation closed what it opened.
        DbConnection conn = (DbConnection)typeof(DBHelper).GetField("_connection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(helper);
        return conn != null && conn.State == ConnectionState.Open;
    }

    [Fact]
    public void MasterDetailInsertModifyDeleteWithBillLog()
    {
        Bill bill = new Bill { LogWriter = new BillLog() };
        DataRow rec = NewBill(bill, "B001", "苹果", "梨");
        bill.Insert(rec);
        Assert.Equal(2, bill.GetItemTable(rec["ID"]).Rows.Count);
        Assert.Equal("B001", bill.GetRowByID(rec["ID"])["BillNo"]);

        // The items are reloaded from the store, ordered by GoodsName, so the edits below start
        // from the stored rows.
        bill.ItemTable = bill.GetItemTable(rec["ID"], "GoodsName");
        bill.ItemTable.Select("GoodsName='苹果'")[0]["Qty"] = 5m;
        bill.ItemTable.Select("GoodsName='梨'")[0].Delete();
        bill.ItemTable.Rows.Add(Guid.NewGuid(), rec["ID"], "桃", 2m);
        rec["Memo"] = "m2";
        // A single Modify applies all the item edits: 苹果 goes to 5, 梨 is removed and 桃 is added.
        // The memo change is logged.
        bill.Modify(rec);
        Assert.Equal(new[] { "桃|2.00", "苹果|5.00" }, Column("select [GoodsName],[Qty] from T_BillItem order by [Qty]"));

        bill.Delete(rec);
        Assert.Null(bill.GetRowByID(rec["ID"]));
        // An id containing a quote returns null rather than failing, both outside and inside a
        // transaction.
        Assert.Null(bill.GetRowByID("B'001"));
        DbTransaction tran = DBHelper.Default.BeginTransaction();
        Assert.Null(bill.GetRowByID("B'001", tran));
        tran.Rollback();
        // Deleting the bill also removes all its item rows.
        Assert.Empty(Column("select * from T_BillItem"));
        // Modify logs only the changed field, as old→new, while insert and delete log number and
        // memo. Both sides are sorted because the log is read in no set order.
        Assert.Equal(new[] { "修改|备注:m→m2", "删除|单号:B001,备注:m2", "新增|单号:B001,备注:m" }.OrderBy(l => l),
            Column("select [Action],[Content] from Sys_Log where [Key]='B001'").OrderBy(l => l));
    }

    [Fact]
    public void BillAuditRefusesSecondAuditAndDelete()
    {
        // A separate helper lets the test check its connection state after UnAudit.
        DBHelper helper = new DBHelper(DBHelper.Default.ConnStr);
        Bill bill = new Bill { LogWriter = new BillLog(), Handler = new TableHandler("T_Bill", "ID", helper) };
        DataRow rec = NewBill(bill, "B002", "苹果");
        bill.Insert(rec);

        bill.Audit(rec);
        Assert.True(bill.IsAudit(rec));
        // A second audit throws with the repeat-audit message, and an audited bill cannot be
        // deleted.
        Assert.Contains("不能重复审核", Assert.ThrowsAny<Exception>(() => bill.Audit(rec)).Message);
        string message;
        Assert.False(bill.CanDelete(rec, out message));
        Assert.Equal("记录已经被审核，不能删除", message);

        bill.UnAudit(rec);
        Assert.False(IsOpen(helper));
        Assert.False(bill.IsAudit(rec));
        Assert.True(bill.CanDelete(rec, out message));
        // Audit and unaudit each leave one log row carrying the user name; their contents start
        // with the auditor and the time.
        string[] log = Column("select [Action],[Content],[UserName] from Sys_Log where [Key]='B002' and [Action] like '%审核'");
        Assert.Equal(2, log.Length);
        Assert.StartsWith("审核|审核人:张三,审核时间:", log.Single(l => l.StartsWith("审核")));
        Assert.StartsWith("反审核|原审核人:张三,原审核时间:", log.Single(l => l.StartsWith("反审核")));
    }

    [Fact]
    public void BillWithActionLogLogsBillAndLines()
    {
        DBHelper helper = new DBHelper(DBHelper.Default.ConnStr);
        // LogBill writes its own action log per table, with no LogWriter set.
        LogBill bill = new LogBill { Handler = new TableHandler("T_Bill", "ID", helper) };
        DataRow rec = NewBill(bill, "B003", "苹果", "梨");
        bill.Insert(rec);
        // Insert stamps the current SysUser id as the creator.
        Assert.Equal(SysUser.UserID, bill.GetRowByID(rec["ID"])["CEmpID"]);
        // The connection is closed by hand, so the following audit must open it and close it again
        // itself.
        helper.CloseConnection();
        bill.Audit(rec);
        Assert.False(IsOpen(helper));
        Assert.True(bill.IsAudit(rec));
        bill.UnAudit(rec);
        Assert.False(IsOpen(helper));
        Assert.False(bill.IsAudit(rec));
        bill.Delete(rec);
        // Across insert, audit, unaudit and delete, both the bill table and the item table collect
        // Act values 1, 2 and 3.
        Assert.Equal(new[] { "T_Bill|1", "T_Bill|2", "T_Bill|3", "T_BillItem|1", "T_BillItem|2", "T_BillItem|3" },
            Column("select distinct [TableName],[Act] from Sys_ActionLog order by [TableName],[Act]"));
        // The bill table gets exactly two Act 2 rows over these four calls.
        Assert.Equal(new[] { "2" }, Column("select count(*) from Sys_ActionLog where [TableName]='T_Bill' and [Act]=2"));
    }

    [Fact]
    public void AuditWithoutUserTimeStampsAnEmptyAuditDate()
    {
        LogBill bill = new HandAuditLogBill();
        DataRow rec = NewBill(bill, "B004", "苹果");
        bill.Insert(rec);
        // Only an audit id is set on the row, yet the stored AuditDate still comes back as a
        // DateTime, not DBNull.
        rec["AuditID"] = Guid.NewGuid();
        bill.Audit(rec);
        Assert.True(bill.IsAudit(rec));
        Assert.IsType<DateTime>(bill.GetRowByID(rec["ID"])["AuditDate"]);
    }

    [Fact]
    public void SingleTableJsonActions()
    {
        GoodsAction bal = new GoodsAction();
        string id = Guid.NewGuid().ToString();
        // Every call rebuilds the same one-row array with a fixed id and number, changing only the
        // name and price.
        Func<string, decimal, string> rec = (name, price) => new JArray(new JObject { { "ID", id }, { "NO", "J1" }, { "Name", name }, { "Price", price } }).ToString();

        // DoAction returns strings: JSON arrays for rows, "1" or "0" for flags, and "" when
        // deletion is allowed.
        Assert.Single(JArray.Parse(bal.DoAction("GetNewItem", "")));
        Assert.Equal("苹果", JArray.Parse(bal.DoAction("Create", rec("苹果", 1m)))[0]["Name"]);
        bal.DoAction("Insert", rec("苹果", 1m));
        // A different key with the taken number J1 reports a repeat.
        Assert.Equal("1", bal.DoAction("IsRepeat", new JObject { { "key", Guid.NewGuid().ToString() }, { "name", "NO" }, { "value", "J1" } }.ToString()));
        bal.DoAction("Modify", rec("梨", 2m));
        Assert.Equal("梨", JArray.Parse(bal.DoAction("GetDataTable", "[NO]='J1'"))[0]["Name"]);
        // TryInsert with an id that already exists overwrites that row, so the price reads 3.
        bal.DoAction("TryInsert", rec("桃", 3m));
        Assert.Equal(3m, bal.GetRowByID(id)["Price"]);
        Assert.Equal("", bal.DoAction("CanDelete", rec("桃", 3m)));
        bal.DoAction("Delete", rec("桃", 3m));
        Assert.Null(bal.GetRowByID(id));
        id = Guid.NewGuid().ToString();
        // With a new id, TryInsert adds the row instead.
        bal.DoAction("TryInsert", rec("杏", 4m));
        Assert.Equal("杏", bal.GetRowByID(id)["Name"]);
    }

    [Fact]
    public void BillJsonActions()
    {
        Bill bill = new Bill();
        string id = Guid.NewGuid().ToString();
        JArray items = new JArray(new JObject { { "ID", Guid.NewGuid().ToString() }, { "BillID", id }, { "GoodsName", "苹果" }, { "Qty", 1 } });
        // The lambda captures items, so rows added to it later show up in every payload built
        // afterwards.
        Func<string, string> json = memo => new JObject
        {
            { "rec", new JArray(new JObject { { "ID", id }, { "BillNo", "J001" }, { "Memo", memo }, { "AuditID", null }, { "AuditName", "" }, { "AuditDate", new DateTime(2000, 1, 1) } }) },
            { "items", items },
        }.ToString();

        Assert.Single(JArray.Parse(bill.DoAction("GetNewItem", "")));
        bill.DoAction("Insert", json("a"));
        // With an empty key, the stored J001 still counts as a repeat.
        Assert.Equal("1", bill.DoAction("IsRepeat", new JObject { { "key", "" }, { "name", "BillNo" }, { "value", "J001" } }.ToString()));
        items.Add(new JObject { { "ID", Guid.NewGuid().ToString() }, { "BillID", id }, { "GoodsName", "梨" }, { "Qty", 2 } });
        bill.DoAction("Modify", json("b"));
        Assert.Equal(2, JArray.Parse(bill.DoAction("GetItemTable", id)).Count);
        Assert.Equal("b", JArray.Parse(bill.DoAction("GetDataTable", "[BillNo]='J001'"))[0]["Memo"]);

        Assert.Equal("0", bill.DoAction("IsAudit", JObject.Parse(json("b"))["rec"].ToString()));
        JObject audit = JObject.Parse(json("b"));
        // Audit reads auditID, auditName and date from the top level of the payload, next to rec
        // and items.
        audit["auditID"] = Guid.NewGuid().ToString();
        audit["auditName"] = "王五";
        audit["date"] = "2024-01-05 10:00:00";
        bill.DoAction("Audit", audit.ToString());
        Assert.Equal("1", bill.DoAction("IsAudit", JObject.Parse(json("b"))["rec"].ToString()));
        Assert.Equal("王五", bill.GetRowByID(id)["AuditName"]);
        // Unlike the single-table case, CanDelete on an audited bill throws ApplicationException
        // instead of returning a message.
        Assert.Throws<ApplicationException>(() => bill.DoAction("CanDelete", json("b")));
        bill.DoAction("UnAudit", json("b"));
        Assert.Equal("0", bill.DoAction("IsAudit", JObject.Parse(json("b"))["rec"].ToString()));
        bill.DoAction("Delete", json("b"));
        // Delete removed the items too, so the item list comes back as an empty JSON array.
        Assert.Equal("[]", bill.DoAction("GetItemTable", id));
    }

    [Fact]
    public void AJsonAuditOfAListedBillKeepsItsDate()
    {
        Bill bill = new Bill();
        DataRow rec = NewBill(bill, "J002", "苹果");
        bill.Insert(rec);
        // The payload is built from what GetDataTable and GetItemTable return, the way a client
        // listing bills would send it.
        JObject audit = new JObject
        {
            { "rec", JArray.Parse(bill.DoAction("GetDataTable", "[BillNo]='J002'")) },
            { "items", JArray.Parse(bill.DoAction("GetItemTable", rec["ID"].ToString())) },
            { "auditID", Guid.NewGuid().ToString() },
            { "auditName", "王五" },
            { "date", "2024-01-05 10:00:00" },
        };
        // The listed row carries a JSON null AuditDate, yet the audit must still store the
        // payload's date.
        Assert.Equal(JTokenType.Null, audit["rec"][0]["AuditDate"].Type);
        bill.DoAction("Audit", audit.ToString());
        Assert.Equal("1", bill.DoAction("IsAudit", audit["rec"].ToString()));
        Assert.Equal(new DateTime(2024, 1, 5, 10, 0, 0), (DateTime)JArray.Parse(bill.DoAction("GetDataTable", "[BillNo]='J002'"))[0]["AuditDate"]);
    }

    [Fact]
    public void PagingAndSumsThroughTheStoredProcedures()
    {
        Bill bill = new Bill();
        // Creates seven bills, P1 to P7, each with one item.
        for (int i = 1; i <= 7; i++)
            bill.Insert(NewBill(bill, "P" + i, "苹果"));
        DBHelper.Default.ExecuteNonQuery("update T_Bill set [Amount]=2");
        Assert.Equal(7, bill.GetCount("[BillNo] like 'P%'"));
        // With page size 3 and page index 3 (counting from 1), the pages are P1 to P3, P4 to P6,
        // then P7 alone.
        Assert.Equal(new[] { "P7" }, bill.GetDataTable("", "BillNo", 3, 3).Rows.Cast<DataRow>().Select(r => (string)r["BillNo"]).ToArray());
        // The first column of the sum table holds 7, the row count, as a long; it is not the
        // amount total of 14.
        Assert.Equal(7L, bill.GetSumTable("").Rows[0][0]);
        Assert.Equal("7", bill.DoAction("GetCount", "[BillNo] like 'P%'"));
        // Six bills match, sorted descending, so the first page of two is P7 and P6.
        JArray page = JArray.Parse(bill.DoAction("GetPageDataTable", new JObject { { "where", "[BillNo]<>'P1'" }, { "orderBy", "BillNo desc" }, { "pageSize", 2 }, { "pageIndex", 1 } }.ToString()));
        Assert.Equal(new[] { "P7", "P6" }, page.Select(r => (string)r["BillNo"]).ToArray());
        Assert.Equal(7, (int)((JObject)JArray.Parse(bill.DoAction("GetSumTable", "[BillNo] like 'P%'"))[0]).Properties().First().Value);

        GoodsAction goods = new GoodsAction();
        for (int i = 1; i <= 3; i++)
            DBHelper.Default.ExecuteNonQuery("insert into T_Goods ([ID],[NO],[Price]) values (uuid(),'N" + i + "'," + i + ")");
        Assert.Equal(3, goods.GetCount(""));
        // Of three goods priced 1 to 3, two pass Price>1. Page 1 of size 1 in NO order is N2, and
        // the sum table counts 2.
        Assert.Equal("N2", goods.GetDataTable("[Price]>1", "NO", 1, 1).Rows[0]["NO"]);
        Assert.Equal(2L, goods.GetSumTable("[Price]>1").Rows[0][0]);
    }
}
