/*
 * Checks that a layout saved in the report designer is stored and then used by later reports.
 * AnswerDesigner starts a timer before ShowReportSetting runs, so its ticks can find the open
 * RepDesignerForm, check that it holds some markup, and either save new text with OK or cancel.
 */
using System.Linq;
using System.Windows.Forms;
using VALVINOR.BAL;
using VALVINOR.Data;
using VALVINOR.Forms;
using Xunit;

public class ReportTests
{
    public ReportTests()
    {
        // xUnit builds a new instance for each test, so every test starts with no stored layouts
        // and with Connfigs reset.
        DBHelper.Default.ExecuteNonQuery("delete from Sys_BRConfig");
        BRConfigEx.Connfigs = null;
    }

    private static RepDesignerForm designer;

    /// <summary>Answers the layout editor once it is open: writes the text and saves, or cancels.</summary>
    private static void AnswerDesigner(string layout)
    {
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            RepDesignerForm form = Application.OpenForms.OfType<RepDesignerForm>().FirstOrDefault();
            // Ticks keep polling every 50 ms until the editor is open.
            if (form == null) return;
            timer.Stop();
            designer = form;
            TextBox text = form.Controls.OfType<TextBox>().Single();
            Assert.Contains("<", text.Text);
            if (layout == null)
                form.DialogResult = DialogResult.Cancel;
            else
            {
                text.Text = layout;
                form.DialogResult = DialogResult.OK;
            }
        };
        timer.Start();
    }

    [Fact]
    public void LayoutsAreStoredInSettingsAndLoadedIntoReports()
    {
        object data = new object();
        BRReport fresh = BRReport.CreateReport("送货单", data);
        Assert.Same(data, fresh.DataSource);
        // With no stored layout, a report gets this bare default.
        Assert.Equal("<XtraReport />", fresh.LayoutStr);

        AnswerDesigner("<XtraReport Name=\"送货单\" />");
        BRReport.ShowReportSetting("送货单", data);
        Assert.Equal("<XtraReport Name=\"送货单\" />", BRConfigEx.GetConfig("送货单"));
        Assert.True(designer.IsDisposed);
        Assert.Equal("<XtraReport Name=\"送货单\" />", BRReport.CreateReport("送货单", data).LayoutStr);

        AnswerDesigner(null);
        BRReport.ShowReportSetting("送货单", data);
        // Cancel keeps the layout saved earlier.
        Assert.Equal("<XtraReport Name=\"送货单\" />", BRConfigEx.GetConfig("送货单"));
    }
}
