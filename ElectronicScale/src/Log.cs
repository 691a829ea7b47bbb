/*
 * Appends one line per message to log.txt in the program's startup folder, prefixed with the local
 * time as yyyy-MM-dd HH:mm:ss and written as UTF-8.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace 电子秤
{
    /// <summary>
    /// 日志: 写到程序目录下的 log.txt
    /// </summary>
    public class Log
    {
        public static void Write(string message)
        {
            File.AppendAllText(Path.Combine(Application.StartupPath, "log.txt"),
                string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, message, Environment.NewLine), System.Text.Encoding.UTF8);
        }
    }
}
