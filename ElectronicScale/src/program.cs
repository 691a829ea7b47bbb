/*
 * Entry point: it enables visual styles, makes controls default to GDI text rendering, and runs
 * MainForm as the main window.
 */
using System;
using System.Windows.Forms;

namespace 电子秤 {
	static class Program {
		/// <summary>
		/// 应用程序的主入口点。
		/// </summary>
		[STAThread]
		static void Main() {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
	}
}
