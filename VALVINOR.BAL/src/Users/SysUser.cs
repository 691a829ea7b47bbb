/*
 * Keeps the current session's user, shop, department, business-day and permission data in static
 * fields shared by the whole process. LoadPower decodes a Base64 permission string into Power
 * objects keyed by module name, marks the set as loaded and exposes its scope map, and
 * GetPowerByName and GetPowerByNO then read that set. These lookups give full rights while
 * UsePower is false and no rights until LoadPower has finished, so callers set UsePower and call
 * LoadPower first. GetPower decodes a string without touching the static state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace VALVINOR.BAL.Users
{
    /// <summary>
    /// 当前系统用户
    /// </summary>
    public class SysUser
    {
        public static bool 库存系统启用 = true;
        public static bool 配送中心启用 = false;
        public static bool 人事系统启用 = true;
        public static bool 财务系统启用 = true;

        /// <summary>
        /// 是连锁软件
        /// </summary>
        public static bool IsLianSuo = false;

        /// <summary>
        /// 是总部
        /// </summary>
        public static bool IsZongBu = false;

        /// <summary>
        /// 营业日期
        /// </summary>
        private static string _YingYeDate;

        public static string YingYeDate
        {
            get { return SysUser._YingYeDate; }
            set { SysUser._YingYeDate = value; }
        }

        private static string _BanCi;

        public static string BanCi
        {
            get { return SysUser._BanCi; }
            set { SysUser._BanCi = value; }
        }

        private static object _DepID;

        public static object DepID
        {
            get { return SysUser._DepID; }
            set { SysUser._DepID = value; }
        }

        private static string _depName;
        /// <summary>
        /// 部门名称
        /// </summary>
        public static string DepName
        {
            get { return SysUser._depName; }
            set { SysUser._depName = value; }
        }

        private static object _userID;
        /// <summary>
        /// 用户ID
        /// </summary>
        public static object UserID
        {
            get { return SysUser._userID; }
            set { SysUser._userID = value; }
        }

        private static string _userNO;
        /// <summary>
        /// 用户编号
        /// </summary>
        public static string UserNO
        {
            get { return SysUser._userNO; }
            set { SysUser._userNO = value; }
        }

        private static string _userName;
        /// <summary>
        /// 用户名
        /// </summary>
        public static string UserName
        {
            get { return SysUser._userName; }
            set { SysUser._userName = value; }
        }

        private static string _password;
        /// <summary>
        /// 密码
        /// </summary>
        public static string Password
        {
            get { return SysUser._password; }
            set { SysUser._password = value; }
        }

        private static object _shopID;
        /// <summary>
        /// 分店ID
        /// </summary>
        public static object ShopID
        {
            get { return SysUser._shopID; }
            set { SysUser._shopID = value; }
        }

        private static string _shopName;
        /// <summary>
        /// 门店名称
        /// </summary>
        public static string ShopName
        {
            get { return SysUser._shopName; }
            set { SysUser._shopName = value; }
        }


        /// <summary>
        /// Defaults to false, so until it is set every GetPowerByName or GetPowerByNO call returns
        /// full rights.
        /// </summary>
        private static bool _UsePower;
        /// <summary>
        /// 是否使用权限功能
        /// </summary>
        public static bool UsePower
        {
            get { return SysUser._UsePower; }
            set { SysUser._UsePower = value; }
        }

        /// <summary>
        /// 权限
        /// </summary>
        private static Dictionary<string, Power> _powers;

        public static Dictionary<string, Power> Powers
        {
            get { return SysUser._powers; }
            set { SysUser._powers = value; }
        }

        private static bool _isLoad = false;

        /// <summary>
        /// 是否已载入用户权限
        /// </summary>
        public static bool IsLoad
        {
            get { return _isLoad; }
        }

        /// <summary>
        /// After LoadPower this is the same dictionary object as the Scopes of the last Power
        /// added, so a change made through either one is seen by both.
        /// </summary>
        private static Dictionary<string, string> _scopes;

        /// <summary>
        /// 权限范围集合
        /// </summary>
        public static Dictionary<string, string> Scopes
        {
            get
            {
                if (_scopes == null)
                {
                    _scopes = new Dictionary<string, string>();
                }
                return _scopes;

            }
        }

        /// <summary>
        /// 载入权限信息
        /// </summary>
        /// <param name="power"></param>
        public static void LoadPower(string powerStr, string scopeStr)
        {
            // Loads all module rows through Module's parameterless GetDataTable, so the IDs in the
            // permission string can be mapped to module numbers and names.
            DataTable modTable = new Module().GetDataTable() as DataTable;
            LoadPower(powerStr, scopeStr, modTable);
        }

        public static void LoadPower(string powerStr, string scopeStr, DataTable moduleTable)
        {
            // The previous set is replaced at once, so if a later step throws, _powers stays
            // partly filled while IsLoad keeps its old value.
            _powers = new Dictionary<string, Power>();
            byte[] bytes = Convert.FromBase64String(powerStr);

            // Each record is three bytes: a two-byte module ID read by BitConverter in the
            // machine's byte order, then the flag byte. Trailing bytes too short for a full record
            // are skipped. Example on a little-endian machine: 05 00 07 is module 5 with Execute,
            // Add and Edit.
            for (int i = 0; i + 3 <= bytes.Length; i += 3)
            {
                //获取模块主键
                short modID = BitConverter.ToInt16(bytes, i);
                DataRow[] rows = moduleTable.Select("ID=" + modID.ToString());
                // IDs with no module row are skipped silently.
                if (rows.Length > 0)
                {
                    //获取权限值
                    DataRow row = rows[0];
                    // Every Power gets the same scope text, so a scopeStr that the Power
                    // constructor rejects stops the load at the first matching module.
                    Power power = new Power(row["NO"].ToString(), row["Name"].ToString(), bytes[i + 2], scopeStr);
                    // Keyed by module name; Dictionary.Add throws ArgumentException if two records
                    // resolve to the same name.
                    _powers.Add(row["Name"].ToString(), power);
                    // Ends up pointing at the map of the last Power added. When no record matches,
                    // the earlier scope map stays.
                    _scopes = power.Scopes;
                }
            }
            _isLoad = true;
        }

        /// <summary>
        /// 获得指定模块的权限
        /// </summary>
        /// <param name="powerStr"></param>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        public static Power GetPower(string powerStr, string moduleName)
        {
            // A null or empty string skips decoding and falls through to a Power with no rights.
            if (!string.IsNullOrEmpty(powerStr))
            {
                byte[] bytes = Convert.FromBase64String(powerStr);
                // The module table is queried again on every call, and the result is built from
                // this string alone, with no scopes.
                DataTable modTable = new Module().GetDataTable() as DataTable;

                for (int i = 0; i + 3 <= bytes.Length; i += 3)
                {
                    //获取模块主键
                    short modID = BitConverter.ToInt16(bytes, i);
                    DataRow[] rows = modTable.Select("ID=" + modID.ToString());
                    if (rows.Length > 0)
                    {
                        //获取权限值
                        DataRow row = rows[0];
                        Power power = new Power(row["NO"].ToString(), row["Name"].ToString(), bytes[i + 2], "");
                        // The first record whose module name matches is returned, and later
                        // records for the same name are ignored.
                        if (row["Name"].ToString() == moduleName)
                            return power;
                    }
                }
            }
            return new Power();
        }

        /// <summary>
        /// 通过模块得到权限
        /// </summary>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        public static Power GetPowerByName(string moduleName)
        {
            // The UsePower check comes first, so an unloaded set still yields full rights while
            // permissions are off.
            if (!UsePower)
            {
                return Power.GetMaxPower();
            }
            if (!IsLoad)
            {
                return new Power();
            }
            if (_powers.ContainsKey(moduleName))
            {
                // The defaults are new objects, but a hit returns the stored Power itself, so
                // setting its properties changes the loaded permissions.
                return _powers[moduleName];
            }
            return new Power();
        }

        /// <summary>
        /// 通过模块编号得到权限
        /// </summary>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        public static Power GetPowerByNO(string no)
        {
            if (!UsePower)
            {
                return Power.GetMaxPower();
            }
            if (!IsLoad)
            {
                return new Power();
            }
            // Linear scan comparing module numbers. If several modules share a number, the one met
            // first in the dictionary's enumeration is returned.
            foreach (KeyValuePair<string, Power> p in _powers)
            {
                if (p.Value.NO == no)
                {
                    return p.Value;
                }
            }
            return new Power();
        }
    }
}
