/*
 * Dialog for one new detail line: the caller sets Item to a material, the user types quantity,
 * price and memo, and OK puts a new object combining both into SelectValue. Cancel closes without
 * setting SelectValue, which then stays null.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace 电子秤.bill.ReceiptBill
{
    /// <summary>
    /// 填写新增明细: Item 传入物料及其库存、单价; SelectValue 返回数量、单价、金额和备注
    /// </summary>
    public class AddListForm : Form
    {
        private Label lblMaterial;
        private Label lblStock;
        private TextBox txtAmount;
        private TextBox txtPrice;
        private TextBox txtMemo;
        private Button btnOK;
        private Button btnCancel;
        private JObject _item;
        private JObject _selectValue;

        public AddListForm()
        {
            InitializeComponent();
        }

        public JObject Item
        {
            get { return _item; }
            // btnOK_Click copies fields from _item, so Item must be set before the dialog is
            // confirmed; the price box starts with sto_price.
            set
            {
                _item = value;
                lblMaterial.Text = string.Format("物料：{0}（{1}）", value["name"], value["unit"]);
                lblStock.Text = string.Format("库存：{0}", value["sto_amount"]);
                txtPrice.Text = string.Format("{0}", value["sto_price"]);
            }
        }

        public JObject SelectValue
        {
            get { return _selectValue; }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            decimal amount, price;
            // Quantity must be positive; a price of zero is accepted.
            if (!decimal.TryParse(txtAmount.Text, out amount) || amount <= 0)
            {
                MessageBox.Show("请输入正确的数量");
                return;
            }
            if (!decimal.TryParse(txtPrice.Text, out price) || price < 0)
            {
                MessageBox.Show("请输入正确的单价");
                return;
            }
            // Money rounds to two places: 2.5 × 3.333 = 8.3325 → 8.33.
            decimal money = decimal.Round(amount * price, 2);
            JObject value = new JObject();
            value["amount"] = amount;
            // price, sto_price and pay_price all take the typed price, and money and pay_money the
            // same rounded total.
            value["sto_amount"] = _item["sto_amount"];
            value["sto_price"] = price;
            value["sto_unit"] = _item["unit"];
            value["price"] = price;
            value["unit"] = _item["unit"];
            value["pay_price"] = price;
            value["pay_money"] = money;
            value["money"] = money;
            value["memo"] = txtMemo.Text;
            value["type_name"] = _item["type_name"];
            value["id"] = _item["id"];
            value["name"] = _item["name"];
            value["no"] = _item["no"];
            _selectValue = value;
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.lblMaterial = new Label { Location = new System.Drawing.Point(10, 10), AutoSize = true };
            this.lblStock = new Label { Location = new System.Drawing.Point(10, 35), AutoSize = true };
            this.txtAmount = new TextBox { Location = new System.Drawing.Point(80, 60), Width = 150 };
            this.txtPrice = new TextBox { Location = new System.Drawing.Point(80, 90), Width = 150 };
            this.txtMemo = new TextBox { Location = new System.Drawing.Point(80, 120), Width = 150 };
            this.btnOK = new Button { Text = "确定", Location = new System.Drawing.Point(80, 155) };
            this.btnCancel = new Button { Text = "取消", Location = new System.Drawing.Point(170, 155), DialogResult = DialogResult.Cancel };
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(260, 190);
            this.Controls.AddRange(new Control[] {
                this.lblMaterial, this.lblStock,
                new Label { Text = "数量", Location = new System.Drawing.Point(10, 63), AutoSize = true }, this.txtAmount,
                new Label { Text = "单价", Location = new System.Drawing.Point(10, 93), AutoSize = true }, this.txtPrice,
                new Label { Text = "备注", Location = new System.Drawing.Point(10, 123), AutoSize = true }, this.txtMemo,
                this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "添加明细";
        }
    }
}
