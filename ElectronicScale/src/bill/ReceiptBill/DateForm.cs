/*
 * Date picker dialog: setting Item moves the single-day calendar to the given year, month and day,
 * and SelectValue returns the selected day after OK or Enter.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace 电子秤.bill.ReceiptBill
{
    /// <summary>
    /// 选择日期: Item 传入 year/month/day, SelectValue 返回选中的日期
    /// </summary>
    public class DateForm : Form
    {
        private MonthCalendar calendar;
        private Button btnOK;
        private Button btnCancel;
        private JObject _item;

        public DateForm()
        {
            InitializeComponent();
        }

        public JObject Item
        {
            get { return _item; }
            set
            {
                _item = value;
                // Each part is parsed as an integer; an impossible date such as month 13 makes the
                // DateTime constructor throw.
                calendar.SetDate(new DateTime(int.Parse(value["year"].ToString()), int.Parse(value["month"].ToString()), int.Parse(value["day"].ToString())));
            }
        }

        public DateTime SelectValue
        {
            get { return calendar.SelectionStart; }
        }

        private void InitializeComponent()
        {
            this.calendar = new MonthCalendar();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.calendar.Location = new System.Drawing.Point(10, 10);
            this.calendar.MaxSelectionCount = 1;
            this.btnOK.Text = "确定";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(10, 190);
            this.btnCancel.Text = "取消";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(110, 190);
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(260, 225);
            this.Controls.Add(this.calendar);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "选择日期";
        }
    }
}
