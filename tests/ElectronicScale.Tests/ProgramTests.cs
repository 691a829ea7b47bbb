/*
 * Drives the scale terminal's sign-in and serial-port screens end to end, against the local server
 * that Terminal.Reset restarts before each test. Results are read back through Config, which the
 * windows and the tests share. Each test builds real forms and presses their buttons with
 * PerformClick. Terminal closes any message box that opens and records its text, so assertions can
 * check both the stored settings and what a user would have been told.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using 电子秤;

public class SignInTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this constructor gives each one a fresh
    /// server, cleared settings, no weight file and a disconnected scale.
    /// </summary>
    public SignInTests() { Terminal.Reset(); }

    [Fact]
    public void SignInStoresTheUserBookAndStore()
    {
        using (MainForm form = Terminal.SignIn())
        {
            Assert.Equal("U1", Config.GetConfig("UserId").ToString());
            Assert.Equal("张三", Config.GetConfig("UserName").ToString());
            Assert.Equal("13800000000", Config.GetConfig("UserPhone").ToString());
            Assert.Equal("E1", Config.GetConfig("EnterpriseId").ToString());
            Assert.Equal("示例餐饮有限公司", Config.GetConfig("EnterpriseName").ToString());
            // Only the token's length is pinned; its value is not fixed here.
            Assert.Equal(32, Config.GetConfig("Token").ToString().Length);
            Assert.Equal("AB1", Config.GetConfig("ab_id").ToString());
            Assert.Equal("示例账套", Config.GetConfig("Account").ToString());
            Assert.Equal("S1", Config.GetConfig("house_id").ToString());
            Assert.Equal("人民路店", Config.GetConfig("house_name").ToString());
            ComboBox shops = Terminal.Get<ComboBox>(form, "cmbShop");
            Assert.Equal(new[] { "人民路店", "解放路店" }, shops.Items.Cast<object>().Select(o => o.ToString()).ToArray());
            // Changing the shop combo's selection is enough to rewrite house_id; no other action
            // is needed.
            shops.SelectedIndex = 1;
            Assert.Equal("S2", Config.GetConfig("house_id").ToString());
            Assert.True(Terminal.Get<Button>(form, "btnDelivery").Enabled);
        }
    }

    [Fact]
    public void AWrongPasswordOrAnEmptyFieldIsRefused()
    {
        // A message box is modal, and the Terminal timer keeps ticking inside its message loop, so
        // each box shown during sign-in gets closed and the call returns.
        Terminal.CloseMessagesDuring(() =>
        {
            Terminal.SignIn(password: "wrong").Dispose();
            Terminal.SignIn(password: "").Dispose();
        });
        // The order matters: the wrong password is tried first, then the empty one.
        Assert.Equal(new[] { "账号或密码错误", "请输入账号和密码" }, Terminal.Messages.ToArray());
        // No attempt succeeded and Reset cleared the settings, so no token was ever stored.
        Assert.Null(Config.GetConfig("Token"));
    }

    [Fact]
    public void TheSavedScalePortConnectsAtStartOrIsClosed()
    {
        // The port settings are saved before MainForm is built, because the form's constructor
        // reads them to connect at start.
        Config.SetConfig("portState", "开启");
        Config.SetConfig("strPort", "COM3");
        Config.SetConfig("strBaudrate", 19200);
        Terminal.PutOnScale(1.5m);
        new MainForm().Dispose();
        // The 1.5 written by PutOnScale is read back, which shows that the saved port was opened.
        Assert.Equal(1.5m, 电子秤.Utils.NorvoNexScales.EB_GetWeight());
        Assert.Equal("开启", Config.GetConfig("portState").ToString());
        using (settingForm form = new settingForm())
            Assert.Equal("COM3 19200", Terminal.Get<ComboBox>(form, "comb_Port").Text + " " + Terminal.Get<ComboBox>(form, "comb_Baudrate").Text);

        电子秤.Utils.NorvoNexScales.EB_Disconnect();
        Assert.Equal(0m, 电子秤.Utils.NorvoNexScales.EB_GetWeight());
        // With an empty saved port, the next MainForm does not connect and records the state as
        // closed.
        Config.SetConfig("strPort", "");
        new MainForm().Dispose();
        Assert.Equal("关闭", Config.GetConfig("portState").ToString());
    }

    [Fact]
    public void ScalePortConnectsAndDisconnects()
    {
        using (settingForm form = new settingForm())
        {
            // Showing the form matters, because PerformClick does nothing on a button that cannot
            // be selected, and a hidden button cannot be.
            form.Show();
            Button connect = Terminal.Get<Button>(form, "btn_Connect");
            ComboBox baud = Terminal.Get<ComboBox>(form, "comb_Baudrate");
            // Picking the blank baud entry makes the connect attempt fail, so the button keeps its
            // connect caption.
            baud.SelectedIndex = baud.Items.IndexOf("");
            Terminal.CloseMessagesDuring(connect.PerformClick);
            Assert.Equal(new[] { "open port fail" }, Terminal.Messages.ToArray());
            Assert.Equal("连接端口", connect.Text);
            baud.Text = "9600";
            connect.PerformClick();
            Assert.Equal("开启", Config.GetConfig("portState").ToString());
            // COM2 is whatever comb_Port held from the start; the test never sets it.
            Assert.Equal("COM2", Config.GetConfig("strPort").ToString());
            Assert.Equal("关闭端口", connect.Text);
            Assert.False(Terminal.Get<ComboBox>(form, "comb_Port").Enabled);
            // A second settings window reads the saved open state and shows the close caption
            // straight away.
            using (settingForm again = new settingForm())
                Assert.Equal("关闭端口", Terminal.Get<Button>(again, "btn_Connect").Text);
            connect.PerformClick();
            Assert.Equal("关闭", Config.GetConfig("portState").ToString());
            Assert.Equal("连接端口", connect.Text);
        }
    }
}
