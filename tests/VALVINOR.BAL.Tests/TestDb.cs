/*
 * Prepares the shared database for every test and defines the business-object subclasses the tests
 * use. Reset creates T_Goods, T_Bill and T_BillItem on its first call only. On every call it then
 * deletes all rows from these and from the system tables and seeds Sys_ActionConfig. Each subclass
 * binds one handler base class to T_Goods or to the T_Bill/T_BillItem pair by overriding its
 * handler factories. Parallel test runs stay off because all tests go through DBHelper.Default and
 * the static created flag.
 */
using System;
using System.Collections.Generic;
using VALVINOR.BAL;
using VALVINOR.BAL.Log;
using VALVINOR.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The business tables the tests work on, created once in the stand-in database, emptied before each test.
/// </summary>
public static class TestDb
{
    /// <summary>
    /// Set after the first creation so that later Reset calls only empty the tables; it is static
    /// state for the whole process.
    /// </summary>
    private static bool created;

    public static void Reset()
    {
        DBHelper db = DBHelper.Default;
        if (!created)
        {
            // Dropping first lets the create statements run even when the tables remain from an
            // earlier run.
            db.ExecuteNonQuery("drop table if exists T_Goods, T_Bill, T_BillItem");
            db.ExecuteNonQuery("create table T_Goods ([ID] char(36) primary key, [NO] varchar(20), [Name] varchar(50), [Price] decimal(10,2), [CEmpID] char(36), [CEmpName] varchar(20), [CDate] datetime, [MEmpID] char(36), [MEmpName] varchar(20), [MDate] datetime, [AuditID] char(36), [AuditName] varchar(20), [AuditDate] datetime)");
            db.ExecuteNonQuery("create table T_Bill ([ID] char(36) primary key, [BillNo] varchar(20), [Memo] varchar(50), [Amount] decimal(10,2), [CEmpID] char(36), [CEmpName] varchar(20), [CDate] datetime, [MEmpID] char(36), [MEmpName] varchar(20), [MDate] datetime, [AuditID] char(36), [AuditName] varchar(20), [AuditDate] datetime)");
            db.ExecuteNonQuery("create table T_BillItem ([ID] char(36) primary key, [BillID] char(36), [GoodsName] varchar(50), [Qty] decimal(10,2))");
            created = true;
        }
        // The system tables are emptied but never created here, so they must already exist in the
        // database.
        foreach (string table in new[] { "T_Goods", "T_Bill", "T_BillItem", "Sys_Log", "Sys_ActionLog", "Sys_ActionConfig", "Sys_BRConfig", "BRConfig", "BRConfig1", "Sys_Module", "Sys_NoConfig" })
            db.ExecuteNonQuery("delete from [" + table + "]");
        // Logging is switched on for the three business tables; the TerNO row carries 05 in Memo,
        // which the action-log test expects as the terminal number in Sys_ActionLog.
        db.ExecuteNonQuery("insert into Sys_ActionConfig ([TableName],[WriteLog],[Memo]) values ('T_Goods',1,null),('T_Bill',1,null),('T_BillItem',1,null),('TerNO',0,'05')");
    }

    /// <summary>
    /// Returns a new handler on each call, so every business object gets its own.
    /// </summary>
    public static TableHandler Goods()
    {
        return new TableHandler("T_Goods", "ID", DBHelper.Default);
    }
}

public class Goods : HandlerOneBAL
{
    protected override TableHandler CreateTableHandler() { return TestDb.Goods(); }
}

public class AuditGoods : HandlerOneExBAL
{
    protected override TableHandler CreateTableHandler() { return TestDb.Goods(); }
}

public class AuditLogGoods : HandlerOneExLogBAL
{
    protected override TableHandler CreateTableHandler() { return TestDb.Goods(); }
}

public class LoggedGoods : HandlerOneLogBAL
{
    protected override TableHandler CreateTableHandler() { return TestDb.Goods(); }
}

/// <summary>
/// The key column's value selects the Sys_Log rows, and LocalColumnName supplies the label written
/// before each value in the log content; the constructor argument lets a test pick a nonexistent
/// key.
/// </summary>
public class GoodsLog : BaseLog
{
    private readonly string key;
    public GoodsLog(string key = "NO") { this.key = key; }
    public override string TableName { get { return "T_Goods"; } }
    public override string Key { get { return key; } }
    public override Dictionary<string, string> LocalColumnName
    {
        get { return new Dictionary<string, string> { { "NO", "编号" }, { "Name", "名称" }, { "Price", "价格" } }; }
    }
}

public class GoodsEntity : BaseEntity
{
    public GoodsEntity() { TableName = "T_Goods"; }
    public Guid ID { get; set; }
    public string NO { get; set; }
    public string Name { get; set; }
    public decimal Price { get; set; }
    public DateTime? AuditDate { get; set; }
}

public class Bill : HandlerTwoAction
{
    protected override TableHandler CreateTableHandler() { return new TableHandler("T_Bill", "ID", DBHelper.Default); }
    protected override TableHandler CreateItemHandler() { return new TableHandler("T_BillItem", "ID", DBHelper.Default); }
    /// <summary>
    /// Item rows are tied to their bill through BillID.
    /// </summary>
    protected override string GetItemRefField() { return "BillID"; }
}

public class LogBill : HandlerTwoExLogBAL
{
    protected override TableHandler CreateTableHandler() { return new TableHandler("T_Bill", "ID", DBHelper.Default); }
    protected override TableHandler CreateItemHandler() { return new TableHandler("T_BillItem", "ID", DBHelper.Default); }
    protected override string GetItemRefField() { return "BillID"; }
}

public class HandAuditLogBill : LogBill
{
    public HandAuditLogBill() { UseSysUserTime = false; }
}

public class BillLog : BaseBillLog
{
    public override string TableName { get { return "T_Bill"; } }
    public override string Key { get { return "BillNo"; } }
    public override Dictionary<string, string> LocalColumnName
    {
        get { return new Dictionary<string, string> { { "BillNo", "单号" }, { "Memo", "备注" } }; }
    }
}

public class GoodsAction : HandlerOneAction
{
    protected override TableHandler CreateTableHandler() { return TestDb.Goods(); }
}
