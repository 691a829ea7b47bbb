/*
 * Demo of the VALVINOR controls on one table, Demo_Goods. Main turns on runtime mode, creates and
 * seeds the table through DBHelper.Default, then shows ExampleForm. The form loads all goods once,
 * ordered by Code, and binds that DataTable to the grid and the name box through one
 * BindingSource. Each lookup control gets its own copy of the table. Saving writes the current row
 * back with ModifyRow.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using VALVINOR.BAL;
using VALVINOR.Data;
using VALVINOR.Forms;
using VALVINOR.Forms.Controls;

/// <summary>
/// A goods table through a HandlerTwoAction, shown with the controls of VALVINOR.Forms.
/// </summary>
public class GoodsBAL : HandlerTwoAction
{
    /// <summary>
    /// Both handlers use Demo_Goods keyed by ID, and IsAuto stays false, so an insert must supply
    /// ID itself.
    /// </summary>
    protected override TableHandler CreateTableHandler() { return new TableHandler("Demo_Goods", "ID", DBHelper.Default); }
    protected override TableHandler CreateItemHandler() { return new TableHandler("Demo_Goods", "ID", DBHelper.Default); }
    protected override string GetItemRefField() { return "ID"; }
}

public class ExampleForm : Form
{
    private readonly GoodsBAL goods = new GoodsBAL();
    private readonly BindingSource source = new BindingSource();
    private readonly TextBox txtName = new TextBox { Left = 320, Top = 10 };
    private VALVINOR.Forms.Binding nameBinding;

    public ExampleForm()
    {
        Text = "VALVINOR libraries example";
        Size = new Size(640, 420);
        DataTable table = (DataTable)goods.GetDataTable("", "Code");
        source.DataSource = table;

        // Each lookup filters the view of its own copy, so typing in one leaves the others as they are.
        LookupEdit lookup = new LookupEdit { Left = 10, Top = 10, Width = 200, ValueMember = "ID", DisplayMembers = "Code,Name", DataSource = table.Copy() };
        LookupSys paged = new LookupSys { Left = 10, Top = 40, Width = 200, PageHelper = goods, ValueMember = "ID", DisplayMembers = "Code,Name", OrderBy = "Code", FilterStr = "[Name] like '%{0}%'" };
        TDLookUpEdit tdLookup = new TDLookUpEdit { Left = 10, Top = 70, Width = 200 };
        tdLookup.Properties.ValueMember = "ID";
        tdLookup.Properties.DisplayMember = "Name";
        tdLookup.Properties.FilterMembers = "Code,Name";
        tdLookup.Properties.DataSource = table.Copy();

        DataGridView grid = new DataGridView { Left = 10, Top = 110, Width = 600, Height = 200, DataSource = source };
        grid.AutoGenerateColumns = false;
        grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Code", HeaderText = "编号" });
        grid.Columns.Add(new DataGridViewLookupEditColumn { DataPropertyName = "ID", HeaderText = "商品", Width = 200, ValueMember = "ID", DisplayMembers = "Code,Name", DataSource = table.Copy() });

        nameBinding = new VALVINOR.Forms.Binding(txtName, "Text", source.CurrencyManager, "Name");
        // Every change of the current row pushes the new row into the name binding; the call below
        // does the same for the first row, which raises no change.
        source.CurrentChanged += (s, e) => nameBinding.WriteValue(source.Current);
        nameBinding.WriteValue(source.Current);

        Button save = new Button { Left = 320, Top = 40, Width = 100, Height = 26, Text = "保存名称" };
        new ButtonImageHelper(save, new Bitmap(1, 1)) { BorderColor = Color.SteelBlue };
        save.Click += (s, e) =>
        {
            nameBinding.ReadValue(source.Current);
            DataRow row = ((DataRowView)source.Current).Row;
            // ModifyRow sends every non-key column of this row and matches the row by its ID, so
            // the grid's other columns are rewritten with their current values too.
            goods.Handler.ModifyRow(row, null);
        };
        Button layout = new Button { Left = 430, Top = 40, Width = 100, Height = 26, Text = "打印格式" };
        layout.Click += (s, e) => BRReport.ShowReportSetting("商品清单", table);

        Controls.AddRange(new Control[] { lookup, paged, tdLookup, grid, txtName, save, layout });
    }
}

public static class Program
{
    [STAThread]
    public static void Main()
    {
        // Set before any form is built: as GlobalClass states, controls do not open their
        // drop-downs while it is false.
        GlobalClass.RunTimeMode = true;
        DBHelper db = DBHelper.Default;
        db.ExecuteNonQuery("create table if not exists Demo_Goods ([ID] int primary key, [Code] varchar(10), [Name] varchar(20))");
        // The probe returns a row only when the table has data, so the three sample goods are
        // inserted into an empty table only, and the primary key on ID would reject a second copy.
        if (db.ExecuteScalar("select 1 from Demo_Goods") == null)
            db.ExecuteNonQuery("insert into Demo_Goods values (1,'A01','苹果'),(2,'A02','香蕉'),(3,'B01','苹果汁')");
        Application.EnableVisualStyles();
        Application.Run(new ExampleForm());
    }
}
