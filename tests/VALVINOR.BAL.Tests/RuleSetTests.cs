/*
 * Covers three parts of VALVINOR.BAL: number rules, user rights, and the duplicate-value check on
 * text boxes. A NOSettings rule joins parts in order: fixed text, a date, a running number read
 * from a table, or a value looked up from a referenced row. CreateNO builds the next code from
 * these parts, optionally inside a caller's transaction, and rules are written to and loaded from
 * the NoConfig table by key. Rights arrive as Base64 strings of module id plus rights byte, which
 * SysUser decodes against the module table. SysUser is static, so its settings carry over between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using VALVINOR.BAL;
using VALVINOR.BAL.NOSetting;
using VALVINOR.BAL.Users;
using VALVINOR.Data;
using Xunit;

public class NumberRuleTests
{
    public NumberRuleTests()
    {
        TestDb.Reset();
        // Seeds two numbers on one day, ending 0007 and 0003, and one on the next day that ends in
        // an extra X.
        DBHelper.Default.ExecuteNonQuery("insert into T_Goods ([ID],[NO],[Name]) values ('11111111-1111-1111-1111-111111111111','PO202401050007','AB'),(uuid(),'PO202401050003','x'),(uuid(),'PO202401060009X','x')");
    }

    private static NOSettings Rule()
    {
        // Builds prefix PO, then an eight-digit date, then a four-digit sequence read from
        // T_Goods.NO that starts at 0001.
        NOSettings rule = new NOSettings("PO", "采购单");
        rule.Values.Add(new CharNO("c", "PO", 2));
        rule.Values.Add(new DateNO("d", "yyyyMMdd", 8));
        rule.Values.Add(new NumberNO("n", "T_Goods", "NO", "0001", 4));
        return rule;
    }

    [Fact]
    public void CreateNOTakesTheNextNumberOfTheDay()
    {
        NOSettings rule = Rule();
        // The day's highest number, 0007, gives 0008; the lower 0003 does not matter.
        Assert.Equal("PO202401050008", rule.CreateNO(null, new DateTime(2024, 1, 5), DBHelper.Default));
        // On the next day the stored code with a trailing X still counts as 0009, giving 0010.
        Assert.Equal("PO202401060010", rule.CreateNO(null, new DateTime(2024, 1, 6), DBHelper.Default));
        // A day without stored numbers starts at 0001.
        Assert.Equal("PO202401070001", rule.CreateNO(null, new DateTime(2024, 1, 7), DBHelper.Default));

        DBHelper helper = new DBHelper(DBHelper.Default.ConnStr);
        System.Data.Common.DbTransaction tran = helper.BeginTransaction();
        helper.ExecuteNonQuery("insert into T_Goods ([ID],[NO]) values (uuid(),'PO202401050008')", tran);
        // Inside the transaction the uncommitted 0008 is seen, so the next number is 0009; the
        // rollback leaves the table as seeded.
        Assert.Equal("PO202401050009", rule.CreateNO(null, new DateTime(2024, 1, 5), helper, tran));
        tran.Rollback();
        helper.CloseConnection();
    }

    [Fact]
    public void RelateNOLooksUpPadsAndCuts()
    {
        Dictionary<string, object> refs = new Dictionary<string, object> { { "goods", new Guid("11111111-1111-1111-1111-111111111111") } };
        NOSettings rule = new NOSettings("R", "相关");
        // Part one looks up the referenced goods' Name and pads it on the left with 0 to four
        // characters. Part three looks up its NO and, with cut on, keeps the first three
        // characters.
        rule.Values.Add(new RelateNO("r", "goods", "T_Goods", "ID", "Name", "0", false, 4));
        rule.Values.Add(new CharNO("c", "-", 1));
        rule.Values.Add(new RelateNO("r", "goods", "T_Goods", "ID", "NO", "0", true, 3));
        // Traced: Name AB becomes 00AB, then "-", then the goods number cut to PO2.
        Assert.Equal("00AB-PO2", rule.CreateNO(refs, DateTime.Now, DBHelper.Default));

        DBHelper helper = new DBHelper(DBHelper.Default.ConnStr);
        System.Data.Common.DbTransaction tran = helper.BeginTransaction();
        // Without references each lookup yields nothing, so both parts come out as zeros only,
        // 0000-000, checked from its third character.
        Assert.Equal("00-000", rule.CreateNO(null, DateTime.Now, helper, tran).Substring(2));
        tran.Commit();
        helper.CloseConnection();
    }

    [Fact]
    public void RulesAreStoredLoadedAndParsed()
    {
        NOSettings rule = Rule();
        rule.AbleValues.Add(new CharNO("c2", "SO", 2));
        NoConfig config = new NoConfig();
        DataRow row = config.GetNewItem();
        // ToDataRow writes the whole rule into a new NoConfig row, including the spare parts in
        // AbleValues.
        rule.ToDataRow(row);
        config.Insert(row);

        NOSettings loaded = NOSettings.Load("PO");
        Assert.Equal("采购单", loaded.Caption);
        Assert.Equal(new[] { "c", "d", "n" }, loaded.Values.Select(v => v.Name).ToArray());
        Assert.Equal("SO", ((CharNO)loaded.AbleValues[0]).Value);
        // SampleCode uses today's date and the sequence's start value.
        Assert.Equal("PO" + DateTime.Now.ToString("yyyyMMdd") + "0001", loaded.SampleCode);
        // A cloned part serialises to the same string as the part it came from.
        Assert.Equal(rule.Values[2].ToBRStr(), loaded.Values[2].Clone().ToBRStr());
        // Load returns null for an unknown key.
        Assert.Null(NOSettings.Load("none"));

        DBHelper helper = new DBHelper(DBHelper.Default.ConnStr);
        System.Data.Common.DbTransaction tran = helper.BeginTransaction();
        Assert.Equal(3, NOSettings.Load("PO", helper, tran).Values.Count);
        tran.Commit();
        helper.CloseConnection();
    }

    [Fact]
    public void MalformedRuleStringsAreRefused()
    {
        // Each string is refused with ApplicationException: a missing colon, an unknown part type,
        // a field without "=", and a field name DateNO does not know.
        Assert.Throws<ApplicationException>(() => BaseNO.Parse("CharNO"));
        Assert.Throws<ApplicationException>(() => BaseNO.Parse("OtherNO:Name=a"));
        Assert.Throws<ApplicationException>(() => BaseNO.Parse("NumberNO:Name"));
        Assert.Throws<ApplicationException>(() => BaseNO.Parse("DateNO:Colour=red"));
    }
}

public class UserTests
{
    private readonly DataTable modules;

    /// <summary>
    /// Seeds a parent module 01 that is not a leaf and two leaf modules under it, then reads the
    /// table back for the ids PowerString needs.
    /// </summary>
    public UserTests()
    {
        TestDb.Reset();
        Module module = new Module();
        foreach (string[] m in new[] { new[] { "01", "基础", "0" }, new[] { "0101", "商品", "1" }, new[] { "0102", "单据", "1" } })
        {
            DataRow row = module.GetNewItem();
            row["NO"] = m[0];
            row["Name"] = m[1];
            row["IsLeaf"] = m[2] == "1";
            module.Insert(row);
        }
        modules = (DataTable)module.GetDataTable();
        // UsePower is static; it is switched on here for every test in the class.
        SysUser.UsePower = true;
    }

    /// <summary>
    /// Encodes pairs of module name and rights: a 2-byte module id from BitConverter (so in machine
    /// byte order), then one rights byte, all in Base64.
    /// </summary>
    private string PowerString(params object[] namesAndRights)
    {
        List<byte> bytes = new List<byte>();
        for (int i = 0; i < namesAndRights.Length; i += 2)
        {
            short id = Convert.ToInt16(modules.Select("Name='" + namesAndRights[i] + "'")[0]["ID"]);
            bytes.AddRange(BitConverter.GetBytes(id));
            bytes.Add((byte)(int)namesAndRights[i + 1]);
        }
        return Convert.ToBase64String(bytes.ToArray());
    }

    [Fact]
    public void PowerDecodesRightsAndScopes()
    {
        // 0x15 is binary 010101, so bits 0, 2 and 4 give Execute, Edit and Audit, while Add,
        // Delete and UnAudit (bits 1, 3 and 5) stay off. The scope string accepts ':' or '|', and
        // a repeated key keeps its last value.
        Power p = new Power("01", "商品", 0x15, "<A:1><B|2><A:3>");
        Assert.True(p.Execute && p.Edit && p.Audit);
        Assert.False(p.Add || p.Delete || p.UnAudit);
        Assert.Equal((byte)0x15, p.ToByte());
        Assert.Equal("3", p.Scopes["A"]);
        Assert.Equal("2", p.Scopes["B"]);
        // All six bits set gives 0x3f, the maximum.
        Assert.Equal((byte)0x3f, Power.GetMaxPower().ToByte());
        // A scope without a separator is refused with this message.
        Assert.Equal("权限范围不正确，请重新设置。", Assert.Throws<Exception>(() => new Power("1", "x", 1, "<A>")).Message);
    }

    [Fact]
    public void LoadPowerGivesEachModuleItsRights()
    {
        // 0x03 gives 商品 Execute and Add, and 0x30 gives 单据 Audit and UnAudit; 基础 is not listed and
        // gets nothing.
        SysUser.LoadPower(PowerString("商品", 0x03, "单据", 0x30), "<shop:S1>");
        Assert.True(SysUser.IsLoad);
        Assert.True(SysUser.GetPowerByName("商品").Add);
        Assert.False(SysUser.GetPowerByName("商品").Delete);
        Assert.True(SysUser.GetPowerByNO("0102").UnAudit);
        Assert.False(SysUser.GetPowerByName("基础").Execute);
        Assert.Equal("S1", SysUser.Scopes["shop"]);
        // GetPower decodes a given string for one module; an empty string grants nothing.
        Assert.True(SysUser.GetPower(PowerString("单据", 0x10), "单据").Audit);
        Assert.False(SysUser.GetPower("", "单据").Audit);

        // With UsePower off, every right is granted, even for an unknown module number.
        SysUser.UsePower = false;
        Assert.True(SysUser.GetPowerByName("基础").Delete);
        Assert.True(SysUser.GetPowerByNO("9999").Audit);
    }

    [Fact]
    public void DuplicateModuleNamesAreRefused()
    {
        // Adds a second module with the taken name 商品 and id 999. The extra bytes give id 999 (low
        // byte first) with rights 1, and loading against this table throws ArgumentException.
        modules.Rows.Add(999, "0103", "商品", true);
        Assert.Throws<ArgumentException>(() => SysUser.LoadPower(PowerString("商品", 1) + Convert.ToBase64String(new byte[] { 0xe7, 0x03, 1 }), "", modules));
    }

    [Fact]
    public void FatherModulesAndScopes()
    {
        // Only the non-leaf module counts as a father.
        DataTable fathers = (DataTable)new Module().GetFatherModule();
        Assert.Equal(new[] { "基础" }, fathers.Rows.Cast<DataRow>().Select(r => (string)r["Name"]).ToArray());
        DBHelper.Default.ExecuteNonQuery("insert into T_Goods ([ID],[NO],[Name]) values ('22222222-2222-2222-2222-222222222222','G1','苹果')");
        // GetScope returns the chosen id and display columns as ID and Display.
        DataTable scope = (DataTable)new ScopeSource().GetScope("T_Goods", "NO", "Name");
        Assert.Equal("G1|苹果", string.Join("|", scope.Rows[0]["ID"], scope.Rows[0]["Display"]));
    }
}

public class RepeaterCheckerTests
{
    [Fact]
    public void LeavingATakenValueShowsTheWarning()
    {
        TestDb.Reset();
        DBHelper.Default.ExecuteNonQuery("insert into T_Goods ([ID],[NO]) values (uuid(),'G1')");
        using (Form form = new Form())
        {
            TextBox no = new TextBox { Location = new System.Drawing.Point(10, 10) };
            TextBox other = new TextBox { Location = new System.Drawing.Point(10, 60) };
            form.Controls.Add(no);
            form.Controls.Add(other);
            new RepeaterChecker("编号", no, new Goods(), "NO");
            // The form is shown so that Focus can move between the boxes.
            form.Show();

            // Leaving no with a taken value adds a warning label just below the box, making three
            // controls; a free value removes it again.
            no.Text = "G1";
            no.Focus();
            other.Focus();
            Assert.True(WaitFor(() => form.Controls.Count == 3));
            Label label = form.Controls.OfType<Label>().Single();
            Assert.Equal("此编号已经被使用", label.Text);
            Assert.Equal(no.Bottom, label.Top);

            no.Text = "G2";
            no.Focus();
            other.Focus();
            Assert.True(WaitFor(() => form.Controls.Count == 2));
        }
    }

    /// <summary>
    /// Pumps messages every 20 ms for up to ten seconds, then checks once more so a timeout becomes
    /// a failed assertion.
    /// </summary>
    private static bool WaitFor(Func<bool> condition)
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (!condition() && DateTime.Now < end)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(20);
        }
        return condition();
    }
}
