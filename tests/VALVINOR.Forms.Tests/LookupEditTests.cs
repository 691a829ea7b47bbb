/*
 * Tests LookupEdit, whose text shows Code and Name joined by a bar and whose popup grid lists the
 * rows that match typed text. Keys drive the popup: typing opens it, Down and Return take a row,
 * Escape cancels and F4 toggles it. A select form supplies a value only when its dialog returns
 * OK. Column widths that are not numbers are refused, and SQL characters are removed from the
 * filter text before use.
 */
using System.Data;
using System.Linq;
using System.Windows.Forms;
using VALVINOR.Forms;
using Xunit;

public class LookupEditTests
{
    private static LookupEdit NewEdit()
    {
        return new LookupEdit
        {
            ValueMember = "ID",
            DisplayMembers = "Code,Name",
            DropdownDisplayFields = "Code,Name",
            DataSource = Ui.Goods(),
        };
    }

    private static string[] PopupCodes(LookupEdit edit)
    {
        DataGridView grid = Ui.Get<DataGridView>(edit, "dataGridView");
        // Lists the first cell of each popup row, which holds Code.
        return grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray();
    }

    [Fact]
    public void TypedTextFiltersAndEnterTakesTheRow()
    {
        LookupEdit edit = NewEdit();
        using (Form form = Ui.Show(edit, new TextBox()))
        {
            edit.EditValue = 2;
            Assert.Equal("A02|香蕉", edit.Text);

            edit.Text = "苹果";
            Ui.Pump();
            Assert.True(edit.IsPopupOpen);
            Assert.Equal(new[] { "A01", "B01" }, PopupCodes(edit));
            Ui.Press(edit, Keys.Down);
            Ui.Press(edit, Keys.Return);
            Assert.False(edit.IsPopupOpen);
            Assert.Equal(3, edit.EditValue);
            Assert.Equal("B01|苹果汁", edit.Text);
            // After a row is taken, the grid is back to all three rows.
            Assert.Equal(3, PopupCodes(edit).Length);
        }
        // An edit that is never shown must still dispose without error.
        new LookupEdit { DataSource = Ui.Goods(), DisplayMembers = "Name" }.Dispose();
    }

    [Fact]
    public void EscapeCancelsAndF4Toggles()
    {
        LookupEdit edit = NewEdit();
        using (Form form = Ui.Show(edit))
        {
            edit.EditValue = 1;
            Ui.Press(edit, Keys.F4);
            Assert.True(edit.IsPopupOpen);
            Ui.Press(edit, Keys.F4);
            Assert.False(edit.IsPopupOpen);

            edit.Text = "香";
            Ui.Pump();
            Assert.True(edit.IsPopupOpen);
            Assert.True(Ui.OnScreen(Ui.Get<Form>(edit, "PopupForm")));
            Ui.Press(edit, Keys.Escape);
            Assert.False(edit.IsPopupOpen);
            // Escape keeps the value that was set before typing.
            Assert.Equal(1, edit.EditValue);
        }
    }

    private class PickSecond : ISelectForm
    {
        public DialogResult Result;
        public DialogResult ShowDialog(IWin32Window owner) { return Result; }
        /// <summary>
        /// Always returns 2, so only the dialog result decides whether the edit takes it.
        /// </summary>
        public object SelectValue { get { return 2; } }
    }

    [Fact]
    public void SelectFormValueIsTakenOnOK()
    {
        LookupEdit edit = NewEdit();
        PickSecond select = new PickSecond { Result = DialogResult.Cancel };
        edit.SelectForm = select;
        using (Form form = Ui.Show(edit))
        {
            Button button = edit.Controls.OfType<Button>().Single();
            button.PerformClick();
            Assert.Null(edit.EditValue);
            select.Result = DialogResult.OK;
            button.PerformClick();
            Assert.Equal(2, edit.EditValue);
            Assert.Equal("A02|香蕉", edit.Text);
        }
    }

    [Fact]
    public void ColumnWidthsMustBeNumbersAndSqlCharactersAreStripped()
    {
        LookupEdit edit = NewEdit();
        // A width that is not a number is refused with the message checked here.
        Assert.Equal("宽度必须是数字！", Assert.ThrowsAny<System.Exception>(() => edit.DropdownColumnWidths = "60,wide").Message);
        edit.DropdownColumnWidths = "60,80";
        edit.UpdateGridView();
        Assert.Equal(80, Ui.Get<DataGridView>(edit, "dataGridView").Columns[1].Width);
        using (Form form = Ui.Show(edit))
        {
            edit.Text = "'A0%1;";
            Ui.Pump();
            // The quote, percent sign and semicolon are removed, leaving A01 as the filter, which
            // matches one row.
            Assert.Equal(new[] { "A01" }, PopupCodes(edit));
        }
    }
}
