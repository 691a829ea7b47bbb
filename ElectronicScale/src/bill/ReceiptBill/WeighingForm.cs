/*
 * Records the quantity for one delivery detail: setting Item chooses scale mode, where a 500 ms
 * timer keeps showing the scale reading converted by ToUnit, or hand-entry mode. OK writes amount,
 * money and memo into the caller's own JObject, saves it through DeliveryBill.saveItem and closes
 * with OK.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using 电子秤.Utils;

namespace 电子秤.bill.ReceiptBill
{
    /// <summary>
    /// 称重: 读取电子秤的重量并换算成明细的单位; weightType 为"无需称重"时手工输入数量.
    /// 确定后明细记下数量、金额和"已过称"并保存
    /// </summary>
    public class WeighingForm : Form
    {
        private Label lblMaterial;
        private Label lblWeight;
        private TextBox txtAmount;
        private Button btnOK;
        private Button btnCancel;
        private Timer timer1;
        private JObject _item;

        public WeighingForm()
        {
            InitializeComponent();
        }

        public JObject Item
        {
            get { return _item; }
            set
            {
                _item = value;
                lblMaterial.Text = string.Format("{0}（{1}）", value["material_name"], value["unit"]);
                // Only the exact weightType "无需称重" shows the text box; any other value shows the
                // live weight and starts the timer.
                bool byHand = string.Format("{0}", value["weightType"]) == "无需称重";
                txtAmount.Visible = byHand;
                lblWeight.Visible = !byHand;
                timer1.Enabled = !byHand;
                ShowWeight();
            }
        }

        /// <summary>
        /// 把公斤换算成单位: 斤 ×2, 公斤/KG/kg/千克 ×1, 克/g ×1000
        /// </summary>
        public static decimal ToUnit(decimal kilograms, string unit)
        {
            // Example: 1.25 gives 2.5 for 斤 and 1250 for 克 or g; any other unit returns the value
            // unchanged.
            switch (unit)
            {
                case "斤":
                    return kilograms * 2;
                case "克":
                case "g":
                    return kilograms * 1000;
                default:
                    return kilograms;
            }
        }

        private decimal CurrentAmount()
        {
            return ToUnit(NorvoNexScales.EB_GetWeight(), string.Format("{0}", _item["unit"]));
        }

        private void ShowWeight()
        {
            // 0.### shows at most three decimals, e.g. 2.5 斤 or 1250 克.
            lblWeight.Text = string.Format("{0:0.###} {1}", CurrentAmount(), _item["unit"]);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            decimal amount;
            // A typed amount may be zero, but a scale reading must be positive.
            if (txtAmount.Visible)
            {
                if (!decimal.TryParse(txtAmount.Text, out amount) || amount < 0)
                {
                    MessageBox.Show("请输入正确的数量");
                    return;
                }
            }
            else
            {
                amount = CurrentAmount();
                if (amount <= 0)
                {
                    MessageBox.Show("请将物料放上电子秤");
                    return;
                }
            }
            try
            {
                _item["amount"] = amount;
                // Money is amount × price rounded to two places: 2.5 × 7.99 = 19.975 → 19.98.
                _item["money"] = decimal.Round(amount * _item.Value<decimal>("price"), 2);
                _item["memo"] = "已过称";
                // OK is set only after saveItem succeeds; on failure the item keeps the new
                // amount, money and memo and the form stays open.
                new 电子秤.bal.DeliveryBill().saveItem(_item);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            ShowWeight();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stops the polling so no tick reads the scale after the form closes.
            timer1.Enabled = false;
            base.OnFormClosed(e);
        }

        private void InitializeComponent()
        {
            this.lblMaterial = new Label { Location = new System.Drawing.Point(10, 10), AutoSize = true, Font = new System.Drawing.Font("宋体", 15F) };
            this.lblWeight = new Label { Location = new System.Drawing.Point(10, 50), AutoSize = true, Font = new System.Drawing.Font("宋体", 26F, System.Drawing.FontStyle.Bold) };
            this.txtAmount = new TextBox { Location = new System.Drawing.Point(10, 55), Width = 200, Font = new System.Drawing.Font("宋体", 15F) };
            this.btnOK = new Button { Text = "确定", Location = new System.Drawing.Point(10, 110), Size = new System.Drawing.Size(100, 35) };
            this.btnCancel = new Button { Text = "取消", Location = new System.Drawing.Point(130, 110), Size = new System.Drawing.Size(100, 35), DialogResult = DialogResult.Cancel };
            this.timer1 = new Timer { Interval = 500 };
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(320, 160);
            this.Controls.AddRange(new Control[] { this.lblMaterial, this.lblWeight, this.txtAmount, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "称重";
        }
    }
}
