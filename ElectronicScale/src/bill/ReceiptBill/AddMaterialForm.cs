/*
 * Material picker: the constructor loads the current account book's materials once, LoadList
 * rebuilds the rows from that cached array on each filter keystroke, and SelectValue returns the
 * material stored in the selected row's Tag. OK or a double-click closes with OK only when a row
 * is selected; the type button shows the distinct type names.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace 电子秤.bill.ReceiptBill
{
    /// <summary>
    /// 选择物料: 列出当前账套的物料, SelectValue 返回选中的物料
    /// </summary>
    public class AddMaterialForm : Form
    {
        private TextBox txtFilter;
        private ListView listMaterial;
        private Button btnType;
        private Button btnOK;
        private Button btnCancel;
        private JArray materials = new JArray();

        public AddMaterialForm()
        {
            InitializeComponent();
            try
            {
                // A failed load is reported and leaves the empty array; a null result also becomes
                // empty.
                materials = new 电子秤.bll.Material().GetMaterials() ?? new JArray();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            LoadList();
        }

        public JObject SelectValue
        {
            get
            {
                return listMaterial.SelectedItems.Count == 0 ? null : (JObject)listMaterial.SelectedItems[0].Tag;
            }
        }

        private void LoadList()
        {
            listMaterial.BeginUpdate();
            listMaterial.Items.Clear();
            foreach (JObject mat in materials)
            {
                string name = string.Format("{0}", mat["name"]);
                // A row stays when the filter is empty or is a case-sensitive substring of its
                // name or number.
                if (txtFilter.Text != "" && name.IndexOf(txtFilter.Text) < 0 && string.Format("{0}", mat["no"]).IndexOf(txtFilter.Text) < 0)
                    continue;
                ListViewItem lvi = new ListViewItem(new string[] { string.Format("{0}", mat["no"]), name, string.Format("{0}", mat["type_name"]), string.Format("{0}", mat["unit"]) });
                // Tag keeps the material object itself, which SelectValue hands back.
                lvi.Tag = mat;
                listMaterial.Items.Add(lvi);
            }
            listMaterial.EndUpdate();
        }

        private void txtFilter_TextChanged(object sender, EventArgs e)
        {
            LoadList();
        }

        private void btnType_Click(object sender, EventArgs e)
        {
            using TypeForm form = new TypeForm();
            // One entry per distinct type_name: types A, B, A give [{type_name:A},{type_name:B}].
            form.Item = new JArray(materials.Select(m => string.Format("{0}", m["type_name"])).Distinct().Select(t => new JObject { { "type_name", t } }));
            form.ShowDialog(this);
        }

        /// <summary>
        /// The list's DoubleClick is wired to this handler too.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (SelectValue == null)
            {
                MessageBox.Show("请选择物料");
                return;
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.txtFilter = new TextBox();
            this.listMaterial = new ListView();
            this.btnType = new Button();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.txtFilter.Location = new System.Drawing.Point(10, 10);
            this.txtFilter.Width = 250;
            this.txtFilter.TextChanged += new EventHandler(this.txtFilter_TextChanged);
            this.listMaterial.Location = new System.Drawing.Point(10, 40);
            this.listMaterial.Size = new System.Drawing.Size(460, 300);
            this.listMaterial.View = View.Details;
            this.listMaterial.FullRowSelect = true;
            this.listMaterial.MultiSelect = false;
            this.listMaterial.Columns.Add("编号", 80);
            this.listMaterial.Columns.Add("名称", 160);
            this.listMaterial.Columns.Add("分类", 120);
            this.listMaterial.Columns.Add("单位", 80);
            this.listMaterial.DoubleClick += new EventHandler(this.btnOK_Click);
            this.btnType.Text = "分类";
            this.btnType.Location = new System.Drawing.Point(270, 8);
            this.btnType.Click += new EventHandler(this.btnType_Click);
            this.btnOK.Text = "确定";
            this.btnOK.Location = new System.Drawing.Point(290, 350);
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.Text = "取消";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(380, 350);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(480, 385);
            this.Controls.AddRange(new Control[] { this.txtFilter, this.btnType, this.listMaterial, this.btnOK, this.btnCancel });
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "添加物料";
        }
    }
}
