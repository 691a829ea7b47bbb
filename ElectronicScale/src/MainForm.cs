/*
 * Drives the login-to-shop chain: a login saves the user, enterprise and a token to Config and
 * fills the account-book list. Selecting a book saves ab_id and loads the shops, and selecting a
 * shop saves house_id and enables the delivery button. The delivery and settings dialogs open
 * modally from here. At startup, a scale port recorded as open is reconnected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using 电子秤.Utils;

namespace 电子秤
{
    /// <summary>
    /// 主窗口: 登录物料管家, 选择账套和门店, 打开配送单和电子秤设置
    /// </summary>
    public class MainForm : Form
    {
        private TextBox txtAccount;
        private TextBox txtPwd;
        private Button btnLogin;
        private ComboBox cmbAccountBook;
        private ComboBox cmbShop;
        /// <summary>
        /// Starts disabled and is enabled only in cmbShop_SelectedIndexChanged, so the delivery
        /// list cannot open before a shop is chosen.
        /// </summary>
        private Button btnDelivery;
        private Button btnSetting;
        private Label lblUser;

        public MainForm()
        {
            InitializeComponent();
            new ButtonImageHelper(btnDelivery, Properties.Resources.空闲) { BorderColor = Color.SteelBlue };
            new ButtonImageHelper(btnSetting, Properties.Resources.空闲) { BorderColor = Color.SteelBlue };
            // string.Format turns a missing setting into an empty box instead of null.
            txtAccount.Text = string.Format("{0}", Config.GetConfig("UserPhone"));
            // 上次开启的电子秤端口在启动时重新连接, 连接不上就记为关闭
            if (string.Format("{0}", Config.GetConfig("portState")) == "开启"
                && !NorvoNexScales.EB_Connect(string.Format("{0}", Config.GetConfig("strPort")), Convert.ToInt32(Config.GetConfig("strBaudrate"))))
                Config.SetConfig("portState", "关闭");
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            // Only the account is trimmed; the password is sent exactly as typed.
            if (txtAccount.Text.Trim() == "" || txtPwd.Text == "")
            {
                MessageBox.Show("请输入账号和密码");
                return;
            }
            try
            {
                bal.Account account = new bal.Account();
                // If the reply has no object under val, user is null and the next lookup throws,
                // which the catch reports like any server error.
                JObject user = account.Login(txtAccount.Text.Trim(), txtPwd.Text)["val"] as JObject;
                string userId = string.Format("{0}", user["id"]);
                Config.SetConfig("UserId", userId);
                Config.SetConfig("UserName", string.Format("{0}", user["name"]));
                Config.SetConfig("UserPhone", string.Format("{0}", user["phone"]));
                Config.SetConfig("EnterpriseId", string.Format("{0}", user["enterprise_id"]));
                Config.SetConfig("EnterpriseName", string.Format("{0}", user["enterprise_name"]));
                // The token is built from the id saved just above and a fixed tag.
                Config.SetConfig("Token", account.CreateToken(userId, "dzc"));
                lblUser.Text = string.Format("用户：{0}  {1}", user["name"], user["enterprise_name"]);

                // Selecting the first book raises cmbAccountBook_SelectedIndexChanged, which fills
                // and selects the first shop, which in turn enables btnDelivery; one login runs
                // the whole chain.
                Fill(cmbAccountBook, account.GetAccountBook());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cmbAccountBook_SelectedIndexChanged(object sender, EventArgs e)
        {
            Choice book = cmbAccountBook.SelectedItem as Choice;
            // ab_id and Account are written before the shop list is requested.
            Config.SetConfig("ab_id", book.Id);
            Config.SetConfig("Account", book.Name);
            try
            {
                Fill(cmbShop, new bal.Account().GetAllShopes());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cmbShop_SelectedIndexChanged(object sender, EventArgs e)
        {
            Choice shop = cmbShop.SelectedItem as Choice;
            Config.SetConfig("house_id", shop.Id);
            Config.SetConfig("house_name", shop.Name);
            btnDelivery.Enabled = true;
        }

        /// <summary>
        /// 填充下拉框并选中第一项
        /// </summary>
        private static void Fill(ComboBox combo, JArray values)
        {
            combo.Items.Clear();
            foreach (JToken value in values)
                combo.Items.Add(new Choice(value));
            // Setting SelectedIndex raises the combo's handler, so filling also saves the first
            // item; an empty list selects nothing and leaves the previous choice in Config.
            if (combo.Items.Count > 0)
                combo.SelectedIndex = 0;
        }

        private void btnDelivery_Click(object sender, EventArgs e)
        {
            using (bill.DeliveryBill.DeliveryListForm form = new bill.DeliveryBill.DeliveryListForm())
                form.ShowDialog(this);
        }

        private void btnSetting_Click(object sender, EventArgs e)
        {
            using (settingForm form = new settingForm())
                form.ShowDialog(this);
        }

        /// <summary>
        /// 下拉框中的账套或门店
        /// </summary>
        private class Choice
        {
            public Choice(JToken value)
            {
                // A missing id or name becomes an empty string; ToString returns Name, which is
                // the text the combo shows.
                Id = string.Format("{0}", value["id"]);
                Name = string.Format("{0}", value["name"]);
            }
            public string Id { get; private set; }
            public string Name { get; private set; }
            public override string ToString() { return Name; }
        }

        /// <summary>
        /// AcceptButton makes Enter run the login, and DropDownList lets the user pick only listed
        /// items.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtAccount = new TextBox { Location = new Point(100, 20), Width = 200 };
            this.txtPwd = new TextBox { Location = new Point(100, 55), Width = 200, UseSystemPasswordChar = true };
            this.btnLogin = new Button { Text = "登录", Location = new Point(310, 53), Size = new Size(80, 26) };
            this.cmbAccountBook = new ComboBox { Location = new Point(100, 100), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
            this.cmbShop = new ComboBox { Location = new Point(100, 135), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
            this.lblUser = new Label { Location = new Point(20, 170), AutoSize = true };
            this.btnDelivery = new Button { Text = "配送单", Location = new Point(20, 200), Size = new Size(170, 60), Enabled = false };
            this.btnSetting = new Button { Text = "电子秤设置", Location = new Point(210, 200), Size = new Size(170, 60) };
            this.btnLogin.Click += new EventHandler(this.btnLogin_Click);
            this.cmbAccountBook.SelectedIndexChanged += new EventHandler(this.cmbAccountBook_SelectedIndexChanged);
            this.cmbShop.SelectedIndexChanged += new EventHandler(this.cmbShop_SelectedIndexChanged);
            this.btnDelivery.Click += new EventHandler(this.btnDelivery_Click);
            this.btnSetting.Click += new EventHandler(this.btnSetting_Click);
            this.AcceptButton = this.btnLogin;
            this.ClientSize = new Size(410, 280);
            this.Controls.AddRange(new Control[] {
                new Label { Text = "账号", Location = new Point(20, 23), AutoSize = true }, this.txtAccount,
                new Label { Text = "密码", Location = new Point(20, 58), AutoSize = true }, this.txtPwd, this.btnLogin,
                new Label { Text = "账套", Location = new Point(20, 103), AutoSize = true }, this.cmbAccountBook,
                new Label { Text = "门店", Location = new Point(20, 138), AutoSize = true }, this.cmbShop,
                this.lblUser, this.btnDelivery, this.btnSetting });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "电子秤";
        }
    }
}
