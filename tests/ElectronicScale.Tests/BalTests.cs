/*
 * Exercises the business-layer classes (Account, DeliveryBill, DirectsaleBill, InspectBill, appid
 * and Config) directly, without opening their forms. xUnit builds a new BalTests for every test,
 * so the constructor's Terminal.Reset and SignIn run before each one and Dispose closes the
 * signed-in main form after it. Every assertion checks a returned JSON value, a stored setting or
 * the exact text of an ApplicationException.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using 电子秤;
using 电子秤.bal;

public class BalTests : IDisposable
{
    /// <summary>
    /// Main form returned by Terminal.SignIn; held only so Dispose can close it after each test.
    /// </summary>
    private readonly MainForm main;
    /// <summary>
    /// Same yyyy-MM-dd form the bill queries take, so today's bills can be selected by date.
    /// </summary>
    private readonly string today = DateTime.Today.ToString("yyyy-MM-dd");

    public BalTests()
    {
        Terminal.Reset();
        main = Terminal.SignIn();
    }

    public void Dispose()
    {
        main.Dispose();
    }

    [Fact]
    public void AccountCalls()
    {
        Account account = new Account();
        // Registers a new phone number; registering it again further down must fail with the
        // duplicate-account message.
        account.Register("13900000000", "李四", "secret");
        Assert.Equal("李四", (string)account.Login("13900000000", "secret")["val"]["name"]);
        Assert.Equal("账号已存在", Assert.Throws<ApplicationException>(() => account.Register("13900000000", "李四", "secret")).Message);
        Assert.Equal("账号或密码错误", Assert.Throws<ApplicationException>(() => account.Login("13800000000", "654321")).Message);
        Assert.Equal("U1", (string)account.Login("13800000000", "123456")["val"]["id"]);
        // MD5 is checked against the standard test vector for "hello world", written as uppercase
        // hex.
        Assert.Equal("5EB63BBBE01EEED093CB22BB8F5ACDC3", Account.MD5("hello world"));

        // A freshly created token differs from the one already in config; it only becomes the
        // active token once it is stored.
        string token = account.CreateToken("U1", "dzc");
        Assert.NotEqual(token, Config.GetConfig("Token").ToString());
        Config.SetConfig("Token", token);
        Assert.Equal(new[] { "示例账套" }, account.GetAccountBook().Select(b => (string)b["name"]).ToArray());
        Assert.Equal(new[] { "人民路店", "解放路店" }, account.GetAllShopes().Select(s => (string)s["name"]).ToArray());
        // With DeptType set to 区域 the same GetAllShopes call returns regions instead of shops.
        Config.SetConfig("DeptType", "区域");
        Assert.Equal(new[] { "城东区域" }, account.GetAllShopes().Select(s => (string)s["name"]).ToArray());
        Assert.Equal("2.1.0", account.GetVersion());
    }

    [Fact]
    public void DailySalesAreUploadedAndMissedDaysListed()
    {
        Account account = new Account();
        DataTable items = new DataTable();
        items.Columns.Add("name");
        items.Columns.Add("amount", typeof(decimal));
        items.Rows.Add("猪肉", 3m);
        // appid is checked before appkey, so with neither set the appid message comes first.
        Assert.Equal("没有设置appid", Assert.Throws<ApplicationException>(() => account.UpdateSaleBill(DateTime.Today, "人民路店", "", 3, 100m, 5m, items)).Message);
        Config.SetConfig("appid", "APP-AB1");
        Assert.Equal("没有设置appkey", Assert.Throws<ApplicationException>(() => account.UpdateSaleBill(DateTime.Today, "人民路店", "", 3, 100m, 5m, items)).Message);

        Config.SetConfig("ab_id", "AB9");
        // GetApiInfo reports an unknown book as a message box rather than an exception, so it runs
        // under CloseMessagesDuring and its text is read back from Terminal.Messages.
        Terminal.CloseMessagesDuring(account.GetApiInfo);
        Assert.Equal(new[] { "获取信息失败，请重新登录。错误原因：账套不存在" }, Terminal.Messages.ToArray());
        Config.SetConfig("ab_id", "AB1");
        account.GetApiInfo();
        Assert.Equal("KEY-AB1", Config.GetConfig("appkey").ToString());
        account.UpdateSaleBill(DateTime.Today, "人民路店", "", 3, 100m, 5m, items);
        // Uploads a bill two days back, so that day drops out of the missed-date list below.
        account.UpdateSaleBill(DateTime.Today.AddDays(-2), "人民路店", "MAC-S1", 1, 10m, 0m, items);
        // The same call with an empty terminal ID works for 人民路店 but fails for 解放路店.
        Assert.Equal("终端ID缺失，请前往物料管家，部门里补充终端ID！", Assert.Throws<ApplicationException>(() => account.UpdateSaleBill(DateTime.Today, "解放路店", "", 1, 1m, 0m, items)).Message);

        JArray missed = account.UpdateMissDateBill(DateTime.Today, "人民路店", "S1");
        // The window is today plus the six days before it. For S1, today and day −2 are uploaded,
        // leaving offsets 1,3,4,5,6; reversing them gives the dates oldest first.
        Assert.Equal(Enumerable.Range(1, 6).Where(i => i != 2).Select(i => DateTime.Today.AddDays(-i).ToString("yyyy-MM-dd")).Reverse().ToArray(), missed.Select(d => (string)d).ToArray());
        // S2 has no uploads, so all 7 dates in the window are returned.
        Assert.Equal(7, account.UpdateMissDateBill(DateTime.Today, "解放路店", "S2").Count);
    }

    [Fact]
    public void DeliveryBillCalls()
    {
        DeliveryBill bill = new DeliveryBill();
        Assert.Equal(3, bill.deliverstockSelect(today, "S1").Count);
        Assert.Empty(bill.deliverstockSelect(today, "S2"));
        Assert.Equal(4, bill.SelectDetails("D1")["details"].Count());
        Assert.True((bool)bill.QueryAccepting("D2")["is_accepting"]);
        Assert.False((bool)bill.QueryAccepting("D1")["is_accepting"]);
        // Last shipping price is directional: S2 to S1 for M5 is 1.5, while the reverse pair at
        // the next line has none.
        Assert.Equal(1.5m, (decimal)bill.GetLastShippingPrice("S2", "解放路店", "M5", "S1", "人民路店")["sto_price"]);
        Assert.Empty(bill.GetLastShippingPrice("S1", "人民路店", "M5", "S2", "解放路店"));
        Assert.Equal("D1", bill.deliverstockUpdata(new JObject { { "id", "D1" }, { "audit_state", "审核" } }));
        Assert.Equal("审核", (string)bill.SelectDetails("D1")["audit_state"]);
        // saveItem without an id adds a line and returns its new id; called again with that id, it
        // updates the line instead.
        string id = bill.saveItem(new JObject { { "bill_id", "D1" }, { "material_name", "白菜" }, { "amount", 2 } });
        bill.saveItem(new JObject { { "bill_id", "D1" }, { "id", id }, { "amount", 4 } });
        Assert.Equal(4, (int)bill.SelectDetails("D1")["details"].Single(d => (string)d["id"] == id)["amount"]);
        Assert.Equal("单据不存在", Assert.Throws<ApplicationException>(() => bill.SelectDetails("nope")).Message);
    }

    [Fact]
    public void DirectSaleCalls()
    {
        DirectsaleBill bill = new DirectsaleBill();
        Assert.Equal(new[] { "ZS0001" }, bill.directsaleSelect(today, "S1").Select(b => (string)b["no"]).ToArray());
        Assert.Empty(bill.directsaleSelect(today, "S2"));
        Assert.Single(bill.SelectDetails("Z1")["details"]);
        Assert.Equal(13.5m, (decimal)bill.GetSalePrice("S1", "", "M1", "C1")["price"]);
        Assert.Empty(bill.GetSalePrice("S1", "", "M2", "C1"));
        // Adds an M2 line to Z1, which then has two details.
        bill.saveItem(new JObject { { "bill_id", "Z1" }, { "material_id", "M2" }, { "amount", 1 } });
        bill.directsaleUpdate(new JObject { { "id", "Z1" }, { "audit_state", "审核" } });
        JObject saved = bill.SelectDetails("Z1");
        Assert.Equal(2, saved["details"].Count());
        Assert.Equal("审核", (string)saved["audit_state"]);
    }

    [Fact]
    public void InspectBillCalls()
    {
        InspectBill bill = new InspectBill();
        Assert.Equal(new[] { "DH0001" }, bill.NewselectForRestP2(today, "S1").Select(b => (string)b["no"]).ToArray());
        // Tomorrow has no arrival bills for S1.
        Assert.Empty(bill.NewselectForRestP2(DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), "S1"));
        JObject details = bill.SelectDetails("O1");
        Assert.Equal("D2", (string)bill.QueryInStockAndDeliveryId("O1")["delivery_id"]);
        // The bill cannot be confirmed while any of its lines is still unconfirmed.
        Assert.Equal("还有未确认的明细", Assert.Throws<ApplicationException>(() => bill.NewConfirmBill("O1")).Message);
        JObject line = (JObject)details["details"][0];
        // The amount set on the line is what NewconfirmItem records as confirm_amount.
        line["amount"] = 9;
        bill.NewconfirmItem(line);
        Assert.Equal(9, (int)bill.SelectDetails("O1")["details"][0]["confirm_amount"]);
        // Creating the stock-in requires a confirmed bill, and a second attempt afterwards is
        // refused.
        Assert.Equal("单据未确认，不能入库", Assert.Throws<ApplicationException>(() => bill.CreateInstock("O1")).Message);
        bill.NewConfirmBill("O1");
        string instock = bill.CreateInstock("O1");
        Assert.Equal(instock, (string)bill.QueryInStockAndDeliveryId("O1")["instock_id"]);
        Assert.Equal("已生成入库单", Assert.Throws<ApplicationException>(() => bill.CreateInstock("O1")).Message);
    }

    [Fact]
    public void AssistantApplicationIsStoredButNoActivationCodeIsGiven()
    {
        appid app = new appid();
        app.Apply("MAC-1");
        Assert.Equal("参数缺失,参数名：mac_id", Assert.Throws<ApplicationException>(() => app.Apply("")).Message);
        // Apply stores the request but issues no activation code, so GetActivationCode throws even
        // for the MAC just applied.
        Assert.Throws<ApplicationException>(() => app.GetActivationCode("MAC-1"));
    }

    [Fact]
    public void SettingsSurviveARestartAndABrokenFileIsEmpty()
    {
        // Config keeps its loaded settings in the private static _config field; setting it to null
        // makes the next GetConfig read config.json again, which stands in for a restart.
        FieldInfo cache = typeof(Config).GetField("_config", BindingFlags.NonPublic | BindingFlags.Static);
        Config.SetConfig("strPort", "COM3");
        cache.SetValue(null, null);
        Assert.Equal("COM3", Config.GetConfig("strPort").ToString());

        string path = Path.Combine(Application.StartupPath, "config.json");
        // Unparseable JSON yields an empty config: lookups return null and the load error is
        // appended as the last line of log.txt.
        File.WriteAllText(path, "{ broken");
        cache.SetValue(null, null);
        Assert.Null(Config.GetConfig("strPort"));
        Assert.Contains("加载配置文件:config.json出错", File.ReadAllLines(Path.Combine(Application.StartupPath, "log.txt")).Last());
    }
}
