/*
 * Lists the delivery bills for one date and for the house_id held in Config, shows the chosen
 * bill's material lines as paged tiles, and lets the user weigh a line or add a new one. LoadData
 * fetches the bills for the picker's date into pageHelperBill, which builds one BillBtn per bill.
 * Clicking a bill runs CreateOne and SelectOne, which fetch the details into matList, set
 * bill_state and call LoadPage to hand one page of lines to pageHelperItem as ItemBtn tiles. All
 * the handlers share the fields bill, matList, bill_state, pageNO and pageCount. SelectOne reloads
 * the bill by id after a weighing dialog is cancelled or a line is added, and every date change
 * reloads the bill list and clears the detail area.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using 电子秤.Properties;
using Newtonsoft.Json.Linq;
using 电子秤.Utils;
using 电子秤.bal;
using 电子秤.bll;
using 电子秤.bill.ReceiptBill;
using System.ComponentModel;
namespace 电子秤.bill.DeliveryBill
{
    public class DeliveryListForm : Form
    {
        /// <summary>
        /// Full detail list of the open bill. Paging and filtering read from it, and SelectOne
        /// replaces it.
        /// </summary>
        JArray matList = new JArray();
        /// <summary>
        /// The open bill. Its id is used to reload it after weighing or adding, and its warehouse
        /// fields are used when adding materials.
        /// </summary>
        JObject bill = new JObject();
        /// <summary>
        /// Holds the audit_state text of the last bill read by SelectOne, and is empty before any
        /// bill is opened. Only SelectOne writes it, so a date change leaves the old value in place
        /// while the detail area is cleared.
        /// </summary>
        string bill_state = "";
        /// <summary>
        /// InitializeComponent must run first, because every later line uses the controls it
        /// creates. The bill list is loaded last, after both page helpers exist.
        /// </summary>
        public DeliveryListForm()
        {
            InitializeComponent();
            // Header texts come from Config once, at construction, and are not refreshed later.
            labelHouseName.Text = string.Format("{0}", Config.GetConfig("house_name"));
            tlblAccountName.Text = string.Format("   帐套：{0}     ", Config.GetConfig("Account"));
            tlblUserName.Text = string.Format("    用户名：{0}        ", Config.GetConfig("UserName"));
            // Bill tiles are 200 by 80 pixels, and pageHelper_OnCreateControl builds each one. Pad
            // and FirstLeft are set only here for this panel, while the item helper's settings are
            // repeated in CreateOne.
            pageHelperBill = new PageControlHelper(panelBill, new Size(200, 80));
            pageHelperBill.Pad = 3;
            pageHelperBill.OnCreateControl += pageHelper_OnCreateControl;
            pageHelperBill.FirstLeft = true;

            // Item tiles are 160 by 70 pixels, smaller than the bill tiles. This helper serves
            // LoadPage only until the first bill is clicked, when CreateOne replaces it.
            pageHelperItem = new PageControlHelper(panelItem, new Size(160, 70));
            pageHelperItem.Pad = 3;
            pageHelperItem.OnCreateControl += pageHelperItem_OnCreateControl;
            pageHelperItem.FirstLeft = false;
            // Stays hidden until SelectOne finds a bill in the draft state, so no material can be
            // added before a bill is open.
            lblAddMat.Visible = false;
            // On this drop-down-list combo, setting Text selects the matching item (index 1, 32
            // per page). That raises SelectedIndexChanged, which runs LoadPage against the
            // still-empty matList. pageHelperItem must therefore be created above this line.
            cmbPageSize.Text = "32条/页";
            // InitializeComponent does not set the picker's Value, so this first load uses the
            // picker's default, the current date.
            LoadData();
        }
        //加载数据
        private void LoadData()
        {
            // Fetches the bills for the chosen date and house and hands them to the bill helper.
            // It does not touch the detail area, bill or matList. Callers that change the date
            // clear those themselves, while lblRefresh_Click calls only this and keeps the open
            // bill on screen.
            try
            {
                // Only the date part is sent. The time held by the picker is dropped.
                string do_date = String.Format("{0:yyyy-MM-dd}",dateTimePickerHead.Value);
                
                // house_id is read from Config on every load, unlike the header labels, which the
                // constructor fills once.
                string house_id = string.Format("{0}",Config.GetConfig("house_id"));
                电子秤.bal.DeliveryBill deliveryBill = new 电子秤.bal.DeliveryBill();
                // The date goes as a "yyyy-MM-dd" string and the house id as text. A missing
                // house_id setting formats to an empty string here.
                JArray data = deliveryBill.deliverstockSelect(do_date,house_id);
                // A null result is turned into an empty list, so the bill panel is cleared rather
                // than left showing the previous day.
                if (data == null) data = new JArray();
                this.pageHelperBill.Values = data;
                this.pageHelperBill.LoadControl();
            }
            catch (Exception ex)
            {
                // Any exception from the service call or the helper is shown in a message box. If
                // it happens before Values is assigned, the panel keeps the bills it showed
                // before.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// pageHelperItem is replaced each time a bill is clicked (see CreateOne). Every other
        /// method uses whichever helper the field holds at that moment.
        /// </summary>
        private PageControlHelper pageHelperBill, pageHelperItem;
        //创建按钮
        Control pageHelper_OnCreateControl(object value)
        {
            // The "as" cast gives null for a value that is not a JObject, and that null is stored
            // in Bill as it is.
            JObject obj = value as JObject;
            BillBtn btn = new BillBtn();
            // The tile keeps this JObject and paints its out_house_name, in_house_name, no and
            // audit_state. btn_Click later passes the same object to CreateOne, where it becomes
            // the form's bill.
            btn.Bill = obj;
            //在此注册单击事件
            btn.Click += btn_Click;
            //此处返回的控件即为构建后的自定义按钮
            return btn;
        }
        /// <summary>
        /// Runs when a bill tile is clicked. It resets paging, marks the tile as the selected bill
        /// and opens its details through CreateOne.
        /// </summary>
        void btn_Click(object sender, EventArgs e) {
            // Paging restarts at page 1 so a page number kept from the previous bill cannot run
            // past the new list.
            pageNO = 1;
            pageCount = 1;
            BillBtn button = sender as BillBtn;
            // Setting CurButton repaints both the old and the new tile, so the highlight moves
            // before the detail request starts.
            BillBtn.CurButton = button;
            JObject obj = button.Bill;
            CreateOne(obj);
        }
        //创建一个用户控件
        private void CreateOne(JObject obj)
        {
            // Each opened bill gets a new helper on the same panelItem, with the same tile size
            // and handler as the one built in the constructor.
            pageHelperItem = new PageControlHelper(panelItem, new Size(160, 70));
            pageHelperItem.Pad = 3;
            pageHelperItem.OnCreateControl += pageHelperItem_OnCreateControl;
            pageHelperItem.FirstLeft = false;
            // bill keeps the tile's full object, whose id, warehouse ids and warehouse names later
            // handlers read. The reloads after weighing and adding pass only an id to SelectOne
            // and leave bill as it is.
            bill = obj;
            // SelectOne runs after the new helper is in place, so LoadPage fills the freshly built
            // helper.
            SelectOne(obj);

        }
        //查询单据
        private void SelectOne(JObject value)
        {
            // Fetches the bill's header and detail lines by id, fills the four header labels, sets
            // bill_state and matList, shows or hides lblAddMat, and then pages the lines. It runs
            // on a bill click and again after weighing or adding. pageNO is not reset here, so a
            // reload keeps the page the user was on.
            try
            {
                // A missing id key formats as an empty string, which is still sent to
                // SelectDetails.
                string id = string.Format("{0}", value["id"]);
                电子秤.bal.DeliveryBill deliveryBill = new 电子秤.bal.DeliveryBill();
                // The response is one object that holds both the header fields and a details
                // array.
                JObject data = deliveryBill.SelectDetails(id);
                // A missing response leaves the header labels with empty values and the detail
                // list empty, instead of throwing.
                if (data == null) data = new JObject();

                labelOneOutHouse.Text = string.Format("发货仓：{0}", data["out_house_name"]);
                labelOneInHouse.Text = string.Format("入库仓：{0}", data["in_house_name"]);
                labelOneNo.Text = string.Format("单号：{0}", data["no"]);
                labelOneDate.Text = string.Format("时间：{0}", data["do_date"]);
                // bill_state decides below whether materials can be added, and in btnItem_Click
                // whether weighing is allowed.
                bill_state = string.Format("{0}", data["audit_state"]);
                // The "as" cast treats a details value of any other JSON type the same as a
                // missing one, giving an empty list.
                JArray array = data["details"] as JArray;
                if (array == null) array = new JArray();
                // matList takes the array itself, so the JObjects in it are the same ones LoadPage
                // puts into its page list.
                matList = array;
                // Adding materials is offered only when the state is exactly "草稿". Every other
                // value hides the button.
                if (bill_state=="草稿")
                {
                    lblAddMat.Visible = true;
                }
                else
                {
                    lblAddMat.Visible = false;
                }
                // The paged view is shown even when txtMat still holds filter text, so the filter
                // is not reapplied after a reload.
                LoadPage();
            }
            catch (Exception ex)
            {
                // On an exception, the labels and fields already set keep the new bill's values,
                // and the material tiles are not rebuilt.
                MessageBox.Show(ex.Message);
            }

        }
        //创建明细按钮
        Control pageHelperItem_OnCreateControl(object value)
        {
            // Builds one material tile per value. The tile's Item holds the JObject it paints,
            // which btnItem_Click later reads and passes to WeighingForm.
            JObject obj = value as JObject;
            ItemBtn btn = new ItemBtn();
            btn.Item = obj;
            //在此注册单击事件
            btn.Click += btnItem_Click;
            //此处返回的控件即为构建后的自定义按钮
            return btn;
        }
        /// <summary>
        /// Opens the weighing dialog for a material tile unless bill_state marks the bill as
        /// closed. A unit outside the weighable set gets a warning, and the dialog then opens with
        /// the line flagged as not to be weighed. On OK the tile takes the dialog's Item; on any
        /// other result the whole bill is reloaded.
        /// </summary>
        void btnItem_Click(object sender, EventArgs e)
        {
            ItemBtn button = sender as ItemBtn;
            // The tile becomes the selected one even when the bill state then blocks weighing.
            ItemBtn.CurButton = button;
            JObject obj = button.Item;
            // Only these two states block weighing. A draft, or any other state text, opens the
            // weighing dialog.
            if (bill_state == "已审核" || bill_state == "已过账")
            {
                MessageBox.Show("该单据已经审核完成，无法进行称重操作");
                return;
            }
            // A missing unit key gives an empty string, which matches none of the weighable units
            // and so takes the branch below.
            string unit = string.Format("{0}", obj["unit"]);
			// Only these exact spellings count as weighable. The comparison is case-sensitive, so
			// "KG" and "kg" pass but other casings do not.
			if (unit != "斤" && unit != "公斤" && unit != "KG" && unit != "kg" && unit != "千克" && unit != "克" && unit != "g")
			{
			    // The handler does not stop after the warning. It goes on to open WeighingForm
			    // with the line marked as not needing weighing.
			    MessageBox.Show("未知单位："+unit+"，无法进行基本的称重操作");
			    
			    using WeighingForm formNo = new WeighingForm();
		    	// The flag is set on the item object the tile holds before the dialog opens. On
		    	// cancel the bill is fetched again, so matList and the tiles are rebuilt from
		    	// fresh data.
		    	obj["weightType"]="无需称重";
		    	formNo.Item = obj;
		    	// ShowDialog with this form as owner blocks the form until the dialog closes.
		    	if (formNo.ShowDialog(this) == DialogResult.OK)
		    	{
		    		// On OK, only this tile is updated and repainted. The bill is not fetched
		    		// again, so lblCount and the header labels stay as they were.
		    		button.Item = formNo.Item;
		    		button.Invalidate();

		    	}
		    	else
		    	{
		    		JObject par = new JObject();
					// The id is taken from the stored bill, not from the tile's item.
					par["id"] = string.Format("{0}", this.bill["id"]);
					// Only the id is needed, because SelectOne reads nothing else from its
					// argument.
					SelectOne(par);
		    	}
			    // This return stops the weighable-unit path below from opening a second dialog.
			    return;
			}
            using WeighingForm materialForm = new WeighingForm();
            // Units in the weighable set reach this dialog with the item unchanged. weightType is
            // written only in the branch above.
            materialForm.Item = obj;
            if (materialForm.ShowDialog(this) == DialogResult.OK)
            {
                // Handled the same way as above: OK updates this one tile, and any other result
                // reloads the bill by id.
                button.Item = materialForm.Item;
                button.Invalidate();

            }
            else
			{
				JObject par = new JObject();
				par["id"] = string.Format("{0}", this.bill["id"]);
				SelectOne(par);
			}
        }
        //下一天
        private void btnNextDay_Click(object sender, EventArgs e)
        {
            DateTime date = dateTimePickerHead.Value;
            // Assigning Value raises ValueChanged, so dateTimePicker1_ValueChanged reloads the
            // bills and clears the details. The steps after this line then run a second time on
            // that already cleared state.
            dateTimePickerHead.Value = date.AddDays(1);
            //添加数据到
            LoadData();
            //清空
            JArray obj = new JArray();
            //加载详细信息
            this.pageHelperItem.Values = obj;
            this.pageHelperItem.LoadControl();
            labelOneOutHouse.Text = "";
            labelOneInHouse.Text = "";
            labelOneNo.Text = "";
            labelOneDate.Text = "";
            // lblAddMat is hidden along with the header labels, since no bill is open after the
            // date change.
            lblAddMat.Visible = false;
            // bill and matList become empty, so the filter box finds nothing. lblCount and
            // lblPageInfo are not rewritten here and keep the last bill's figures.
            bill = new JObject();
            matList = new JArray();
        }
        //前一天
        private void btnPreDay_Click(object sender, EventArgs e)
        {
            DateTime date = dateTimePickerHead.Value;
            // Mirrors btnNextDay_Click one day back, including running the clearing steps again
            // after ValueChanged has already run them.
            dateTimePickerHead.Value = date.AddDays(-1);
            //添加数据到
            LoadData();
            //清空
            JArray obj = new JArray();
            //加载详细信息
            this.pageHelperItem.Values = obj;
            this.pageHelperItem.LoadControl();
            labelOneOutHouse.Text = "";
            labelOneInHouse.Text = "";
            labelOneNo.Text = "";
            labelOneDate.Text = "";
            lblAddMat.Visible = false;
            bill = new JObject();
            matList = new JArray();
        }

        /// <summary>
        /// Runs on every change of the picker's Value, whether from the day buttons, the DateForm
        /// dialog or the picker itself. It is the one place where a date change both reloads the
        /// bills and empties the detail area.
        /// </summary>
        private void dateTimePicker1_ValueChanged(object sender, EventArgs e)
        {
            //添加数据到
            LoadData();
            //清空
            JArray obj = new JArray();
            //加载详细信息
            this.pageHelperItem.Values = obj;
            this.pageHelperItem.LoadControl();
            labelOneOutHouse.Text = "";
            labelOneInHouse.Text = "";
            labelOneNo.Text = "";
            labelOneDate.Text = "";
            lblAddMat.Visible = false;
            // bill_state is left unchanged here. SelectOne sets it when the next bill is opened.
            bill = new JObject();
            matList = new JArray();
        }
        // 时间显示
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Runs each second, as set by the timer interval of 1000 ms.
            tlblEndDate.Text = String.Format("   当前时间：{0:yyyy-MM-dd HH:mm:ss}    ", System.DateTime.Now);

            // The scale state is re-read from Config on every tick, so a change there shows within
            // a second.
            tslblState.Text = String.Format("    电子秤状态：{0}     ", Config.GetConfig("portState"));
        }
        //label2 绘图,一定要写，否则绘图不行，
        private void label1_Paint(object sender, PaintEventArgs e)
        {
            // label1 and label2 are the two header bars. Each repaint makes a new LabelPaintDraw
            // and draws the rounded frame onto the Graphics of that paint.
            LabelPaintDraw paint = new LabelPaintDraw();
            paint.DrawRoundRect(e.Graphics, label1);
        }
        private void label2_Paint(object sender, PaintEventArgs e)
        {
            LabelPaintDraw paint = new LabelPaintDraw();
            paint.DrawRoundRect(e.Graphics, label2);
        }

        //返回
        private void lblBack_Click(object sender, EventArgs e)
        {
            // The fields are reset after Close has returned, that is, after the form's closing
            // events have run.
            this.Close();
            bill = new JObject();
            matList = new JArray();
        }
        //刷新
        private void lblRefresh_Click(object sender, EventArgs e)
        {
            //添加数据到
            LoadData();
        }
        //过滤物料
        private void txtMat_TextChanged(object sender, EventArgs e)
        {
            // Filters the open bill's lines by name as the user types. Non-empty text shows every
            // match at once, and empty text returns to the paged view.
            string mat_name = txtMat.Text;
            if (matList == null) matList = new JArray();
            List<JToken> array = new List<JToken>();
            // Matching is a case-sensitive substring test. The matches are shown in one set,
            // bypassing the page size.
            if (mat_name != "")
            {
                //遍历对象，找到方案属性，包含关键字的对象
                foreach (JToken item in matList)
                {
                    // A line without material_name formats as an empty string. That string cannot
                    // contain non-empty search text, so such a line is never matched.
                    string name = string.Format("{0}", item[ "material_name"]);
                    // IndexOf with a string argument compares using the current culture. For
                    // example, the text "菜" matches both "白菜" and "菜心".
                    if (name.IndexOf(mat_name) >= 0)
                    {
                        array.Add(item);
                    }
                }
                // lblCount and lblPageInfo are not updated for the filtered view and keep the
                // figures from the last paged load.
                this.pageHelperItem.Values = array;
                this.pageHelperItem.LoadControl();
            }
            else {
                // Clearing the filter returns to the paged view at the current pageNO.
                LoadPage();
            }
        }
        //页数
        int pageNO = 1;
        /// <summary>
        /// pageNO is the 1-based page on screen. btn_Click, the page-size change and
        /// btnFirstPage_Click set it to 1, and the previous and next buttons move it by one.
        /// pageCount is the total from the last LoadPage, which btnLastPage_Click copies into
        /// pageNO.
        /// </summary>
        int pageCount = 1;
        //加载分页信息
        private void LoadPage() {
            // Copies one page of matList into a new list, updates the count, the page label, the
            // button images and their enabled states, and gives the slice to pageHelperItem. It
            // reads pageNO and the combo's page size, and it writes pageCount.
            int start = 0;
            // A pageNO below 1 matches neither branch below, so start and end stay 0 and only the
            // first row is taken.
            int end = 0;
            // The size is 16, 32, 48 or 64.
            int size = getPageSize();
            //计算起始行
            if (pageNO == 1)
            {
                // At 32 per page, page 1 covers indexes 0 to 31.
                start = 0;
                end = size - 1;
            }
            else if (pageNO > 1) {
                // Rows for a page are start..end inclusive. For example, page 3 at 32 per page
                // covers indexes 64 to 95. Indexes at or past matList.Count are skipped, so the
                // last page can be short.
                start = (pageNO - 1) * size;
                end = size * pageNO - 1;
            }
            List<JToken> data = new List<JToken>();
            // The loop always runs size times, whatever matList holds, and skips indexes past the
            // end. So a list of 5 at 16 per page yields 5 rows.
            for (int i = start; i <=end; i++)
            {
                if (i < matList.Count)
                {
                    data.Add(matList[i]);
                }
            }
            // The count and page total come from the full list, not from the slice on screen.
            int count = matList.Count;
            // An empty list shows 共0条.
            lblCount.Text = String.Format("共{0}条", count);
            
            // For example, 70 rows at 32 per page gives 3 pages.
            pageCount = getPageCount(count, size);

            //页数按钮

            lblPageInfo.Text = String.Format("   {0}/{1}   ", pageNO, pageCount);

            //刷新按钮使用的背景图片
            if (pageNO == 1)
            {
                // On page 1 the first and previous buttons get grey images, and the enabled flags
                // below use the same test.
                btnFirstPage.BackgroundImage = global::电子秤.Properties.Resources.首页灰;
                btnPrePage.BackgroundImage = global::电子秤.Properties.Resources.上一页灰;
            }
            else
            {
                btnFirstPage.BackgroundImage = global::电子秤.Properties.Resources.首页;
                btnPrePage.BackgroundImage = global::电子秤.Properties.Resources.上一页;
            }
            // With a single page, pageNO and pageCount are both 1, so all four paging buttons are
            // greyed and disabled.
            if (pageNO == pageCount)
            {
                btnLastPage.BackgroundImage = global::电子秤.Properties.Resources.尾页灰;
                btnNextPage.BackgroundImage = global::电子秤.Properties.Resources.下一页灰;
            }
            else
            {
                btnLastPage.BackgroundImage = global::电子秤.Properties.Resources.尾页;
                btnNextPage.BackgroundImage = global::电子秤.Properties.Resources.下一页;
            }

            //按钮是否可用启用或者禁用
            btnFirstPage.Enabled = pageNO != 1;
            btnPrePage.Enabled = pageNO != 1;
            // With the first and last buttons disabled at the ends, pageNO stays within
            // 1..pageCount while paging.
            btnNextPage.Enabled = btnLastPage.Enabled = pageNO != pageCount;
            // The item helper receives only this page's rows, not the full list.
            this.pageHelperItem.Values = data;
            this.pageHelperItem.LoadControl();
        }
        //获取显示条数
        private int getPageSize()
        {
            // Indexes 0 to 3 map to the four combo items. With no selection (-1), the default of
            // 16 is used.
            int size = 16;
            // SelectedIndex follows the item order set in InitializeComponent, so reordering the
            // combo items changes which size each index gives.
            if (cmbPageSize.SelectedIndex == 0)
            {
                size = 16;
            }
            else if (cmbPageSize.SelectedIndex == 1)
            {
                size = 32;
            }
            else if (cmbPageSize.SelectedIndex == 2)
            {
                size = 48;
            }
            else if (cmbPageSize.SelectedIndex == 3)
            {
                size = 64;
            }
            return size;
        }
        //获取总页数
        private int getPageCount(int count, int pageSize)
        {
            // This is a ceiling division: 65 rows at 16 per page gives 4 full pages plus 1, so 5.
            int pageCount = count / pageSize;

            // For 64 rows at 16 per page the remainder is 0 and the result stays 4. For 0 rows the
            // result here is 0, and the next step raises it to 1. pageSize is never 0, because
            // getPageSize returns at least 16.
            if ((count % pageSize) != 0) pageCount++;

            // An empty list still reports one page, so the label reads 1/1.
            if (pageCount == 0) pageCount = 1;

            return pageCount;
        }
        //显示条数事件
        private void cmbPageSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Page 1 is forced because the old page number may exceed the page count at the new
            // size.
            pageNO = 1;

            // This also runs during construction, when the constructor sets the combo text.
            // matList is then empty, so the labels read 共0条 and 1/1.
            LoadPage();
        }
        //首页
        private void btnFirstPage_Click(object sender, EventArgs e)
        {
            pageNO = 1;
            LoadPage();
        }
        //上一页
        private void btnPrePage_Click(object sender, EventArgs e)
        {
            // LoadPage does not clamp pageNO, so keeping it at 1 or above relies on this button
            // being disabled on page 1.
            pageNO--;
            LoadPage();
        }
        //下一页
        private void btnNextPage_Click(object sender, EventArgs e)
        {
            // In the same way, the upper bound relies on btnNextPage being disabled when pageNO
            // equals pageCount.
            pageNO++;
            LoadPage();
        }
        //尾页
        private void btnLastPage_Click(object sender, EventArgs e)
        {
            // pageCount is the value computed by the last LoadPage.
            pageNO = pageCount;
            // Jumps straight to the last page. For example, 70 rows at 32 per page give a
            // pageCount of 3, and rows 64 to 69 are shown.
            LoadPage();
        }
        //选择

        private void dateTimePickerHead_MouseDown(object sender, MouseEventArgs e)
        {
            // Any mouse press on the picker opens DateForm, seeded with the current date split
            // into year, month and day strings.
            string dateitem = String.Format("{0:yyyy-MM-dd}", dateTimePickerHead.Value);
            JObject parameter = new JObject();
            // The "-" in the format is a literal, so the split always yields three parts. Month
            // and day keep their leading zero, for example "03".
            string[] date = dateitem.Split('-');
            parameter["year"] = string.Format("{0}", date[0]);
            parameter["month"] = string.Format("{0}", date[1]);
            parameter["day"] = string.Format("{0}", date[2]);
            using DateForm form = new DateForm();
            // Item is assigned before ShowDialog, so the dialog opens on the date the picker
            // shows. SelectValue is read only after OK.
            form.Item = parameter;
            // Any other result leaves the date and both lists as they were.
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                // Assigning Value raises ValueChanged, which reloads the bill list and clears the
                // detail area.
                dateTimePickerHead.Value = form.SelectValue;
            }
        }
        //添加物料
        private void lblAddMat_Click(object sender, EventArgs e)
        {
            using AddMaterialForm form = new AddMaterialForm();

            // Adds a material line to the open bill in steps. The user picks a material in
            // AddMaterialForm, and the add is refused if a line with a matching name exists. The
            // last shipping price and the stock at the sending warehouse are then looked up, the
            // line is edited in AddListForm, saved with saveItem and the bill is reloaded.
            // Cancelling either dialog ends the handler with nothing saved.
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                // A missing or empty name makes IndexOf return 0 for every line name, so any bill
                // with at least one line refuses the add.
                string mat_name = string.Format("{0}", form.SelectValue["name"]);
                string mat_id = string.Format("{0}", form.SelectValue["id"]);
                //检测单据中是否重复
                foreach (JObject item in matList) {
                    string name = string.Format("{0}", item["material_name"]);
                    // Any existing line whose name contains the chosen name blocks the add, not
                    // only an exact match.
                    if (name.IndexOf(mat_name)>=0) { MessageBox.Show(mat_name,"已存在，无法重复添加"); return; }
                }
                //调入仓库
                string in_house_id = string.Format("{0}", bill["in_house_id"]);
                // The warehouse ids and names come from the bill tile's object that CreateOne
                // stored, not from the detail response.
                string in_house = string.Format("{0}", bill["in_house_name"]);
                //调出仓库
                string out_house_id = string.Format("{0}", bill["out_house_id"]);
                string out_house = string.Format("{0}", bill["out_house_name"]);

                //初始化采购单价和库存数量
                decimal sto_amount = 0;
                decimal price = 0;
                电子秤.bal.DeliveryBill deliveryBill = new 电子秤.bal.DeliveryBill();
                // The receiving warehouse is passed first and the sending warehouse second, each
                // as id then name, with the material id between them.
                JObject lastPrice = deliveryBill.GetLastShippingPrice(in_house_id, in_house, mat_id
                    , out_house_id, out_house);
                if (lastPrice == null) lastPrice = new JObject();
                // The price stays 0 when the service returns nothing or an empty object.
                if (lastPrice.Count != 0)
                {
                    // If sto_price is absent, the formatted text is empty and decimal.Parse throws
                    // a FormatException, and this handler has no try block around it. The parse
                    // also follows the current culture's number format.
                    price = decimal.Parse(String.Format("{0}", lastPrice["sto_price"]));
                }
                //查询库存信息
                Material mat = new Material();
                JObject parMat = new JObject();
                // Stock is read for the sending warehouse, because that is where the goods leave
                // from.
                parMat["house_id"] = out_house_id;
                parMat["material_id"] = mat_id;
                // GetMatStoAmount takes one object holding house_id and material_id.
                JObject dataMat = mat.GetMatStoAmount(parMat);
                if (dataMat == null) dataMat = new JObject();
                if (dataMat.Count != 0)
                {
                    // The same parsing rule applies as for the price: an absent sto_amount makes
                    // decimal.Parse throw.
                    sto_amount = decimal.Parse(string.Format("{0}", dataMat["sto_amount"]));
                }
                // The selection object itself gets the extra fields added, and it is then handed
                // to AddListForm.
                JObject dataItems = form.SelectValue;
                // AddListForm's Item therefore carries the looked-up price and stock as decimals,
                // alongside the selection's own fields.
                dataItems["material_name"] = mat_name;
                dataItems["material_id"] = mat_id;
                dataItems["sto_price"] = price;
                dataItems["sto_amount"] = sto_amount;
                using AddListForm addListItems = new AddListForm();
                // The values the user confirms come back through SelectValue, which is read only
                // after OK.
                addListItems.Item = dataItems;
                if (addListItems.ShowDialog(this) == DialogResult.OK)
                {
                    // Values from the dialog are stored as strings. The flags and counters below
                    // are fixed for every added line.
                    JObject item = new JObject();
                    // Each field is read from AddListForm's SelectValue and turned into text with
                    // string.Format, so a missing key is stored as an empty string.
                    item["amount"] = string.Format("{0}", addListItems.SelectValue["amount"]);
                    item["sto_amount"] = string.Format("{0}", addListItems.SelectValue["sto_amount"]);
                    item["sto_price"] = string.Format("{0}", addListItems.SelectValue["sto_price"]);
                    item["sto_unit"] = string.Format("{0}", addListItems.SelectValue["sto_unit"]);
                    item["price"] = string.Format("{0}", addListItems.SelectValue["price"]);
                    item["unit"] = string.Format("{0}", addListItems.SelectValue["unit"]);
                    item["pay_price"] = string.Format("{0}", addListItems.SelectValue["pay_price"]);
                    item["pay_money"] = string.Format("{0}", addListItems.SelectValue["pay_money"]);
                    item["money"] = string.Format("{0}", addListItems.SelectValue["money"]);
                    item["memo"] = string.Format("{0}", addListItems.SelectValue["memo"]);
                    // bill_id links the new line to the open bill, using the same id as the reload
                    // below.
                    item["bill_id"] = string.Format("{0}", bill["id"]);
                    item["is_check"] = 1;//是否参与计算
                    item["is_checked"] = true;//列表是否显示选中
                    // The dialog's type_name, id, name and no fill the line's material fields
                    // under the names this form uses.
                    item["mat_type_name"] = string.Format("{0}", addListItems.SelectValue["type_name"]);
                    item["material_id"] = string.Format("{0}", addListItems.SelectValue["id"]);
                    item["material_name"] = string.Format("{0}", addListItems.SelectValue["name"]);
                    item["material_no"] = string.Format("{0}", addListItems.SelectValue["no"]);
                    item["apply_amount"] = 0;//申请数量
                    item["discount"] = 0;
                    item["sort"] = 0;
                    JObject oldPrice = new JObject();
                    // oldPrice keeps the looked-up last shipping price, before any edit made in
                    // AddListForm.
                    oldPrice["sto_price"] = price;
                    item["oldPrice"] = oldPrice;
                    // The reload that follows shows the bill as the server holds it after the
                    // save.
                    deliveryBill.saveItem(item);
                    JObject par = new JObject();
                    par["id"] = string.Format("{0}", this.bill["id"]);
                    // The bill is reloaded from the server so the new line appears with its stored
                    // data.
                    SelectOne(par);
                }

            }
        }

        /// <summary>
        /// Holds the components that are disposed with the form; timer1 is created on it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Releases the components container only when disposing is true, then lets the base Form
        /// release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the handlers: the picker's ValueChanged and MouseDown,
        /// txtMat's TextChanged, the page-size combo, the four paging buttons, lblAddMat, lblBack,
        /// and label5, whose click runs lblRefresh_Click. The form's controls are added as panel2,
        /// panel4, statusStrip1, panel1. Docking works from the last one added, so panel1 takes the
        /// top, the status strip the bottom, panel4 the left and panel2 the rest. The paging tool
        /// strip is right-to-left, so btnLastPage, added first, sits at the right end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeliveryListForm));
            this.labelOneDate = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelOneOutHouse = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.labelOneNo = new System.Windows.Forms.Label();
            this.labelOneInHouse = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.tslblState = new System.Windows.Forms.ToolStripStatusLabel();
            this.tlblUserName = new System.Windows.Forms.ToolStripStatusLabel();
            this.tlblEndDate = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.tslableDate = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelDate = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.tlblAccountName = new System.Windows.Forms.ToolStripStatusLabel();
            this.labelHouseName = new System.Windows.Forms.Label();
            this.dateTimePickerHead = new System.Windows.Forms.DateTimePicker();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblAddMat = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lblBack = new System.Windows.Forms.Label();
            this.btnNextDay = new System.Windows.Forms.Button();
            this.btnPreDay = new System.Windows.Forms.Button();
            this.panelBill = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnLastPage = new System.Windows.Forms.ToolStripButton();
            this.btnNextPage = new System.Windows.Forms.ToolStripButton();
            this.lblPageInfo = new System.Windows.Forms.ToolStripLabel();
            this.btnPrePage = new System.Windows.Forms.ToolStripButton();
            this.btnFirstPage = new System.Windows.Forms.ToolStripButton();
            this.cmbPageSize = new System.Windows.Forms.ToolStripComboBox();
            this.lblCount = new System.Windows.Forms.ToolStripLabel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.txtMat = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.panelItem = new System.Windows.Forms.Panel();
            this.panel3.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel5.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.panel6.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelOneDate
            // 
            this.labelOneDate.AutoSize = true;
            this.labelOneDate.Font = new System.Drawing.Font("宋体", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelOneDate.Location = new System.Drawing.Point(860, 48);
            this.labelOneDate.Name = "labelOneDate";
            this.labelOneDate.Size = new System.Drawing.Size(73, 21);
            this.labelOneDate.TabIndex = 2;
            this.labelOneDate.Text = "时间：";
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.FromArgb(107, 199, 176);
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(1214, 41);
            this.label2.TabIndex = 0;
            this.label2.Text = "物料列表";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label2.Paint += new System.Windows.Forms.PaintEventHandler(this.label2_Paint);
            // 
            // labelOneOutHouse
            // 
            this.labelOneOutHouse.AutoSize = true;
            this.labelOneOutHouse.Font = new System.Drawing.Font("宋体", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelOneOutHouse.Location = new System.Drawing.Point(4, 48);
            this.labelOneOutHouse.Name = "labelOneOutHouse";
            this.labelOneOutHouse.Size = new System.Drawing.Size(94, 21);
            this.labelOneOutHouse.TabIndex = 0;
            this.labelOneOutHouse.Text = "发货仓：";
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.White;
            this.panel3.Controls.Add(this.labelOneDate);
            this.panel3.Controls.Add(this.label2);
            this.panel3.Controls.Add(this.labelOneNo);
            this.panel3.Controls.Add(this.labelOneInHouse);
            this.panel3.Controls.Add(this.labelOneOutHouse);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(20, 20);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(1214, 75);
            this.panel3.TabIndex = 11;
            // 
            // labelOneNo
            // 
            this.labelOneNo.AutoSize = true;
            this.labelOneNo.Font = new System.Drawing.Font("宋体", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelOneNo.Location = new System.Drawing.Point(558, 48);
            this.labelOneNo.Name = "labelOneNo";
            this.labelOneNo.Size = new System.Drawing.Size(73, 21);
            this.labelOneNo.TabIndex = 1;
            this.labelOneNo.Text = "单号：";
            // 
            // labelOneInHouse
            // 
            this.labelOneInHouse.AutoSize = true;
            this.labelOneInHouse.Font = new System.Drawing.Font("宋体", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelOneInHouse.Location = new System.Drawing.Point(271, 48);
            this.labelOneInHouse.Name = "labelOneInHouse";
            this.labelOneInHouse.Size = new System.Drawing.Size(94, 21);
            this.labelOneInHouse.TabIndex = 0;
            this.labelOneInHouse.Text = "入库仓：";
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // tslblState
            // 
            this.tslblState.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tslblState.Name = "tslblState";
            this.tslblState.Size = new System.Drawing.Size(132, 38);
            this.tslblState.Text = "电子秤状态：";
            // 
            // tlblUserName
            // 
            this.tlblUserName.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tlblUserName.Name = "tlblUserName";
            this.tlblUserName.Size = new System.Drawing.Size(92, 38);
            this.tlblUserName.Text = "用户名：";
            // 
            // tlblEndDate
            // 
            this.tlblEndDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tlblEndDate.Name = "tlblEndDate";
            this.tlblEndDate.Size = new System.Drawing.Size(174, 38);
            this.tlblEndDate.Text = "日期：2011-20-20";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 38);
            // 
            // tslableDate
            // 
            this.tslableDate.Name = "tslableDate";
            this.tslableDate.Size = new System.Drawing.Size(0, 38);
            // 
            // toolStripStatusLabelDate
            // 
            this.toolStripStatusLabelDate.Name = "toolStripStatusLabelDate";
            this.toolStripStatusLabelDate.Size = new System.Drawing.Size(0, 38);
            // 
            // statusStrip1
            // 
            this.statusStrip1.AutoSize = false;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelDate,
            this.tslableDate,
            this.toolStripStatusLabel1,
            this.tlblEndDate,
            this.tlblAccountName,
            this.tlblUserName,
            this.tslblState});
            this.statusStrip1.Location = new System.Drawing.Point(0, 630);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1584, 43);
            this.statusStrip1.TabIndex = 7;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // tlblAccountName
            // 
            this.tlblAccountName.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tlblAccountName.Name = "tlblAccountName";
            this.tlblAccountName.Size = new System.Drawing.Size(72, 38);
            this.tlblAccountName.Text = "帐套：";
            // 
            // labelHouseName
            // 
            this.labelHouseName.AutoSize = true;
            this.labelHouseName.Font = new System.Drawing.Font("Microsoft Sans Serif", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelHouseName.ForeColor = System.Drawing.Color.White;
            this.labelHouseName.Location = new System.Drawing.Point(32, 18);
            this.labelHouseName.Name = "labelHouseName";
            this.labelHouseName.Size = new System.Drawing.Size(171, 55);
            this.labelHouseName.TabIndex = 3;
            this.labelHouseName.Text = "门店：";
            // 
            // dateTimePickerHead
            // 
            this.dateTimePickerHead.CalendarFont = new System.Drawing.Font("宋体", 42F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.dateTimePickerHead.CustomFormat = "yyyy-MM-dd";
            this.dateTimePickerHead.Font = new System.Drawing.Font("宋体", 42F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.dateTimePickerHead.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePickerHead.Location = new System.Drawing.Point(558, 7);
            this.dateTimePickerHead.Name = "dateTimePickerHead";
            this.dateTimePickerHead.Size = new System.Drawing.Size(302, 71);
            this.dateTimePickerHead.TabIndex = 0;
            this.dateTimePickerHead.ValueChanged += new System.EventHandler(this.dateTimePicker1_ValueChanged);
            this.dateTimePickerHead.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dateTimePickerHead_MouseDown);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(107, 199, 176);
            this.panel1.Controls.Add(this.lblAddMat);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.lblBack);
            this.panel1.Controls.Add(this.labelHouseName);
            this.panel1.Controls.Add(this.btnNextDay);
            this.panel1.Controls.Add(this.btnPreDay);
            this.panel1.Controls.Add(this.dateTimePickerHead);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1584, 85);
            this.panel1.TabIndex = 6;
            // 
            // lblAddMat
            // 
            this.lblAddMat.AutoSize = true;
            this.lblAddMat.BackColor = System.Drawing.Color.FromArgb(107, 199, 176);
            this.lblAddMat.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblAddMat.Cursor = System.Windows.Forms.Cursors.Cross;
            this.lblAddMat.Font = new System.Drawing.Font("楷体", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblAddMat.ForeColor = System.Drawing.Color.White;
            this.lblAddMat.Location = new System.Drawing.Point(965, 30);
            this.lblAddMat.Name = "lblAddMat";
            this.lblAddMat.Size = new System.Drawing.Size(218, 50);
            this.lblAddMat.TabIndex = 3;
            this.lblAddMat.Text = "新增物料";
            this.lblAddMat.Click += new System.EventHandler(this.lblAddMat_Click);
            // 
            // label5
            // 
            this.label5.BackColor = System.Drawing.Color.FromArgb(107, 199, 176);
            this.label5.Font = new System.Drawing.Font("宋体", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label5.Image = global::电子秤.Properties.Resources.刷新2;
            this.label5.Location = new System.Drawing.Point(1341, 5);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(71, 56);
            this.label5.TabIndex = 14;
            this.label5.Text = "   ";
            this.label5.Click += new System.EventHandler(this.lblRefresh_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label3.ForeColor = System.Drawing.Color.White;
            this.label3.Location = new System.Drawing.Point(1280, 64);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(47, 19);
            this.label3.TabIndex = 15;
            this.label3.Text = "返回";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label4.ForeColor = System.Drawing.Color.White;
            this.label4.Location = new System.Drawing.Point(1355, 64);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(47, 19);
            this.label4.TabIndex = 13;
            this.label4.Text = "刷新";
            // 
            // lblBack
            // 
            this.lblBack.BackColor = System.Drawing.Color.FromArgb(107, 199, 176);
            this.lblBack.Font = new System.Drawing.Font("宋体", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblBack.Image = global::电子秤.Properties.Resources.back;
            this.lblBack.Location = new System.Drawing.Point(1270, 4);
            this.lblBack.Name = "lblBack";
            this.lblBack.Size = new System.Drawing.Size(71, 56);
            this.lblBack.TabIndex = 10;
            this.lblBack.Text = "   ";
            this.lblBack.Click += new System.EventHandler(this.lblBack_Click);
            // 
            // btnNextDay
            // 
            this.btnNextDay.BackgroundImage = global::电子秤.Properties.Resources.下一页;
            this.btnNextDay.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnNextDay.Font = new System.Drawing.Font("宋体", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnNextDay.Location = new System.Drawing.Point(866, 8);
            this.btnNextDay.Name = "btnNextDay";
            this.btnNextDay.Size = new System.Drawing.Size(71, 71);
            this.btnNextDay.TabIndex = 2;
            this.btnNextDay.UseVisualStyleBackColor = false;
            this.btnNextDay.Click += new System.EventHandler(this.btnNextDay_Click);
            // 
            // btnPreDay
            // 
            this.btnPreDay.BackgroundImage = global::电子秤.Properties.Resources.上一页;
            this.btnPreDay.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnPreDay.Font = new System.Drawing.Font("宋体", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnPreDay.Location = new System.Drawing.Point(481, 7);
            this.btnPreDay.Name = "btnPreDay";
            this.btnPreDay.Size = new System.Drawing.Size(71, 71);
            this.btnPreDay.TabIndex = 1;
            this.btnPreDay.UseVisualStyleBackColor = false;
            this.btnPreDay.Click += new System.EventHandler(this.btnPreDay_Click);
            // 
            // panelBill
            // 
            this.panelBill.BackColor = System.Drawing.Color.White;
            this.panelBill.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelBill.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBill.Location = new System.Drawing.Point(42, 61);
            this.panelBill.Name = "panelBill";
            this.panelBill.Padding = new System.Windows.Forms.Padding(45, 20, 45, 0);
            this.panelBill.Size = new System.Drawing.Size(246, 442);
            this.panelBill.TabIndex = 8;
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(42, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(246, 39);
            this.label1.TabIndex = 0;
            this.label1.Text = "列表";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label1.Paint += new System.Windows.Forms.PaintEventHandler(this.label1_Paint);
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.Color.FromArgb(107, 199, 176);
            this.panel4.Controls.Add(this.panelBill);
            this.panel4.Controls.Add(this.label1);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel4.Location = new System.Drawing.Point(0, 85);
            this.panel4.Name = "panel4";
            this.panel4.Padding = new System.Windows.Forms.Padding(42, 22, 22, 42);
            this.panel4.Size = new System.Drawing.Size(310, 545);
            this.panel4.TabIndex = 12;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(107, 199, 176);
            this.panel2.Controls.Add(this.panel5);
            this.panel2.Controls.Add(this.panelItem);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(310, 85);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(20, 20, 40, 40);
            this.panel2.Size = new System.Drawing.Size(1274, 545);
            this.panel2.TabIndex = 13;
            // 
            // panel5
            // 
            this.panel5.BackColor = System.Drawing.Color.White;
            this.panel5.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel5.Controls.Add(this.toolStrip1);
            this.panel5.Controls.Add(this.panel6);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel5.Location = new System.Drawing.Point(20, 455);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(1214, 50);
            this.panel5.TabIndex = 12;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnLastPage,
            this.btnNextPage,
            this.lblPageInfo,
            this.btnPrePage,
            this.btnFirstPage,
            this.cmbPageSize,
            this.lblCount});
            this.toolStrip1.Location = new System.Drawing.Point(297, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.toolStrip1.Size = new System.Drawing.Size(913, 46);
            this.toolStrip1.TabIndex = 4;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnLastPage
            // 
            this.btnLastPage.AutoSize = false;
            this.btnLastPage.BackgroundImage = global::电子秤.Properties.Resources.尾页;
            this.btnLastPage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnLastPage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnLastPage.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnLastPage.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLastPage.Name = "btnLastPage";
            this.btnLastPage.Size = new System.Drawing.Size(55, 43);
            this.btnLastPage.Click += new System.EventHandler(this.btnLastPage_Click);
            // 
            // btnNextPage
            // 
            this.btnNextPage.AutoSize = false;
            this.btnNextPage.BackgroundImage = global::电子秤.Properties.Resources.下一页;
            this.btnNextPage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnNextPage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnNextPage.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnNextPage.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnNextPage.Name = "btnNextPage";
            this.btnNextPage.Size = new System.Drawing.Size(55, 43);
            this.btnNextPage.Click += new System.EventHandler(this.btnNextPage_Click);
            // 
            // lblPageInfo
            // 
            this.lblPageInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblPageInfo.Name = "lblPageInfo";
            this.lblPageInfo.Size = new System.Drawing.Size(46, 43);
            this.lblPageInfo.Text = "1/1";
            // 
            // btnPrePage
            // 
            this.btnPrePage.AutoSize = false;
            this.btnPrePage.BackColor = System.Drawing.Color.White;
            this.btnPrePage.BackgroundImage = global::电子秤.Properties.Resources.上一页;
            this.btnPrePage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnPrePage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPrePage.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPrePage.Name = "btnPrePage";
            this.btnPrePage.Size = new System.Drawing.Size(55, 43);
            this.btnPrePage.Click += new System.EventHandler(this.btnPrePage_Click);
            // 
            // btnFirstPage
            // 
            this.btnFirstPage.AutoSize = false;
            this.btnFirstPage.BackgroundImage = global::电子秤.Properties.Resources.首页;
            this.btnFirstPage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnFirstPage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnFirstPage.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFirstPage.Name = "btnFirstPage";
            this.btnFirstPage.Size = new System.Drawing.Size(55, 43);
            this.btnFirstPage.Click += new System.EventHandler(this.btnFirstPage_Click);
            // 
            // cmbPageSize
            // 
            this.cmbPageSize.BackColor = System.Drawing.Color.FromArgb(248, 248, 248);
            this.cmbPageSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPageSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cmbPageSize.Items.AddRange(new object[] {
            "16条/页",
            "32条/页",
            "48条/页",
            "64条/页"});
            this.cmbPageSize.Name = "cmbPageSize";
            this.cmbPageSize.Size = new System.Drawing.Size(121, 46);
            this.cmbPageSize.SelectedIndexChanged += new System.EventHandler(this.cmbPageSize_SelectedIndexChanged);
            // 
            // lblCount
            // 
            this.lblCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblCount.Name = "lblCount";
            this.lblCount.Size = new System.Drawing.Size(74, 43);
            this.lblCount.Text = "共1条";
            // 
            // panel6
            // 
            this.panel6.BackColor = System.Drawing.Color.FromArgb(248, 248, 248);
            this.panel6.Controls.Add(this.txtMat);
            this.panel6.Controls.Add(this.label6);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel6.Location = new System.Drawing.Point(0, 0);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(297, 46);
            this.panel6.TabIndex = 5;
            // 
            // txtMat
            // 
            this.txtMat.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtMat.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtMat.Location = new System.Drawing.Point(111, 3);
            this.txtMat.Name = "txtMat";
            this.txtMat.Size = new System.Drawing.Size(140, 41);
            this.txtMat.TabIndex = 2;
            this.txtMat.TextChanged += new System.EventHandler(this.txtMat_TextChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label6.Location = new System.Drawing.Point(3, 10);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(106, 24);
            this.label6.TabIndex = 3;
            this.label6.Text = "过滤物料";
            // 
            // panelItem
            // 
            this.panelItem.BackColor = System.Drawing.Color.White;
            this.panelItem.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelItem.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelItem.Location = new System.Drawing.Point(20, 95);
            this.panelItem.Name = "panelItem";
            this.panelItem.Padding = new System.Windows.Forms.Padding(30, 10, 30, 0);
            this.panelItem.Size = new System.Drawing.Size(1214, 410);
            this.panelItem.TabIndex = 9;
            // 
            // DeliveryListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1584, 673);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DeliveryListForm";
            this.Text = "配送单";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label labelOneDate;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelOneOutHouse;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label labelOneNo;
        /// <summary>
        /// Created on components, so Dispose below also stops and releases it.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// timer1_Tick rewrites it every second with the scale state from Config.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel tslblState;
        private System.Windows.Forms.ToolStripStatusLabel tlblUserName;
        /// <summary>
        /// timer1_Tick overwrites it with the current time, so its designer text shows only until
        /// the first tick.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel tlblEndDate;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel tslableDate;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelDate;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel tlblAccountName;
        /// <summary>
        /// Set once, in the constructor, from Config's house_name.
        /// </summary>
        private System.Windows.Forms.Label labelHouseName;
        private System.Windows.Forms.Button btnNextDay;
        private System.Windows.Forms.Button btnPreDay;
        /// <summary>
        /// Its Value is the date LoadData sends. Any change, from code or from the user, triggers
        /// the reload through dateTimePicker1_ValueChanged.
        /// </summary>
        private System.Windows.Forms.DateTimePicker dateTimePickerHead;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label labelOneInHouse;
        /// <summary>
        /// Host panel for the bill tiles that pageHelperBill creates.
        /// </summary>
        private System.Windows.Forms.Panel panelBill;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label lblBack;
        /// <summary>
        /// The refresh button. Its click runs lblRefresh_Click, while label4 only shows the caption
        /// under it.
        /// </summary>
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Label label6;
        /// <summary>
        /// Filter input; every keystroke runs txtMat_TextChanged.
        /// </summary>
        private System.Windows.Forms.TextBox txtMat;
        /// <summary>
        /// Host panel for the material tiles. Every helper that CreateOne makes is built on this
        /// same panel.
        /// </summary>
        private System.Windows.Forms.Panel panelItem;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.ToolStripButton btnLastPage;
        private System.Windows.Forms.ToolStripButton btnNextPage;
        /// <summary>
        /// Shows pageNO/pageCount padded with spaces, as LoadPage writes it.
        /// </summary>
        private System.Windows.Forms.ToolStripLabel lblPageInfo;
        private System.Windows.Forms.ToolStripButton btnPrePage;
        private System.Windows.Forms.ToolStripButton btnFirstPage;
        /// <summary>
        /// getPageSize maps its four items to page sizes. It has no selection until the constructor
        /// sets its text.
        /// </summary>
        private System.Windows.Forms.ToolStripComboBox cmbPageSize;
        private System.Windows.Forms.ToolStripLabel lblCount;
        /// <summary>
        /// Shown only while the open bill is a draft.
        /// </summary>
        private System.Windows.Forms.Label lblAddMat;

        //单据按钮
        private class BillBtn : UserControl
        {
            /// <summary>
            /// Static, so one selected bill tile is shared by every BillBtn in the process.
            /// </summary>
            private static Control _curButton;
            /// <summary>
            /// Set by pageHelper_OnCreateControl. OnPaint and GetBackImg read their fields from it.
            /// </summary>
            public JObject Bill { get; set; }
            //当前选中的按钮
            public static Control CurButton
            {
                get { return _curButton; }
                // Both the new and the old tile are repainted so the highlight moves in one step.
                set
                {
                    // old is kept so the previous tile can be repainted after the field changes.
                    // Assigning the same tile again repaints it twice.
                    Control old = _curButton;
                    _curButton = value;
                    if (_curButton != null) _curButton.Invalidate();
                    if (old != null)
                    {
                        old.Invalidate();
                    }
                }
            }
            /// <summary>
            /// Starting font for the route line; the shrink rule in OnPaint scales from its 12.5
            /// size.
            /// </summary>
            private Font nameFont = new Font("宋体", 12.5f, FontStyle.Bold);
            private Font msgFont = new Font("宋体", 10f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            /// <summary>
            /// Set by OnMouseEnter and OnMouseLeave, and read only to choose the border colour.
            /// </summary>
            private bool mouseover = false;

            public BillBtn()
            {
            }

            /// <summary>
            /// Draws in layers: the state background, the selection overlay, the route line, the
            /// bill number, the rounded border and, when focused, a dashed box. Each step paints
            /// over the one before, so the order decides what stays visible.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.Clear(this.BackColor);
                Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);
                Image backImg = GetBackImg();
                g.DrawImage(backImg, rect);
                // The background image is disposed right after drawing, and GetBackImg is called
                // again on the next paint.
                backImg.Dispose();
                // The selection overlay is drawn when the tile has focus or is the current tile.
                if (this.Focused || this.Equals(CurButton))
                {
                    using (Image selected = Resources.列表选中)
                        g.DrawImage(selected, rect);
                }
                // Centred and bottom-aligned by default, so a route line that fits sits at the
                // bottom of the 35-pixel box, just above the number.
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Far;
                //发货仓-->入库仓
                string name = string.Format("{0}-->{1}", Bill["out_house_name"], Bill["in_house_name"]);
                // For the 200-pixel bill tile the box is 196 by 35.
                SizeF nameSize = new SizeF(rect.Width - 4, 35f);
                // The measurement wraps at the box width, so a long route comes back taller than
                // 35 rather than wider.
                float height = g.MeasureString(name, nameFont, (int)nameSize.Width).Height;
                Font font = nameFont;
                //名称过长时缩小字体
                if (height > nameSize.Height)
                {
                    // Text area grows roughly with the square of the font size, so the size is
                    // scaled by the square root of the height ratio. For example, 12.5 with a
                    // measured height of 70 gives 12.5*sqrt(35/70) ≈ 8.84. That is below 9, so it
                    // becomes 8.5.
                    float fontSize = nameFont.Size * (float)Math.Sqrt(nameSize.Height) / (float)Math.Sqrt(height);
                    // Small results snap to the steps 8.5, 9 and 9.5. A computed size of 10.5 or
                    // more is kept as it is.
                    if (fontSize < 9f) fontSize = 8.5f;
                    else if (fontSize < 9.5f) fontSize = 9f;
                    else if (fontSize < 10.5f) fontSize = 9.5f;
                    // Shrunk text is aligned top-left instead of centred at the bottom, so wrapped
                    // lines start at the top of the 35-pixel box.
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Near;
                    // The shrunk font takes its family from the control's Font and keeps
                    // nameFont's bold style.
                    font = new Font(this.Font.FontFamily, fontSize, nameFont.Style);
                }
                RectangleF nameRect = new RectangleF(new PointF(2f, 5f), nameSize);
                using (Brush nameBrush = new SolidBrush(this.ForeColor))
                    g.DrawString(name, font, nameBrush, nameRect, format);
                // Only a font made by the shrink step is disposed; nameFont belongs to the tile.
                if (font != nameFont) font.Dispose();
                format.LineAlignment = StringAlignment.Near;
                format.Alignment = StringAlignment.Center;
                // The number line starts at 40, the bottom of the name box (5 + 35).
                float top = nameRect.Y + nameRect.Height;
                //单号
                string no = string.Format("{0}", Bill["no"]);
                e.Graphics.DrawString(no, msgFont, Brushes.Black, new RectangleF(new PointF(2f, top), new SizeF(rect.Width - 2, 20f)), format);
                //边框
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Width and height are reduced so the border stays inside the client area, which
                // ends one pixel before Width.
                Rectangle border = new Rectangle(rect.X, rect.Y, rect.Width - 1, rect.Height - 2);
                // Gold is the default colour, and it is also used when the mouse is over the
                // selected tile.
                Brush brush = new SolidBrush(ColorTranslator.FromHtml("#C6A300"));
                // Hovering over the selected tile keeps the default gold border. Hover alone gives
                // black, and selection alone gives blue.
                if (mouseover && this.Equals(CurButton))
                {
                    brush.Dispose();
                    brush = new SolidBrush(ColorTranslator.FromHtml("#C6A300"));
                }
                else if (mouseover)
                {
                    brush.Dispose();
                    brush = new SolidBrush(Color.Black);
                }
                else if (this.Equals(CurButton))
                {
                    brush.Dispose();
                    brush = new SolidBrush(ColorTranslator.FromHtml("#338FCC"));
                }
                using (Pen pen = new Pen(brush))
                using (GraphicsPath path = GetRoundRectangle(border, 2))
                    g.DrawPath(pen, path);
                // The dashed focus box is inset 2 pixels inside the rounded border.
                border = new Rectangle(border.X + 2, border.Y + 2, border.Width - 4, border.Height - 4);
                // For a 200 by 80 tile the border is 199 by 78, and the focus box starts at (2,2)
                // and is 195 by 74.
                Pen focusPen = new Pen(Color.Black, 0.5f);
                focusPen.DashStyle = DashStyle.Dash;
                if (this.Focused)
                {
                    g.DrawRectangle(focusPen, border);
                }
                focusPen.Dispose();
                format.Dispose();
                brush.Dispose();
            }
            //根据单据状态获取背景图片
            private Image GetBackImg()
            {
                // A missing audit_state gives an empty string, and so the default image.
                string state = string.Format("{0}", Bill["audit_state"]);
                // Only the exact strings match. "已审核" and any other state fall through to the
                // default image.
                switch (state)
                {
                    case "草稿":
                        return Resources.空闲;
                    case "审核":
                        return Resources.开台;
                }
                return Resources.脏台;
            }
            /// <summary>
            /// Repainting on enter and leave is what switches the border colour.
            /// </summary>
            protected override void OnMouseEnter(EventArgs e)
            {
                mouseover = true;
                base.OnMouseEnter(e);
                this.Invalidate();
            }
            protected override void OnMouseLeave(EventArgs e)
            {
                mouseover = false;
                base.OnMouseLeave(e);
                this.Invalidate();
            }
            //圆角矩形路径
            private GraphicsPath GetRoundRectangle(Rectangle rectangle, int r)
            {
                // With r = 2 the corner arcs are 4 by 4. The path runs clockwise from the top
                // edge, with one 90° arc at each corner.
                int d = 2 * r;
                // For the 199 by 78 border, the top line runs from x 2 to x 197 before the first
                // arc.
                GraphicsPath path = new GraphicsPath();
                path.AddLine(new Point(rectangle.X + r, rectangle.Y), new Point(rectangle.Right - r, rectangle.Y));
                path.AddArc(new Rectangle(rectangle.Right - d, rectangle.Y, d, d), 270f, 90f);
                path.AddLine(new Point(rectangle.Right, rectangle.Y + r), new Point(rectangle.Right, rectangle.Bottom - r));
                path.AddArc(new Rectangle(rectangle.Right - d, rectangle.Bottom - d, d, d), 0f, 90f);
                path.AddLine(new Point(rectangle.Right - r, rectangle.Bottom), new Point(rectangle.X + r, rectangle.Bottom));
                path.AddArc(new Rectangle(rectangle.X, rectangle.Bottom - d, d, d), 90f, 90f);
                path.AddLine(new Point(rectangle.X, rectangle.Bottom - r), new Point(rectangle.X, rectangle.Y + r));
                path.AddArc(new Rectangle(rectangle.X, rectangle.Y, d, d), 180f, 90f);
                // The caller disposes the returned path through its using block.
                return path;
            }
        }

        //明细按钮
        private class ItemBtn : UserControl
        {
            /// <summary>
            /// Static, so one selected material tile is shared by every ItemBtn. It is kept
            /// separate from BillBtn's selection.
            /// </summary>
            private static Control _curButton;
            /// <summary>
            /// Holds one detail line. OnPaint reads material_name, amount and unit from it, and
            /// GetBackImg reads memo.
            /// </summary>
            public JObject Item { get; set; }
            //当前选中的按钮
            public static Control CurButton
            {
                get { return _curButton; }
                set
                {
                    // Works like BillBtn.CurButton, repainting both the new and the old material
                    // tile.
                    Control old = _curButton;
                    _curButton = value;
                    if (_curButton != null) _curButton.Invalidate();
                    if (old != null)
                    {
                        old.Invalidate();
                    }
                }
            }
            /// <summary>
            /// Smaller than BillBtn's fonts, to suit the 160 by 70 tile.
            /// </summary>
            private Font nameFont = new Font("宋体", 11.5f, FontStyle.Bold);
            private Font msgFont = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            private bool mouseover = false;

            public ItemBtn()
            {
            }

            /// <summary>
            /// Paints the same layers as BillBtn.OnPaint but without the selection overlay image,
            /// so a selected material tile is marked only by its blue border. The second text line
            /// shows the amount with its unit instead of a bill number.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.Clear(this.BackColor);
                Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);
                Image backImg = GetBackImg();
                g.DrawImage(backImg, rect);
                backImg.Dispose();
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Far;
                //物料名称
                string name = string.Format("{0}", Item["material_name"]);
                // For the 160-pixel item tile the box is 156 by 35.
                SizeF nameSize = new SizeF(rect.Width - 4, 35f);
                float height = g.MeasureString(name, nameFont, (int)nameSize.Width).Height;
                Font font = nameFont;
                //名称过长时缩小字体
                if (height > nameSize.Height)
                {
                    // Same shrink rule as BillBtn. For example, a measured height of 40 gives
                    // 11.5*sqrt(35/40) ≈ 10.76, which is kept because it is not below 10.5.
                    float fontSize = nameFont.Size * (float)Math.Sqrt(nameSize.Height) / (float)Math.Sqrt(height);
                    if (fontSize < 9f) fontSize = 8.5f;
                    else if (fontSize < 9.5f) fontSize = 9f;
                    else if (fontSize < 10.5f) fontSize = 9.5f;
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Near;
                    font = new Font(this.Font.FontFamily, fontSize, nameFont.Style);
                }
                RectangleF nameRect = new RectangleF(new PointF(2f, 5f), nameSize);
                using (Brush nameBrush = new SolidBrush(this.ForeColor))
                    g.DrawString(name, font, nameBrush, nameRect, format);
                if (font != nameFont) font.Dispose();
                format.LineAlignment = StringAlignment.Near;
                format.Alignment = StringAlignment.Center;
                float top = nameRect.Y + nameRect.Height;
                //数量和单位
                if (string.Format("{0}", Item["amount"]) == "")
                {
                    // An empty amount is written back as 0 into Item, the same object
                    // btnItem_Click passes to WeighingForm.
                    Item["amount"] = 0;
                }
                // decimal.Round rounds halves to even. For example, 2.345 shows as 2.34 and 2.355
                // shows as 2.36.
                string amount = string.Format("{0} {1}", decimal.Round(decimal.Parse(string.Format("{0}", Item["amount"])), 2), Item["unit"]);
                // For an amount of "3.456" with unit "公斤", this line reads "3.46 公斤", drawn 18
                // pixels high at y 40.
                e.Graphics.DrawString(amount, msgFont, Brushes.Black, new RectangleF(new PointF(2f, top), new SizeF(rect.Width - 2, 18f)), format);
                //边框
                g.SmoothingMode = SmoothingMode.AntiAlias;
                Rectangle border = new Rectangle(rect.X, rect.Y, rect.Width - 1, rect.Height - 2);
                Brush brush = new SolidBrush(ColorTranslator.FromHtml("#C6A300"));
                if (mouseover && this.Equals(CurButton))
                {
                    brush.Dispose();
                    brush = new SolidBrush(ColorTranslator.FromHtml("#C6A300"));
                }
                else if (mouseover)
                {
                    brush.Dispose();
                    brush = new SolidBrush(Color.Black);
                }
                else if (this.Equals(CurButton))
                {
                    brush.Dispose();
                    brush = new SolidBrush(ColorTranslator.FromHtml("#338FCC"));
                }
                using (Pen pen = new Pen(brush))
                using (GraphicsPath path = GetRoundRectangle(border, 2))
                    g.DrawPath(pen, path);
                border = new Rectangle(border.X + 2, border.Y + 2, border.Width - 4, border.Height - 4);
                Pen focusPen = new Pen(Color.Black, 0.5f);
                focusPen.DashStyle = DashStyle.Dash;
                if (this.Focused)
                {
                    g.DrawRectangle(focusPen, border);
                }
                focusPen.Dispose();
                format.Dispose();
                brush.Dispose();
            }
            //根据过称状态获取背景图片
            private Image GetBackImg()
            {
                // A missing memo gives an empty string, and so the default background.
                string memo = string.Format("{0}", Item["memo"]);
                // Only a memo of exactly "已过称" switches the tile to the weighed background.
                switch (memo)
                {
                    case "已过称":
                        return Resources.脏台;
                }
                return Resources.空闲;
            }
            protected override void OnMouseEnter(EventArgs e)
            {
                mouseover = true;
                base.OnMouseEnter(e);
                this.Invalidate();
            }
            protected override void OnMouseLeave(EventArgs e)
            {
                mouseover = false;
                base.OnMouseLeave(e);
                this.Invalidate();
            }
            //圆角矩形路径
            private GraphicsPath GetRoundRectangle(Rectangle rectangle, int r)
            {
                // Builds the same rounded path as BillBtn.GetRoundRectangle, here for the 159 by
                // 68 border of a material tile.
                int d = 2 * r;
                GraphicsPath path = new GraphicsPath();
                path.AddLine(new Point(rectangle.X + r, rectangle.Y), new Point(rectangle.Right - r, rectangle.Y));
                path.AddArc(new Rectangle(rectangle.Right - d, rectangle.Y, d, d), 270f, 90f);
                path.AddLine(new Point(rectangle.Right, rectangle.Y + r), new Point(rectangle.Right, rectangle.Bottom - r));
                path.AddArc(new Rectangle(rectangle.Right - d, rectangle.Bottom - d, d, d), 0f, 90f);
                path.AddLine(new Point(rectangle.Right - r, rectangle.Bottom), new Point(rectangle.X + r, rectangle.Bottom));
                path.AddArc(new Rectangle(rectangle.X, rectangle.Bottom - d, d, d), 90f, 90f);
                path.AddLine(new Point(rectangle.X, rectangle.Bottom - r), new Point(rectangle.X, rectangle.Y + r));
                path.AddArc(new Rectangle(rectangle.X, rectangle.Y, d, d), 180f, 90f);
                return path;
            }
        }
    }
}
