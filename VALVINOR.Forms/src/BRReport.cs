/*
 * Gives a DevExpress report a layout that can be read and written as UTF-8 text, stored per report
 * name through BRConfigEx. CreateReport builds a report from the stored layout and a data source.
 * ShowReportSetting opens that report in a designer dialog and saves any layout the dialog
 * returns; on any exception it offers to clear the stored layout.
 */
using System.Text;
using DevExpress.XtraReports.UI;
using System.IO;
using System.Windows.Forms;

namespace VALVINOR.Forms
{
    /// <summary>
    /// BRReport
    /// </summary>
    public class BRReport : XtraReport
    {
        public string LayoutStr
        {
            get
            {
                // Saves the current layout into memory with SaveLayout, then decodes the buffered
                // bytes as UTF-8.
                MemoryStream stm = new MemoryStream();
                SaveLayout(stm);
                byte[] bytes = stm.ToArray();
                return Encoding.UTF8.GetString(bytes);
            }
            set
            {
                // Null or empty input is ignored, so the report keeps whatever layout it already
                // has.
                if (string.IsNullOrEmpty(value)) return;
                MemoryStream layoutStream = new MemoryStream();
                byte[] toBytes = Encoding.UTF8.GetBytes(value);
                layoutStream.Write(toBytes, 0, toBytes.Length);
                // Rewinding is required because the write leaves the position at the end, and
                // LoadLayout would read nothing.
                layoutStream.Position = 0;
                LoadLayout(layoutStream);
            }
        }
        public static BRReport CreateReport(string reportName, object dataSource)
        {
            BRReport report = new BRReport();
            // A null stored layout becomes "", which the setter skips, leaving the default layout.
            report.LayoutStr = VALVINOR.BAL.BRConfigEx.GetConfig(reportName) == null ? "" : VALVINOR.BAL.BRConfigEx.GetConfig(reportName);
            report.DataSource = dataSource;
            return report;
        }
        /// <summary>
        /// 显示打印格式设计
        /// </summary>
        /// <param name="reportName"></param>
        /// <param name="dataSource"></param>
        public static void ShowReportSetting(string reportName, object dataSource)
        {
            // Failures in layout loading or in the designer both reach the clear-layout prompt
            // below.
            try
            {
                BRReport report = new BRReport();
                //格式非空时,设置格式.
                if (!string.IsNullOrEmpty(VALVINOR.BAL.BRConfigEx.GetConfig(reportName)))
                    report.LayoutStr = VALVINOR.BAL.BRConfigEx.GetConfig(reportName);
                report.DataSource = dataSource;
                using RepDesignerForm frm = new RepDesignerForm();
                frm.OpenReport(report);
                frm.ShowDialog();
                // An empty layout from the designer leaves the stored configuration untouched.
                if (!string.IsNullOrEmpty(frm.LayoutStr))
                {
                    //保存编辑后的格式
                    VALVINOR.BAL.BRConfigEx.SetConfig(reportName, frm.LayoutStr);
                }
            }
            catch
            {
                //格式加载错误,是否清除格式
                if (System.Windows.Forms.MessageBox.Show("格式加载错误，请先删除格式后，重新设置或导入，立即删除?",
                    "提示",
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Exclamation) == DialogResult.OK)
                {
                    //清除格式
                    VALVINOR.BAL.BRConfigEx.SetConfig(reportName, "");
                }
            }

        }
    }
}
