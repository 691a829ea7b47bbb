/*
 * Helpers for WinForms tests under an X server. Show stacks controls on a new form, focuses the
 * first one and pumps messages. Press and Type feed input by reflection through the protected
 * OnKeyDown and WndProc, then pump. OnScreen asks xwininfo about the window, Get reads members
 * that aren't public, and Goods builds sample data. Parallel runs are off because the tests share
 * static state such as Application.OpenForms.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives real controls under Xvfb: a shown form, key presses as the control receives them, and the message loop.
/// </summary>
public static class Ui
{
    public static Form Show(params Control[] controls)
    {
        VALVINOR.Forms.GlobalClass.RunTimeMode = true;
        Form form = new Form { Width = 400, Height = 300 };
        int top = 10;
        foreach (Control c in controls)
        {
            c.Top = top;
            c.Left = 10;
            // Each control sits 30 px below the previous one's bottom: heights 20 and 25 give tops
            // 10 and 60.
            top += c.Height + 30;
            form.Controls.Add(c);
        }
        form.Show();
        form.Activate();
        controls[0].Focus();
        Pump();
        return form;
    }

    public static void Press(Control c, Keys key)
    {
        // Calls the protected OnKeyDown directly, so KeyDown handlers run but no KeyPress follows.
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { new KeyEventArgs(key) });
        Pump();
    }

    /// <summary>Types the characters as the control receives them from the keyboard: End, then one WM_CHAR each.</summary>
    public static void Type(Control c, string text)
    {
        MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
        // 0x100 is WM_KEYDOWN, and End moves the caret past any existing text so that the typed
        // characters are appended.
        wndProc.Invoke(c, new object[] { Message.Create(c.Handle, 0x100, (IntPtr)Keys.End, IntPtr.Zero) });
        foreach (char ch in text)
        {
            // 0x102 is WM_CHAR, and pumping after each one lets handlers react before the next
            // character arrives.
            wndProc.Invoke(c, new object[] { Message.Create(c.Handle, 0x102, (IntPtr)ch, IntPtr.Zero) });
            Pump();
        }
    }

    public static void Pump()
    {
        for (int i = 0; i < 5; i++)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(10);
        }
    }

    /// <summary>Whether the X server shows the form: xwininfo reports its window IsViewable.</summary>
    public static bool OnScreen(Form form)
    {
        Process p = Process.Start(new ProcessStartInfo("xwininfo", "-id " + form.Handle) { UseShellExecute = false, RedirectStandardOutput = true });
        // Reading all output before WaitForExit keeps a full pipe from stalling xwininfo.
        string info = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return info.Contains("IsViewable");
    }

    public static T Get<T>(object o, string name)
    {
        Type t = o.GetType();
        // Walks up the base types until a property or a non-public field of that name exists;
        // public fields are skipped, and an unknown name throws.
        while (t.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance) == null && t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance) == null)
            t = t.BaseType;
        PropertyInfo p = t.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        return (T)(p != null ? p.GetValue(o, null) : t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o));
    }

    public static DataTable Goods()
    {
        DataTable t = new DataTable();
        t.Columns.Add("ID", typeof(int));
        t.Columns.Add("Code");
        t.Columns.Add("Name");
        t.Rows.Add(1, "A01", "苹果");
        t.Rows.Add(2, "A02", "香蕉");
        t.Rows.Add(3, "B01", "苹果汁");
        return t;
    }
}
