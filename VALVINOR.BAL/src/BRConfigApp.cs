/*
 * Reads and writes appSettings entries in the configuration file of the running executable. Each
 * GetConfig and SetConfig call opens that file again, so a read sees any value already saved.
 * GetBool, GetDouble and SetBool sit on top of these two calls and use the same "1"/"0" convention
 * as the database-backed settings classes.
 */
using System.Configuration;
using System.Windows.Forms;

namespace VALVINOR.BAL
{
    /// <summary>
    /// 快速切割系统配置信息
    /// </summary>
    public class BRConfigApp
    {
        public static bool GetBool(string key)
        {
            string val = BRConfigApp.GetConfig(key);
            // True only for the exact text "1".
            if (string.IsNullOrEmpty(val) || val != "1")
                return false;
            return true;
        }
        public static void SetBool(string key, bool value)
        {
            BRConfigApp.SetConfig(key, value ? "1" : "0");
        }
        public static double GetDouble(string key)
        {
            string val = BRConfigApp.GetConfig(key);
            try
            {
                // A missing key gives "", which double.Parse rejects, so the catch returns 0.
                return double.Parse(val);
            }
            catch
            {
                return 0;
            }
        }
        public static string GetConfig(string key)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(Application.ExecutablePath);
            // A missing key yields an empty string rather than null.
            if (config.AppSettings.Settings[key] == null)
                return "";
            return config.AppSettings.Settings[key].Value;
        
        }

        public static void SetConfig(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(Application.ExecutablePath);
            // Adds the entry when it is missing and otherwise overwrites its value.
            if (config.AppSettings.Settings[key] == null)
                config.AppSettings.Settings.Add(key, value);
            else config.AppSettings.Settings[key].Value = value;
            // Modified mode writes only the changed settings back to the configuration file.
            config.Save(ConfigurationSaveMode.Modified);
        }
    }
}
