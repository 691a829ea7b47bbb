/*
 * Lets the user choose a serial port and baud rate and opens or closes the scale connection
 * through NorvoNexScales. Each click of the single button writes port, baud, caption and port
 * state through Config, and the constructor reads them back so the form reopens in the saved
 * state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace 电子秤
{
public class settingForm : System.Windows.Forms.Form
{
	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.ComboBox comb_Port;
	private System.Windows.Forms.Label label2;
	private System.Windows.Forms.ComboBox comb_Baudrate;
	private System.Windows.Forms.Button btn_Connect;
	private System.Windows.Forms.Timer timer1;
	private System.ComponentModel.IContainer components = null;
	#region 电子秤
	
	public settingForm()
	{
		InitializeComponent();
		
		
		comb_Port.Text = string.Format("{0}", Config.GetConfig("strPort") ?? "COM2");
		comb_Baudrate.Text = string.Format("{0}", Config.GetConfig("strBaudrate") ?? "9600");
		// Port and baud start as saved, COM2 and 9600 until they are saved; only the saved
		// portState changes the start-up caption and locks the combos.
		if (string.Format("{0}", Config.GetConfig("portState"))== "开启")
		{
			btn_Connect.Text = "关闭端口";
			comb_Port.Enabled = false;
			comb_Baudrate.Enabled = false;
		}
	}
	
	/// <summary>
	/// The button caption doubles as the connection state: its text picks connect or disconnect
	/// below, so the captions set here and in the constructor must match these literals.
	/// </summary>
	private void btn_Connect_Click(object sender, System.EventArgs e)
	{
		String strCaption = btn_Connect.Text;
		String strPort = comb_Port.Text;
		// An empty or non-numeric baud text gives 0, which the scale refuses to connect with.
		Int32 nBaudrate;
		Int32.TryParse(comb_Baudrate.Text, out nBaudrate);
		if (strCaption == "连接端口")
		{
			Config.SetConfig("portState", "关闭");
			Config.SetConfig("strCaption", strCaption);
			Config.SetConfig("strPort", strPort);
			// strCaption is the caption as read before the click, so even after a successful
			// connect the saved value is still the connect literal.
			Config.SetConfig("strBaudrate", nBaudrate);
			// portState is stored as closed before the attempt and switched to open only once
			// EB_Connect returns true.
			if (电子秤.Utils.NorvoNexScales.EB_Connect(strPort, nBaudrate))
			{
				btn_Connect.Text = "关闭端口";
				comb_Port.Enabled = false;
				comb_Baudrate.Enabled = false;
				Config.SetConfig("portState", "开启");
				Config.SetConfig("strCaption", strCaption);
				Config.SetConfig("strPort", strPort);
				Config.SetConfig("strBaudrate", nBaudrate);
			}
			else
				MessageBox.Show("open port fail");
		}
		else
		{
			if (strCaption == "关闭端口")
			{
				Config.SetConfig("portState", "关闭");
				Config.SetConfig("strCaption", strCaption);
				Config.SetConfig("strPort", strPort);
				Config.SetConfig("strBaudrate", nBaudrate);
			}
			Config.SetConfig("portState", "关闭");
			Config.SetConfig("strCaption", strCaption);
			Config.SetConfig("strPort", strPort);
			Config.SetConfig("strBaudrate", nBaudrate);
			// Any caption other than the connect literal ends up here. The port is disconnected,
			// the button returns to its connect caption and the combos are unlocked, even if no
			// connection was open.
			电子秤.Utils.NorvoNexScales.EB_Disconnect();
			btn_Connect.Text = "连接端口";
			comb_Port.Enabled = true;
			comb_Baudrate.Enabled = true;
		}
	}
	#endregion
	
	
	
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null)) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}
	/// <summary>
	/// Both combos keep the default editable style, so typed text is accepted as well as list
	/// items. The baud list ends in an empty entry, which parses to 0 in the click handler.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(settingForm));
		this.label1 = new System.Windows.Forms.Label();
		this.comb_Port = new System.Windows.Forms.ComboBox();
		this.label2 = new System.Windows.Forms.Label();
		this.comb_Baudrate = new System.Windows.Forms.ComboBox();
		this.btn_Connect = new System.Windows.Forms.Button();
		this.timer1 = new System.Windows.Forms.Timer(this.components);
		this.SuspendLayout();
		// 
		// label1
		// 
		this.label1.AutoSize = true;
		this.label1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
		this.label1.Location = new System.Drawing.Point(22, 21);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(48, 16);
		this.label1.TabIndex = 0;
		this.label1.Text = "端口:";
		// 
		// comb_Port
		// 
		this.comb_Port.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
		this.comb_Port.FormattingEnabled = true;
		this.comb_Port.Items.AddRange(new object[] {
			"COM1",
			"COM2",
			"COM3",
			"COM4",
			"COM5",
			"COM6"});
		this.comb_Port.Location = new System.Drawing.Point(73, 18);
		this.comb_Port.Name = "comb_Port";
		this.comb_Port.Size = new System.Drawing.Size(121, 24);
		this.comb_Port.TabIndex = 1;
		// 
		// label2
		// 
		this.label2.AutoSize = true;
		this.label2.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
		this.label2.Location = new System.Drawing.Point(210, 21);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(64, 16);
		this.label2.TabIndex = 0;
		this.label2.Text = "波特率:";
		// 
		// comb_Baudrate
		// 
		this.comb_Baudrate.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
		this.comb_Baudrate.FormattingEnabled = true;
		this.comb_Baudrate.Items.AddRange(new object[] {
			"2400",
			"4800",
			"9600",
			"19200",
			"38400",
			"57600",
			"115200",
			""});
		this.comb_Baudrate.Location = new System.Drawing.Point(278, 18);
		this.comb_Baudrate.Name = "comb_Baudrate";
		this.comb_Baudrate.Size = new System.Drawing.Size(121, 24);
		this.comb_Baudrate.TabIndex = 1;
		// 
		// btn_Connect
		// 
		this.btn_Connect.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
		this.btn_Connect.Location = new System.Drawing.Point(443, 15);
		this.btn_Connect.Name = "btn_Connect";
		this.btn_Connect.Size = new System.Drawing.Size(124, 28);
		this.btn_Connect.TabIndex = 2;
		this.btn_Connect.Text = "连接端口";
		this.btn_Connect.UseVisualStyleBackColor = true;
		this.btn_Connect.Click += new System.EventHandler(this.btn_Connect_Click);
		// 
		// settingForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(600, 236);
		this.Controls.Add(this.btn_Connect);
		this.Controls.Add(this.comb_Baudrate);
		this.Controls.Add(this.comb_Port);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.label1);
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.Name = "settingForm";
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "电子秤及基础设置";
		this.ResumeLayout(false);
		this.PerformLayout();

	}
}
}
