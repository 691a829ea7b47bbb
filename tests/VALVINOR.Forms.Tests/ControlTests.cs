/*
 * Drives the lookup controls, the field binding and the button border painter inside shown forms
 * by typing text, pressing keys and reading back values, display text and grid contents. The
 * lookup tests check how typed text filters the list, how a picked row sets the value and the
 * formatted text, and how the list keeps or gives up focus. LookupSysPagesThroughTheBusinessObject
 * builds its own F_Goods table and pages through it with GoodsPager. The Binding test moves values
 * in both directions between controls and a DataTable row, including nulls and type changes.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VALVINOR.BAL;
using VALVINOR.Data;
using VALVINOR.Forms;
using VALVINOR.Forms.Controls;
using Xunit;

/// <summary>
/// The head and item handlers both point at F_Goods keyed by ID, so LookupSys can use this object
/// as its PageHelper over that one table.
/// </summary>
public class GoodsPager : HandlerTwoAction
{
    protected override TableHandler CreateTableHandler() { return new TableHandler("F_Goods", "ID", DBHelper.Default); }
    protected override TableHandler CreateItemHandler() { return new TableHandler("F_Goods", "ID", DBHelper.Default); }
    protected override string GetItemRefField() { return "ID"; }
}

public class ControlTests
{
    [Fact]
    public void GridColumnShowsDisplayTextAndClonesItsSettings()
    {
        DataGridViewLookupEditColumn column = new DataGridViewLookupEditColumn
        {
            Name = "Goods", ValueMember = "ID", DisplayMembers = "Code,Name", Separator = '-', FilterColumns = "Name",
            DropdownColumnWidths = "50,90", DataSource = Ui.Goods(),
        };
        DataGridView grid = new DataGridView { AllowUserToAddRows = false, Width = 300 };
        grid.Columns.Add(column);
        using (Form form = Ui.Show(grid))
        {
            grid.Rows.Add(new object[] { 2 });
            grid.Rows.Add(new object[] { 3 });
            // DisplayMembers joins Code and Name with the Separator, here a hyphen; the next test
            // leaves the default and gets a vertical bar.
            Assert.Equal("A02-香蕉", grid.Rows[0].Cells[0].FormattedValue);
            Assert.Equal("B01-苹果汁", grid.Rows[1].Cells[0].FormattedValue);
            Assert.Equal("苹果汁", column.GetFiledByValue("Name", 3));
        }
        DataGridViewLookupEditColumn clone = (DataGridViewLookupEditColumn)column.Clone();
        Assert.Equal(new object[] { "ID", "Code,Name", '-', "Name", "50,90", column.DataSource },
            new object[] { clone.ValueMember, clone.DisplayMembers, clone.Separator, clone.FilterColumns, clone.DropdownColumnWidths, clone.DataSource });
        // The cell template must be the lookup cell type; any other cell is refused with
        // InvalidCastException.
        Assert.Throws<InvalidCastException>(() => column.CellTemplate = new DataGridViewCheckBoxCell());
    }

    [Fact]
    public void GridCellEditsWithItsLookupAndKeepsThePickedValue()
    {
        DataGridViewLookupEditColumn column = new DataGridViewLookupEditColumn { ValueMember = "ID", DisplayMembers = "Code,Name", DataSource = Ui.Goods() };
        DataGridView grid = new DataGridView { AllowUserToAddRows = false, Width = 300 };
        grid.Columns.Add(column);
        using (Form form = Ui.Show(grid))
        {
            grid.Rows.Add(new object[] { 1 });
            grid.CurrentCell = grid.Rows[0].Cells[0];
            Assert.True(grid.BeginEdit(true));
            DataGridViewLookupEditControl edit = Assert.IsType<DataGridViewLookupEditControl>(grid.EditingControl);
            Assert.Equal(1, edit.EditValue);
            edit.Text = "苹果";
            Ui.Pump();
            Ui.Press(edit, Keys.Down);
            // 0x100 is WM_KEYDOWN; the test expects PreProcessMessage not to consume Return, so
            // the key is then delivered to the control.
            Message enter = Message.Create(edit.Handle, 0x100, (IntPtr)Keys.Return, IntPtr.Zero);
            Assert.False(edit.PreProcessMessage(ref enter));
            Ui.Press(edit, Keys.Return);
            Assert.True(grid.EndEdit());
            // Typing filters the list to the two rows containing the text, and Down moves to the
            // second row, so Return stores value 3.
            Assert.Equal(3, grid.Rows[0].Cells[0].Value);
            Assert.Equal("B01|苹果汁", grid.Rows[0].Cells[0].FormattedValue);
        }
    }

    [Fact]
    public void LookupSysPagesThroughTheBusinessObject()
    {
        DBHelper db = DBHelper.Default;
        db.ExecuteNonQuery("drop table if exists F_Goods");
        db.ExecuteNonQuery("create table F_Goods ([ID] int primary key, [Code] varchar(10), [Name] varchar(20))");
        // Even IDs get one name prefix and odd IDs the other, giving 15 of each among the 30 rows.
        for (int i = 1; i <= 30; i++)
            db.ExecuteNonQuery("insert into F_Goods values (" + i + ",'C" + i.ToString("00") + "','" + (i % 2 == 0 ? "苹果" : "梨") + i + "')");
        LookupSys edit = new LookupSys
        {
            PageHelper = new GoodsPager(), ValueMember = "ID", DisplayMembers = "Code,Name", OrderBy = "Code",
            FilterStr = "[Name] like '%{0}%'",
        };
        using (Form form = Ui.Show(new TextBox(), edit))
        {
            edit.Text = "梨";
            Ui.Pump();
            DataGridView grid = Ui.Get<DataGridView>(edit, "dataGridView");
            Assert.Equal(15, grid.Rows.Count);
            edit.Text = "";
            Ui.Pump();
            // An empty filter matches all 30 rows, but only 20 are expected in the grid, one page.
            Assert.Equal(20, grid.Rows.Count);

            edit.Text = "苹果2";
            Ui.Pump();
            // The filter matches IDs 2, 20, 22, 24, 26 and 28; ordered by Code, C02 comes first.
            Assert.Equal("C02", grid.Rows[0].Cells[0].Value);
            edit.ClosePopup();
            // Closing the list takes its current row, which sets the value and the joined text.
            Assert.Equal(2, edit.EditValue);
            Assert.Equal("C02|苹果2", edit.Text);
            edit.Focus();
            Ui.Press(edit, Keys.Return);
            edit.Text += "x"; // a key typed after the list closed opens it again
            Ui.Pump();
            Assert.True(edit.Focused);
            Assert.Equal("C02|苹果2x", edit.Text);
            // Editing the text after a pick clears the value until a row is taken again.
            Assert.Null(edit.EditValue);

            edit.CancelPopup();
            edit.EditValue = 7;
            Assert.False(edit.IsPopupOpen);
            // Setting EditValue fills the text and SelectedRow without opening the list.
            Assert.Equal("C07|梨7", edit.Text);
            Assert.Equal("梨7", edit.SelectedRow["Name"]);
            Assert.True(edit.Focused);
            Ui.Type(edit, "xy"); // the first key opens the list, the second is added after it
            Assert.Equal("C07|梨7xy", edit.Text);
        }
    }

    [Fact]
    public void TDLookUpEditFiltersManyFieldsAndFormatsItsText()
    {
        DataTable goods = Ui.Goods();
        // The computed Label column joins Code and Name with a space and serves as FormatMember,
        // so the text shows it instead of the Name.
        goods.Columns.Add("Label", typeof(string), "Code + ' ' + Name");
        TDLookUpEdit edit = new TDLookUpEdit();
        edit.Properties.ValueMember = "ID";
        edit.Properties.DisplayMember = "Name";
        edit.Properties.FilterMembers = "Code,Name";
        edit.Properties.FormatMember = "Label";
        edit.Properties.DataSource = goods;
        Assert.Equal(5, edit.Properties.DropDownRows);
        using (Form form = Ui.Show(edit))
        {
            edit.EditValue = 2;
            Assert.Equal("A02 香蕉", edit.Text);
            Assert.Equal("香蕉", edit.GetCurrentRow()["Name"]);

            edit.Text = "B0";
            Ui.Pump();
            Assert.True(edit.PopupForm.Visible);
            // FilterMembers covers Code and Name, so B0 matches one row by code and the next text
            // matches two rows by name, with the first row selected each time.
            Assert.Equal(1, edit.Properties.DataAdapter.ItemCount);
            Assert.Equal(0, edit.PopupForm.SelectedIndex);
            edit.Text = "苹果";
            Ui.Pump();
            Assert.Equal(2, edit.Properties.DataAdapter.ItemCount);
            Assert.Equal(0, edit.PopupForm.SelectedIndex);
            Ui.Press(edit, Keys.Enter);
            // Enter takes the selected first row, ID 1, and its formatted label becomes the
            // selected text.
            Assert.Equal(1, edit.EditValue);
            Assert.Equal("A01 苹果", edit.Text);
            Assert.Equal("A01 苹果", edit.SelectedText);
        }
    }

    [Fact]
    public void TDLookUpEditKeepsTheKeyboardWhileItsListIsOpen()
    {
        TDLookUpEdit edit = new TDLookUpEdit();
        edit.Properties.ValueMember = "ID";
        edit.Properties.DisplayMember = "Name";
        edit.Properties.FilterMembers = "Code,Name";
        edit.Properties.DataSource = Ui.Goods();
        using (Form form = Ui.Show(edit, new TextBox()))
        {
            edit.EditValue = 1;
            edit.Text = "A0";
            Ui.Pump();
            Assert.True(edit.PopupForm.Visible);
            Assert.True(edit.Focused);
            ListBox list = Ui.Get<ListBox>(edit.PopupForm, "_list");
            // The list is sized to show exactly DropDownRows items.
            Assert.Equal(edit.Properties.DropDownRows, list.ClientSize.Height / list.ItemHeight);
            Ui.Press(edit, Keys.Escape);
            Assert.False(edit.PopupForm.Visible);
            // Escape closes the list and restores the text of the current value; with no
            // FormatMember, that text is the DisplayMember of ID 1.
            Assert.Equal("苹果", edit.Text);
        }
    }

    private class Record
    {
        public string Name { get; set; }
    }

    [Fact]
    public void BindingWritesAndReadsWithConversionsAndNulls()
    {
        DataTable t = new DataTable();
        t.Columns.Add("Qty", typeof(decimal));
        t.Columns.Add("Memo", typeof(string));
        t.Rows.Add(5m, DBNull.Value);
        BindingSource source = new BindingSource { DataSource = t };
        NumericUpDown qty = new NumericUpDown();
        TextBox memo = new TextBox();
        // The field name is given in lower case, so the test expects field lookup to ignore case.
        VALVINOR.Forms.Binding qtyBinding = new VALVINOR.Forms.Binding(qty, "Value", source.CurrencyManager, "qty");
        VALVINOR.Forms.Binding memoBinding = new VALVINOR.Forms.Binding(memo, "Text", source.CurrencyManager, "Memo");
        object rec = source.Current;

        qtyBinding.WriteValue(rec);
        memoBinding.WriteValue(rec);
        Assert.Equal(5m, qty.Value);
        // A DBNull memo is written as empty text, and reading the same values back does not count
        // as a change.
        Assert.Equal("", memo.Text);
        Assert.False(memoBinding.GetValueChanged(rec));
        Assert.False(qtyBinding.GetValueChanged(rec));

        qty.Value = 7;
        memo.Text = "加急";
        Assert.True(qtyBinding.GetValueChanged(rec));
        Assert.True(memoBinding.GetValueChanged(rec));
        qtyBinding.ReadValue(rec);
        memoBinding.ReadValue(rec);
        Assert.Equal(7m, t.Rows[0]["Qty"]);
        Assert.Equal("加急", t.Rows[0]["Memo"]);

        TextBox qtyText = new TextBox();
        VALVINOR.Forms.Binding qtyTextBinding = new VALVINOR.Forms.Binding(qtyText, "Text", source.CurrencyManager, "Qty");
        qtyTextBinding.WriteValue(rec);
        Assert.False(qtyTextBinding.GetValueChanged(rec));
        qtyText.Text = "";
        qtyTextBinding.ReadValue(rec);
        // Empty text read into a decimal field becomes DBNull, and DBNull written to a
        // NumericUpDown becomes 0.
        Assert.Equal(DBNull.Value, t.Rows[0]["Qty"]);

        t.Rows[0]["Qty"] = DBNull.Value;
        qtyBinding.WriteValue(rec);
        Assert.Equal(0m, qty.Value);

        // An unknown control property or data field is rejected when the Binding is built.
        Assert.Throws<ApplicationException>(() => new VALVINOR.Forms.Binding(memo, "NoSuchProperty", source.CurrencyManager, "Memo"));
        Assert.Throws<ApplicationException>(() => new VALVINOR.Forms.Binding(memo, "Text", source.CurrencyManager, "NoSuchField"));
    }

    [Fact]
    public void ButtonImageHelperPaintsHoverAndFocusBorders()
    {
        Button button = new Button { Width = 80, Height = 30, Text = "OK" };
        Bitmap image = new Bitmap(10, 10);
        new ButtonImageHelper(button, image) { BorderColor = Color.Red };
        using (Form form = Ui.Show(button, new TextBox()))
        {
            // Samples the middle of the button's top edge, where the border is drawn.
            Func<Color> top = () =>
            {
                Bitmap shot = new Bitmap(button.Width, button.Height);
                button.DrawToBitmap(shot, new Rectangle(0, 0, button.Width, button.Height));
                return shot.GetPixel(button.Width / 2, 0);
            };
            form.Controls[1].Focus();
            Ui.Pump();
            // With the button neither hovered nor focused, the top edge shows the set BorderColor.
            Assert.Equal(Color.Red.ToArgb(), top().ToArgb());
            // OnMouseEnter is protected, so reflection calls it to simulate hover without moving
            // the mouse.
            typeof(Control).GetMethod("OnMouseEnter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
            Assert.Equal(ColorTranslator.FromHtml("#C6A300").ToArgb(), top().ToArgb());
            typeof(Control).GetMethod("OnMouseLeave", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
            button.Focus();
            Ui.Pump();
            Assert.Equal(ColorTranslator.FromHtml("#338FCC").ToArgb(), top().ToArgb());
        }
    }
}
