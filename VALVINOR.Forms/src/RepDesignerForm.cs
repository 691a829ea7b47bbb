/*
 * Modal editor for a report's layout text. OpenReport copies the report's LayoutStr into the text
 * box, and closing keeps the edited text only when the form closed with OK, so callers read
 * LayoutStr after ShowDialog returns.
 */
using System.Windows.Forms;

namespace VALVINOR.Forms
{
    /// <summary>
    /// 打印格式设计: 编辑报表的格式文本; 取消时 LayoutStr 为空
    /// </summary>
    public class RepDesignerForm : Form
    {
        private readonly TextBox txtLayout = new TextBox();
        private string _layoutStr = string.Empty;

        public RepDesignerForm()
        {
            Text = "打印格式设计";
            Width = 640;
            Height = 480;
            txtLayout.Multiline = true;
            txtLayout.ScrollBars = ScrollBars.Both;
            txtLayout.Dock = DockStyle.Fill;
            Button btnOK = new Button { Text = "保存", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            Button btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            buttons.Controls.Add(btnOK);
            buttons.Controls.Add(btnCancel);
            // Docking is laid out from the last-added control back, so the bottom panel claims its
            // strip before the text box fills the rest; swapping these two adds would let the text
            // box cover the panel.
            Controls.Add(txtLayout);
            Controls.Add(buttons);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        public void OpenReport(BRReport report)
        {
            txtLayout.Text = report.LayoutStr;
        }

        /// <summary>
        /// 编辑后的格式; 取消时为空
        /// </summary>
        public string LayoutStr
        {
            get { return _layoutStr; }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Any close other than the OK button or Enter leaves DialogResult not OK, and the text
            // is then dropped.
            _layoutStr = DialogResult == DialogResult.OK ? txtLayout.Text : string.Empty;
            base.OnFormClosed(e);
        }
    }
}
