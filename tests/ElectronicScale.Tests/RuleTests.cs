/*
 * Checks three rules of the terminal. The first is how the delivery list turns a row count into
 * pages and a combo index into a page size. The second is how a weight in kilograms becomes a
 * line's unit. The third is how PageControlHelper fills a panel page by page. Private methods are
 * reached through Terminal.Call.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using 电子秤.bill.DeliveryBill;
using 电子秤.bill.ReceiptBill;
using 电子秤.Utils;

public class RuleTests
{
    [Fact]
    public void PageCountAndPageSizes()
    {
        Terminal.Reset();
        using (Form main = Terminal.SignIn())
        using (DeliveryListForm form = new DeliveryListForm())
        {
            // Pages round up: 65 rows of 16 give 4.06, so 5; 64 rows of 32 give exactly 2; zero
            // rows still give one page.
            Assert.Equal(5, Terminal.Call(form, "getPageCount", 65, 16));
            Assert.Equal(2, Terminal.Call(form, "getPageCount", 64, 32));
            Assert.Equal(1, Terminal.Call(form, "getPageCount", 0, 16));
            ToolStripComboBox sizes = Terminal.Get<ToolStripComboBox>(form, "cmbPageSize");
            // The size starts at 32; combo indices 0 to 3 then map to 16, 32, 48 and 64.
            Assert.Equal(32, Terminal.Call(form, "getPageSize"));
            int[] mapped = Enumerable.Range(0, 4).Select(i => { sizes.SelectedIndex = i; return (int)Terminal.Call(form, "getPageSize"); }).ToArray();
            Assert.Equal(new[] { 16, 32, 48, 64 }, mapped);
        }
    }

    [Fact]
    public void WeightsAreTurnedIntoTheLinesUnit()
    {
        // 1.5 kg becomes 3 in 斤 and 1500 in g or 克, while KG and 千克 leave it unchanged.
        Assert.Equal(3m, WeighingForm.ToUnit(1.5m, "斤"));
        Assert.Equal(1.5m, WeighingForm.ToUnit(1.5m, "KG"));
        Assert.Equal(1.5m, WeighingForm.ToUnit(1.5m, "千克"));
        Assert.Equal(1500m, WeighingForm.ToUnit(1.5m, "g"));
        Assert.Equal(1500m, WeighingForm.ToUnit(1.5m, "克"));
    }

    [Fact]
    public void AFullPageGivesItsLastSlotToTheNextButtonAndTheNextPageStartsAfterIt()
    {
        Panel panel = new Panel { Size = new Size(300, 100) };
        PageControlHelper helper = new PageControlHelper(panel, new Size(58, 40));
        helper.Values = Enumerable.Range(0, 12).ToArray();
        helper.OnCreateControl += value => new Label { Text = value.ToString() };
        // The expected points fit ten 58×40 slots, five across and two down. The last slot, at
        // 241,46, goes to the next button, leaving nine labels for values 0 to 8.
        helper.LoadControl();
        Control[] page = panel.Controls[0].Controls.Cast<Control>().ToArray();
        // The exact-type filter keeps only the value tiles and drops any control merely derived
        // from Label.
        Assert.Equal(Enumerable.Range(0, 9).Select(i => i.ToString()), page.OfType<Label>().Where(c => c.GetType() == typeof(Label)).Select(c => c.Text));
        Assert.Equal(new Point(241, 46), helper.btnNext.Location);

        // OnClick is protected, so it is invoked by reflection to raise Click without showing the
        // panel.
        Terminal.Call(helper.btnNext, "OnClick", EventArgs.Empty);
        page = panel.Controls[0].Controls.Cast<Control>().ToArray();
        // The second page holds the last three values plus one other control in the first slot at
        // 5,5. btnNext is null because no page follows.
        Assert.Equal(new[] { "9", "10", "11" }, page.Where(c => c.GetType() == typeof(Label)).Select(c => c.Text));
        Assert.Equal(new Point(5, 5), page.Single(c => c.GetType() != typeof(Label)).Location);
        Assert.Null(helper.btnNext);
    }
}
