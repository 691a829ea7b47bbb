/*
 * Drives DeliveryListForm the way a user would and checks the results both on screen and in the
 * bills stored behind it. Open shows the form and pumps messages so loading finishes. Clicks reach
 * tile handlers by calling OnClick by name, and dialogs are answered by handlers registered with
 * Terminal.When before the action that opens them. Bills and Lines read the two PageControlHelper
 * pagers' current values, while Line rereads a stored bill line through 电子秤.bal.DeliveryBill,
 * bypassing the form.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using 电子秤;
using 电子秤.bill.DeliveryBill;
using 电子秤.bill.ReceiptBill;
using 电子秤.Utils;

public class DeliveryTests : IDisposable
{
    private readonly MainForm main;

    public DeliveryTests()
    {
        Terminal.Reset();
        main = Terminal.SignIn();
    }

    public void Dispose()
    {
        main.Dispose();
    }

    private static DeliveryListForm Open()
    {
        DeliveryListForm form = new DeliveryListForm();
        form.Show();
        // Without pumping, the bill list loaded on show would not be in place for the first
        // assertion.
        Terminal.Pump();
        return form;
    }

    private static string[] Bills(DeliveryListForm form)
    {
        return ((JArray)Terminal.Get<PageControlHelper>(form, "pageHelperBill").Values).Select(b => (string)b["no"]).ToArray();
    }

    private static string[] Lines(DeliveryListForm form)
    {
        // The item pager's Values is read as a plain IEnumerable of JToken rather than cast to
        // JArray.
        return ((System.Collections.IEnumerable)Terminal.Get<PageControlHelper>(form, "pageHelperItem").Values).Cast<JToken>().Select(b => (string)b["material_name"]).ToArray();
    }

    private static void Click(Control tile)
    {
        // Invokes the control's OnClick method by name, so the tile's click handling runs without
        // a mouse event, then pumps so resulting UI updates complete.
        Terminal.Call(tile, "OnClick", EventArgs.Empty);
        Terminal.Pump();
    }

    private static JObject Line(string billId, string lineId)
    {
        // Fetches the stored line, so assertions see what was saved rather than what the form
        // shows.
        return (JObject)new 电子秤.bal.DeliveryBill().SelectDetails(billId)["details"].First(d => (string)d["id"] == lineId);
    }

    [Fact]
    public void BillsOfTheDayPreviousNextDateDialogAndRefresh()
    {
        using (DeliveryListForm form = Open())
        {
            Assert.Equal(new[] { "PS0001", "PS0002", "PS0003" }, Bills(form));
            Assert.Equal(new[] { "PS0001", "PS0002", "PS0003" }, Terminal.Tiles(form, "panelBill", "Bill").Select(b => (string)b["no"]).ToArray());
            // Previous day shows yesterday's PS0004; two steps forward reach tomorrow, which has
            // no bills.
            Terminal.Get<Button>(form, "btnPreDay").PerformClick();
            Assert.Equal(new[] { "PS0004" }, Bills(form));
            Terminal.Get<Button>(form, "btnNextDay").PerformClick();
            Terminal.Get<Button>(form, "btnNextDay").PerformClick();
            Assert.Empty(Bills(form));

            // The date dialog opens on the form's current date, tomorrow, and its OK result with
            // yesterday chosen reloads that day.
            Terminal.When<DateForm>(f =>
            {
                Assert.Equal(DateTime.Today.AddDays(1), f.SelectValue);
                Terminal.Get<MonthCalendar>(f, "calendar").SetDate(DateTime.Today.AddDays(-1));
                f.DialogResult = DialogResult.OK;
            });
            Terminal.Call(form, "dateTimePickerHead_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Assert.Equal(new[] { "PS0004" }, Bills(form));

            // D1 is moved to yesterday behind the form's back, and only the refresh makes PS0001
            // appear next to PS0004.
            new 电子秤.bal.DeliveryBill().deliverstockUpdata(new JObject { { "id", "D1" }, { "do_date", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") } });
            Terminal.Call(form, "lblRefresh_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { "PS0001", "PS0004" }, Bills(form));
        }
    }

    [Fact]
    public void OpeningABillShowsItsLinesPagedAndFiltered()
    {
        电子秤.bal.DeliveryBill bal = new 电子秤.bal.DeliveryBill();
        // 36 extra lines plus D1's 4 existing ones give the 40 counted below.
        for (int i = 1; i <= 36; i++)
            bal.saveItem(new JObject { { "bill_id", "D1" }, { "material_name", "物料" + i }, { "unit", "斤" }, { "amount", 0 } });
        using (DeliveryListForm form = Open())
        {
            Click(Terminal.Tile(form, "panelBill", "PS0001"));
            Assert.Equal("单号：PS0001", Terminal.Get<Label>(form, "labelOneNo").Text);
            Assert.Equal("发货仓：人民路店", Terminal.Get<Label>(form, "labelOneOutHouse").Text);
            Assert.Equal("入库仓：解放路店", Terminal.Get<Label>(form, "labelOneInHouse").Text);
            Assert.True(Terminal.Get<Label>(form, "lblAddMat").Visible);
            Assert.Equal("共40条", Terminal.Get<ToolStripLabel>(form, "lblCount").Text);
            // The default view holds 32 of the 40 lines.
            Assert.Equal(32, Lines(form).Length);
            Assert.Equal(new[] { "猪肉", "牛肉", "花椒", "鸡蛋" }, Terminal.Tiles(form, "panelItem", "Item").Take(4).Select(l => (string)l["material_name"]).ToArray());

            // Page size index 0 gives 16 lines per page, which the next page's first line shows:
            // index 16 is 物料13, after the 4 original lines and 物料1 to 物料12. With 40 lines that is
            // 3 pages, and the last holds 8.
            Terminal.Get<ToolStripComboBox>(form, "cmbPageSize").SelectedIndex = 0;
            Assert.Equal("   1/3   ", Terminal.Get<ToolStripLabel>(form, "lblPageInfo").Text);
            Assert.False(Terminal.Get<ToolStripButton>(form, "btnPrePage").Enabled);
            Terminal.Get<ToolStripButton>(form, "btnNextPage").PerformClick();
            Assert.Equal("物料13", Lines(form)[0]);
            Terminal.Get<ToolStripButton>(form, "btnLastPage").PerformClick();
            Assert.Equal(8, Lines(form).Length);
            Assert.Equal("   3/3   ", Terminal.Get<ToolStripLabel>(form, "lblPageInfo").Text);
            Assert.False(Terminal.Get<ToolStripButton>(form, "btnNextPage").Enabled);
            Terminal.Get<ToolStripButton>(form, "btnFirstPage").PerformClick();
            Assert.Equal("猪肉", Lines(form)[0]);
            form.Height -= 200; // the tile area now holds fewer than the 40 lines
            // Index 3 shows all 40 lines on one page even after the height shrinks.
            Terminal.Get<ToolStripComboBox>(form, "cmbPageSize").SelectedIndex = 3;
            Assert.Equal(40, Lines(form).Length);

            // After moving to the next page, filtering still lists every match from the whole
            // bill: 物料3 and 物料30 to 物料36.
            Click(Terminal.Get<PageControlHelper>(form, "pageHelperItem").btnNext);
            TextBox filter = Terminal.Get<TextBox>(form, "txtMat");
            filter.Text = "物料3";
            Assert.Equal(new[] { "物料3", "物料30", "物料31", "物料32", "物料33", "物料34", "物料35", "物料36" }, Lines(form));
            Assert.Equal(Lines(form), Terminal.Tiles(form, "panelItem", "Item").Select(l => (string)l["material_name"]).ToArray());
            filter.Text = "";
            Assert.Equal(40, Lines(form).Length);
        }
    }

    [Fact]
    public void WeighingSavesTheAmountInTheLinesUnit()
    {
        using (DeliveryListForm form = Open())
        {
            Click(Terminal.Tile(form, "panelBill", "PS0001"));
            // The scale connection has to be opened before a weight put on it can be read.
            NorvoNexScales.EB_Connect("COM2", 9600);
            Terminal.PutOnScale(1.5m);
            Terminal.When<WeighingForm>(f => Terminal.Get<Button>(f, "btnOK").PerformClick());
            // A reading of 1.5 is saved as 3 in 猪肉's unit; money 36 then means 12 per unit.
            Click(Terminal.Tile(form, "panelItem", "猪肉"));
            Assert.Equal(3m, (decimal)Line("D1", "D1-1")["amount"]);
            Assert.Equal(36m, (decimal)Line("D1", "D1-1")["money"]);
            Assert.Equal("已过称", (string)Line("D1", "D1-1")["memo"]);
            // The filtered tile shows the same saved amount as storage.
            Terminal.Get<TextBox>(form, "txtMat").Text = "猪肉";
            Assert.Equal(3m, (decimal)Terminal.Tiles(form, "panelItem", "Item").Single()["amount"]);
            Terminal.Get<TextBox>(form, "txtMat").Text = "";

            Terminal.PutOnScale(2.25m);
            Terminal.When<WeighingForm>(f => Terminal.Get<Button>(f, "btnOK").PerformClick());
            // 牛肉 keeps the reading unchanged at 2.25.
            Click(Terminal.Tile(form, "panelItem", "牛肉"));
            Assert.Equal(2.25m, (decimal)Line("D1", "D1-2")["amount"]);
            Assert.Equal("已过称", (string)Terminal.Tiles(form, "panelItem", "Item")[1]["memo"]);

            WeighingForm dialog = null;
            Terminal.When<WeighingForm>(f =>
            {
                dialog = f;
                Terminal.Get<TextBox>(f, "txtAmount").Text = "12";
                Terminal.Get<Button>(f, "btnOK").PerformClick();
            });
            // 鸡蛋's unit 个 is unknown to the weighing code: a message is shown, yet the dialog
            // still opens, and the typed 12 is saved as a no-weighing line and the dialog is
            // disposed.
            Click(Terminal.Tile(form, "panelItem", "鸡蛋"));
            Assert.Equal("未知单位：个，无法进行基本的称重操作", Terminal.Messages.Single());
            Assert.Equal(12m, (decimal)Line("D1", "D1-4")["amount"]);
            Assert.Equal("无需称重", (string)Line("D1", "D1-4")["weightType"]);
            Assert.True(dialog.IsDisposed);
        }
    }

    [Fact]
    public void AnAuditedBillRefusesWeighing()
    {
        using (DeliveryListForm form = Open())
        {
            // PS0003 is audited: the add-material label is hidden and a tile click only shows a
            // message, opening no weighing dialog.
            Click(Terminal.Tile(form, "panelBill", "PS0003"));
            Assert.False(Terminal.Get<Label>(form, "lblAddMat").Visible);
            Terminal.CloseMessagesDuring(() => Click(Terminal.Tile(form, "panelItem", "猪肉")));
            Assert.Equal(new[] { "该单据已经审核完成，无法进行称重操作" }, Terminal.Messages.ToArray());
            Assert.Empty(Application.OpenForms.OfType<WeighingForm>());
        }
    }

    private static void Choose(AddMaterialForm f, string name)
    {
        ListView list = Terminal.Get<ListView>(f, "listMaterial");
        // Picks the material by the text of the list's second column, then confirms.
        list.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == name).Selected = true;
        Terminal.Get<Button>(f, "btnOK").PerformClick();
    }

    [Fact]
    public void AddingAMaterialSavesItWithLastPriceAndStock()
    {
        using (DeliveryListForm form = Open())
        {
            Click(Terminal.Tile(form, "panelBill", "PS0001"));
            // Both dialog handlers are registered first, because the add click opens the material
            // list and then the amount form in turn.
            Terminal.When<AddMaterialForm>(f => Choose(f, "白菜"));
            Terminal.When<AddListForm>(f =>
            {
                // The amount form is prefilled with M5's last shipping price and current stock;
                // with amount 5, money becomes 5 × 1.5 = 7.5.
                Assert.Equal("1.5", Terminal.Get<TextBox>(f, "txtPrice").Text);
                Assert.Equal("库存：80.5", Terminal.Get<Label>(f, "lblStock").Text);
                Terminal.Get<TextBox>(f, "txtAmount").Text = "5";
                Terminal.Get<Button>(f, "btnOK").PerformClick();
            });
            Terminal.Call(form, "lblAddMat_Click", null, EventArgs.Empty);
            JObject line = (JObject)new 电子秤.bal.DeliveryBill().SelectDetails("D1")["details"].Single(d => (string)d["material_name"] == "白菜");
            Assert.Equal(new object[] { "M5", "5", "1.5", "80.5", "7.5", "蔬菜", "斤" },
                new object[] { (string)line["material_id"], (string)line["amount"], (string)line["sto_price"], (string)line["sto_amount"], (string)line["money"], (string)line["mat_type_name"], (string)line["unit"] });
            Assert.Equal(1.5m, (decimal)line["oldPrice"]["sto_price"]);
            Assert.Contains("白菜", Lines(form));

            // 猪肉 is already on D1, so adding it shows a message naming it, and the bill stays at 5
            // lines.
            Terminal.When<AddMaterialForm>(f => Choose(f, "猪肉"));
            Terminal.CloseMessagesDuring(() => Terminal.Call(form, "lblAddMat_Click", null, EventArgs.Empty));
            Assert.Equal(new[] { "猪肉" }, Terminal.Messages.ToArray());
            Assert.Equal(5, new 电子秤.bal.DeliveryBill().SelectDetails("D1")["details"].Count());
        }
    }

    [Fact]
    public void TypeFormListsTheMaterialTypes()
    {
        string[] types = null;
        // Registered before btnType is clicked so the type list is captured and the form closed
        // when it appears.
        Terminal.When<TypeForm>(f =>
        {
            types = Terminal.Get<ListView>(f, "listView1").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
            f.Close();
        });
        using (AddMaterialForm form = new AddMaterialForm())
        {
            form.Show();
            Terminal.Get<Button>(form, "btnType").PerformClick();
        }
        Assert.Equal(new[] { "肉类", "调料", "蛋类", "蔬菜" }, types);
    }

    [Fact]
    public void ASignInElsewhereEmptiesTheList()
    {
        // Creates a new token without writing it to config, so the token the client holds no
        // longer matches; the next bill query returns an empty list and shows the
        // signed-in-elsewhere message.
        new 电子秤.bal.Account().CreateToken("U1", "dzc");
        JArray bills = null;
        Terminal.CloseMessagesDuring(() => bills = new 电子秤.bal.DeliveryBill().deliverstockSelect(DateTime.Today.ToString("yyyy-MM-dd"), "S1"));
        Assert.Empty(bills);
        Assert.Equal(new[] { "帐号已在其他地方登录，请重新登录" }, Terminal.Messages.ToArray());
    }
}
