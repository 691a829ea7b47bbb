/*
 * Starts an external server process on a loopback port chosen once per run, seeds it afresh on
 * every Reset, and points the terminal's Config at it. It then drives WinForms windows the way a
 * user would. Tests call Reset first. SignIn, Get and Call reach controls and private members by
 * reflection. When and CloseMessagesDuring use WinForms timers that tick inside modal loops to
 * close message boxes, recording their text in Messages. The assembly attribute runs tests one at
 * a time, because the server, Messages and Config are shared static state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using 电子秤;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the 物料管家 stand-in for the tests (fresh seed data for each test) and drives the terminal's
/// windows the way a user does: sign-in through MainForm, dialogs answered from a timer.
/// </summary>
public static class Terminal
{
    /// <summary>
    /// The server executable and the seed file are expected beside the test assembly.
    /// </summary>
    private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// The port is picked once, when the class is first used, so every restart of the server reuses
    /// the same address.
    /// </summary>
    private static readonly int Port = FreePort();
    private static Process server;
    /// <summary>
    /// Holds the texts of the message boxes the helpers closed, in closing order; Reset empties it.
    /// </summary>
    public static readonly List<string> Messages = new List<string>();

    public static string WebSite
    {
        get { return "http://127.0.0.1:" + Port + "/"; }
    }

    /// <summary>Restarts the server on its port with the seed, and empties the terminal's settings.</summary>
    public static void Reset()
    {
        // The previous server is killed first so the new one can bind the same port.
        Stop(null, null);
        // Removing the handler before adding it keeps a single DomainUnload handler however many
        // times Reset runs, so the last server is killed when the domain unloads.
        AppDomain.CurrentDomain.DomainUnload -= Stop;
        AppDomain.CurrentDomain.DomainUnload += Stop;
        server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, "WuliaoServer.exe") + "\" " + Port + " \"" + Path.Combine(Folder, "seed.json") + "\"") { UseShellExecute = false });
        // Polls the ping address up to 100 times, 100 ms apart (about ten seconds), before giving
        // up.
        for (int i = 0; !Answers(); i++)
        {
            if (i == 100) throw new InvalidOperationException("the 物料管家 stand-in does not answer");
            System.Threading.Thread.Sleep(100);
        }
        // Settings are cleared before webSite is set again, so nothing from an earlier test leaks
        // through while the terminal still finds the server.
        Config.Clear();
        Config.SetConfig("webSite", WebSite);
        Messages.Clear();
        File.Delete(Path.Combine(Application.StartupPath, "weight.txt"));
        电子秤.Utils.NorvoNexScales.EB_Disconnect();
    }

    private static void Stop(object sender, EventArgs e)
    {
        if (server != null && !server.HasExited)
            server.Kill();
    }

    private static bool Answers()
    {
        try
        {
            // Only a WebException counts as not answering yet; any other exception from the call
            // propagates out of Reset.
            Http.PostUrl(WebSite + "ping", "");
            return true;
        }
        catch (WebException)
        {
            return false;
        }
    }

    private static int FreePort()
    {
        // Binding port 0 lets the OS pick a free port; the listener is stopped at once so the
        // server can take the port.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>Signs in through the main window as a user does; returns the window.</summary>
    public static MainForm SignIn(string account = "13800000000", string password = "123456")
    {
        MainForm form = new MainForm();
        // The form is shown so the login button can be selected, which PerformClick needs.
        form.Show();
        Get<TextBox>(form, "txtAccount").Text = account;
        Get<TextBox>(form, "txtPwd").Text = password;
        Get<Button>(form, "btnLogin").PerformClick();
        // Pumping lets the messages queued by the click run before the form is handed back.
        Pump();
        return form;
    }

    public static void PutOnScale(decimal kilograms)
    {
        // Invariant culture keeps a dot as the decimal separator whatever the machine's locale.
        File.WriteAllText(Path.Combine(Application.StartupPath, "weight.txt"), kilograms.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>Once a window of type T opens, runs the answer on it; message boxes met meanwhile are noted and closed.</summary>
    public static void When<T>(Action<T> answer) where T : Form
    {
        // A WinForms timer ticks on the UI thread, so it fires only while a message loop runs, for
        // instance inside a modal dialog the test has opened.
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            CloseMessageBoxes();
            T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
            if (form == null) return;
            // The timer stops before the answer runs, so the answer runs once even if it opens
            // more windows.
            timer.Stop();
            answer(form);
        };
        timer.Start();
    }

    /// <summary>Notes and closes the message boxes that open while the action runs.</summary>
    public static void CloseMessagesDuring(Action action)
    {
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) => CloseMessageBoxes();
        timer.Start();
        // The finally block stops the timer even when the action throws.
        try { action(); }
        finally { timer.Stop(); }
    }

    private static void CloseMessageBoxes()
    {
        // Boxes are matched by type name and copied into a list first, because closing one changes
        // Application.OpenForms while it is being enumerated.
        foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
        {
            FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            // The private msgbox_text field is preferred; without it, the window's caption is
            // recorded.
            Messages.Add(text != null ? (string)text.GetValue(box) : box.Text);
            box.Close();
        }
    }

    public static void Pump()
    {
        // Runs five rounds of DoEvents with 10 ms pauses, about 50 ms in all.
        for (int i = 0; i < 5; i++)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(10);
        }
    }

    public static T Get<T>(object o, string name)
    {
        // Walks up the base types because GetField and GetProperty do not return private members
        // declared on a base class.
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
            // Fields are tried before properties; a static field is read with a null target.
            if (f != null) return (T)f.GetValue(f.IsStatic ? null : o);
            PropertyInfo p = t.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (p != null) return (T)p.GetValue(o, null);
        }
        // Throws when neither a field nor a property of that name exists anywhere in the type
        // chain.
        throw new MissingMemberException(o.GetType().Name, name);
    }

    public static object Call(object o, string name, params object[] args)
    {
        return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
    }

    /// <summary>The JSON objects held by the tiles a page helper laid out in the panel.</summary>
    public static JObject[] Tiles(Form form, string panel, string property)
    {
        Panel p = Get<Panel>(form, panel);
        // An empty panel yields no tiles. Otherwise the tiles are the children of the panel's
        // first control, the page container, that expose the named property.
        if (p.Controls.Count == 0) return new JObject[0];
        return p.Controls[0].Controls.Cast<Control>().Where(c => c.GetType().GetProperty(property) != null)
            .Select(c => (JObject)c.GetType().GetProperty(property).GetValue(c, null)).ToArray();
    }

    public static Control Tile(Form form, string panel, string text)
    {
        // Returns the first tile with any JObject property whose JSON text contains the given
        // text; First throws if none matches.
        return Get<Panel>(form, panel).Controls[0].Controls.Cast<Control>().First(c =>
            c.GetType().GetProperties().Any(p => p.PropertyType == typeof(JObject) && ((JObject)p.GetValue(c, null)).ToString().Contains(text)));
    }
}
