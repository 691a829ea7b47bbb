/*
 * Reads and writes settings in the Sys_BRConfig table and caches every value it reads or writes in
 * the shared static dictionary Connfigs. GetConfig checks the cache first, so after the first
 * lookup a key never reaches the database again in this process. SetConfig writes to the database
 * and then updates the cache, and LoadAllConfigs can fill the cache in one query. The overloads
 * without a helper use LocalHelper (or a copy of its connection string) and close the connection
 * in finally, while the overloads that take a helper leave the connection to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VALVINOR.Data;
using VALVINOR.Common;
using System.Data.Common;

namespace VALVINOR.BAL
{
    public class BRConfigEx
    {
        /// <summary>
        /// Backing field for ZBHelper; null until the getter or setter first runs.
        /// </summary>
        private static DBHelper _ZBHelper;
        /// <summary>
        /// 获取 服务器数据链接
        /// </summary>
        /// <value>The RENRERA helper.</value>
        public static DBHelper ZBHelper
        {
            get
            {
                // On first read this falls back to DBHelper.Default, and the setter can replace it
                // with another helper.
                if (_ZBHelper == null)
                    _ZBHelper = DBHelper.Default;
                return BRConfigEx._ZBHelper;
            }
            set { BRConfigEx._ZBHelper = value; }
        }
        private static DBHelper _LocalHelper;
        /// <summary>
        /// 获取 本机或局域网访问的数据链接
        /// </summary>
        /// <value>The local helper.</value>
        public static DBHelper LocalHelper
        {
            get
            {
                // Created as a separate DBHelper instance from the default connection string,
                // unless a helper is assigned through the setter first.
                if (_LocalHelper == null)
                    _LocalHelper = new DBHelper(DBHelper.Default.ConnStr);
                return BRConfigEx._LocalHelper;
            }
            set { BRConfigEx._LocalHelper = value; }
        }
        /// <summary>
        /// 获取Bool类型的配置
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool GetBool(string key)
        {

            // Uses the shared LocalHelper and closes its connection afterwards.
            DBHelper helper = BRConfigEx.LocalHelper;
            try
            {
                return GetBool(key, helper);
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                helper.CloseConnection();
            }
        }
        /// <summary>
        /// 获取Bool类型的配置
        /// </summary>
        /// <param name="key"></param>
        /// <param name="helper"></param>
        /// <returns></returns>
        public static bool GetBool(string key, DBHelper helper)
        {
            string val = BRConfigEx.GetConfig(key, helper);
            // Any value other than the exact text "1", including the empty string cached for a
            // missing key, reads as false.
            if (string.IsNullOrEmpty(val) || val != "1")
                return false;
            return true;
        }
        /// <summary>
        /// 设置Bool类型的配置
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SetBool(string key, bool value)
        {
            // Goes through SetConfig with LocalHelper, so the cache is updated as well.
            SetBool(key, value, LocalHelper);
        }
        /// <summary>
        /// 设置Bool类型的配置
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="helper"></param>

        public static void SetBool(string key, bool value, DBHelper helper)
        {
            BRConfigEx.SetConfig(key, value ? "1" : "0",helper);
        }
        /// <summary>
        /// 获取Double类型的配置
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static double GetDouble(string key)
        {
            // Uses the shared LocalHelper and closes its connection when the lookup finishes.
            DBHelper helper = BRConfigEx.LocalHelper;
            try
            {
                return GetDouble(key, helper);
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                helper.CloseConnection();
            }
         }
        /// <summary>
        /// 获取Double类型的配置
        /// </summary>
        /// <param name="key"></param>
        /// <param name="helper"></param>
        /// <returns></returns>
        public static double GetDouble(string key, DBHelper helper)
        {
            // A missing key comes back as "", which fails to parse, so the result is 0.
            string val = BRConfigEx.GetConfig(key, helper);
            try
            {
                return double.Parse(val);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// 获取字符型
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetConfig(string key)
        {
            // Unlike the other one-argument overloads, this one builds a new DBHelper from
            // LocalHelper's connection string instead of using LocalHelper itself.
            DBHelper helper = new DBHelper(LocalHelper.ConnStr);
            try
            {
                return GetConfig(key, helper);
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                helper.CloseConnection();
            }
        }
        /// <summary>
        /// 获取字符型
        /// </summary>
        /// <param name="key"></param>
        /// <param name="helper"></param>
        /// <returns></returns>
        public static string GetConfig(string key, DBHelper helper)
        {
            // A cache hit skips the database, so a value changed in the table by someone else is
            // not seen until Connfigs is replaced.
            if (Connfigs.ContainsKey(key))
                return Connfigs[key];
            string sql = "select [Value] from Sys_BRConfig where [Key]=" + Util.FormatParamVal(key);
            object ret = helper.ExecuteScalar(sql);
            // Formatting turns null (no row) and DBNull into "", so a missing key is cached as an
            // empty string.
            string val = string.Format("{0}", ret);
            Connfigs.Add(key, val);
            return val;
        }
        /// <summary>
        /// 获取字符型
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetConfig(string key, DBHelper helper,DbTransaction tran)
        {
            // Same cache-first lookup as the two-argument overload, but the query runs inside the
            // caller's transaction.
            if (Connfigs.ContainsKey(key))
                return Connfigs[key];
            string sql = "select [Value] from Sys_BRConfig where [Key]=" + Util.FormatParamVal(key);
            object ret = helper.ExecuteScalar(sql,tran);
            string val = string.Format("{0}", ret);
            Connfigs.Add(key, val);
            return val;
        }

        /// <summary>
        /// 设置字符型值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SetConfig(string key, string value)
        {

            DBHelper helper = LocalHelper;
            try
            {
                SetConfig(key, value,helper);
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                helper.CloseConnection();
            }
        }
        /// <summary>
        /// 设置字符型值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="helper"></param>
        public static void SetConfig(string key, string value, DBHelper helper)
        {
            string strSql = string.Format("select 1 from Sys_BRConfig where [Key]={0}", Util.FormatParamVal(key));
            // Returns null when no row has this key, which selects the insert branch.
            object ret = helper.ExecuteScalar(strSql);
            if (ret == null || ret is DBNull)
            {
                // A new Guid is generated for the ID column of each inserted row.
                strSql = string.Format("Insert Into Sys_BRConfig ([ID],[Key],[Value]) values({0},{1},{2})", Util.FormatParamVal(Guid.NewGuid()), Util.FormatParamVal(key), Util.FormatParamVal(value));
            }
            else 
            {
                // The format arguments are key then value, so {1} places the value in the SET
                // clause and {0} places the key in the WHERE clause.
                strSql = string.Format("Update Sys_BRConfig set [Value]={1} where [Key]={0}", Util.FormatParamVal(key), Util.FormatParamVal(value));
            }
            helper.ExecuteNonQuery(strSql);
            // The cache is updated only after ExecuteNonQuery returns; if the write throws, the
            // cached value is left as it was.
            if (!Connfigs.ContainsKey(key))
                Connfigs.Add(key, value);
            else Connfigs[key] = value;
        }

        /// <summary>
        /// 获取 配置缓存
        /// </summary>
        /// <value>The connfigs.</value>
        public static Dictionary<string, string> Connfigs
        {
            get
            {
                // Created lazily and shared by all callers and all helpers.
                if (_connfigs == null)
                    _connfigs = new Dictionary<string, string>();
                return BRConfigEx._connfigs;
            }
            set { BRConfigEx._connfigs = value; }
        }
        private static Dictionary<string, string> _connfigs;
        /// <summary>
        /// 载入所有的系统配置
        /// </summary>
        public static void LoadAllConfigs()
        {
            string sql = "select [Value],[Key] from Sys_BRConfig";
            // Runs on LocalHelper and does not close its connection.
            DataTable table = LocalHelper.ExecuteDataSet(sql).Tables[0];
            foreach (DataRow row in table.Rows)
            {
                string key = row["Key"] as string;
                // Keys already in the cache keep their cached value, and a DBNull value is cached
                // as null because of the "as string" cast.
                if (!Connfigs.ContainsKey(key))
                {
                    Connfigs.Add(key, row["Value"] as string);
                }
            }
        }
    }
}
