/*
 * A form whose only control is a list view filling the whole client area, with one row added per
 * element of a JSON array, showing that element's type_name value.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace 电子秤
{
public class TypeForm : System.Windows.Forms.Form
{
	private JArray _item;
	private System.Windows.Forms.ListView listView1;
	private System.ComponentModel.IContainer components = null;
	public TypeForm()
	{
		InitializeComponent();
	}
	
	
	public JArray Item
	{
		get{ return  _item; }
		// Assigning null only clears the stored array. A non-null array is stored and its rows are
		// appended to the rows already in the list view.
		set{
			_item = value;
			if (value != null)
			{
				LoadData(value);
			}
		}
	}
	
	public void LoadData(JArray value)
	{
		listView1.BeginUpdate();
		foreach (var item in value) {
			// Every element must be a JSON object or the cast throws; a missing type_name formats
			// as an empty row text.
			JObject o = (JObject)item;
			var lvi = new ListViewItem();
			lvi.Text = string.Format("{0}",o["type_name"]);
			listView1.Items.Add(lvi);
		}
		listView1.EndUpdate();
	}
	
	void ListView1SelectedIndexChanged(object sender, EventArgs e)
	{
		
	}
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null)) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}
	private void InitializeComponent()
	{
		this.listView1 = new System.Windows.Forms.ListView();
		this.SuspendLayout();
		// 
		// listView1
		// 
		this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
		this.listView1.Location = new System.Drawing.Point(0, 0);
		this.listView1.Name = "listView1";
		this.listView1.Size = new System.Drawing.Size(323, 280);
		this.listView1.TabIndex = 0;
		this.listView1.UseCompatibleStateImageBehavior = false;
		this.listView1.SelectedIndexChanged += new System.EventHandler(this.ListView1SelectedIndexChanged);
		// 
		// TypeForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(323, 280);
		this.Controls.Add(this.listView1);
		this.Name = "TypeForm";
		this.Text = "TypeForm";
		this.ResumeLayout(false);
	}
}
}
