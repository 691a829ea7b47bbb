/*
 * Binds the Sys_Module table, keyed by ID, to the default database helper, and offers module
 * queries that pass NO to the base two-argument GetDataTable and a parent-menu query that filters
 * on IsLeaf.
 */
using VALVINOR.Data;

namespace VALVINOR.BAL.Users
{
    /// <summary>
    /// 模块, 菜单数据类
    /// </summary>
    public class Module : HandlerOneBAL
    {
        protected override VALVINOR.Data.TableHandler CreateTableHandler()
        {
            VALVINOR.Data.TableHandler handler = new VALVINOR.Data.TableHandler("Sys_Module", "ID", VALVINOR.Data.DBHelper.Default);
            handler.IsAuto = true;
            return handler;
        }

        /// <summary>
        /// 载入指定模块的数据
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public override object GetDataTable(string where)
        {
            return base.GetDataTable(where, "NO");
        }

        /// <summary>
        /// 取出父菜单数据
        /// </summary>
        /// <returns></returns>
        public object GetFatherModule()
        {
            // Goes through the override above, so parent rows also get the NO argument.
            return this.GetDataTable("IsLeaf <> 1 ");
        }
    }
}
