/*
 * Stores string settings as key/value rows in the BRConfig table through the default DBHelper.
 * GetBool and GetDouble are built on GetConfig, and SetBool on SetConfig. Every key and value goes
 * through Escape before it is spliced into the SQL text, and SetConfig sends one batch that
 * updates the row when the key exists and inserts it otherwise.
 */
using System;
using System.Text;

namespace VALVINOR.BAL
{
    /// <summary>
    /// 客户端本地配置
    /// </summary>
    public class BRConfig
    {

        public static string GetConfig(string key)
        {
            // Escape doubles each single quote, so the key a'b becomes the literal 'a''b'.
            string sql = "select value from BRConfig where [key]='" + Escape(key) + "'";
            // The "as string" cast gives null when no row matches or the stored value is not a
            // string.
            return VALVINOR.Data.DBHelper.Default.ExecuteScalar(sql) as string;
        }
        public static bool GetBool(string key)
        {
            string val = BRConfig.GetConfig(key);
            // Only the exact text "1" counts as true, so null, "", "0" and "true" all give false.
            if (string.IsNullOrEmpty(val)||val !="1")
                return false;
            return true;
        }
        public static void SetBool(string key,bool value)
        {
            // Writes "1" or "0", which are the only forms GetBool reads back as true or false.
            BRConfig.SetConfig(key, value ? "1" : "0");
        }
        public static double GetDouble(string key)
        {
            string val = BRConfig.GetConfig(key);
            try
            {
                // A null, empty or unparsable value throws inside double.Parse and the catch turns
                // it into 0.
                return double.Parse(val);
            }
            catch
            {
                return 0;
            }
        }
        public static void SetConfig(string key,string value)
        {
            string safeKey = Escape(key);
            string safeValue = Escape(value);
            StringBuilder sb = new StringBuilder();
            // The existence test, the update and the insert go to the database as one batch in a
            // single ExecuteNonQuery call.
            sb.AppendLine("if exists(select 1 from BRConfig where [key]='"+safeKey+"')");
            sb.AppendLine("update BRConfig set value='" + safeValue + "' where  [key]='" + safeKey + "'");
            sb.AppendLine("else");
            sb.AppendLine("insert into BRConfig ([key],value) values ('" + safeKey + "','"+safeValue+"')");
            VALVINOR.Data.DBHelper.Default.ExecuteNonQuery(sb.ToString());
        }

        private static string Escape(string text)
        {
            // A null stays null, and concatenating null yields an empty string, so a null key or
            // value becomes the literal ''.
            return text == null ? null : text.Replace("'", "''");
        }

    }
}
