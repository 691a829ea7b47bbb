/*
 * Binds the Sys_ScopeSource table, keyed by ID, to the default database helper, and reads
 * key/display column pairs from any named table.
 */
namespace VALVINOR.BAL.Users
{
    /// <summary>
    /// 范围源
    /// </summary>
    public class ScopeSource : HandlerOneBAL
    {
        protected override VALVINOR.Data.TableHandler CreateTableHandler()
        {
            VALVINOR.Data.TableHandler handler = new VALVINOR.Data.TableHandler("Sys_ScopeSource", "ID", VALVINOR.Data.DBHelper.Default);
            handler.IsAuto = true;
            return handler;
        }

        /// <summary>
        /// 获得范围数据表
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="keyField">key的列名</param>
        /// <param name="displayField">显示字段的列名</param>
        /// <returns></returns>
        public object GetScope(string tableName, string keyField,
            string displayField)
        {
            // Table and column names go into the SQL text as given. GetScope("Dept", "DeptID",
            // "DeptName") runs "select DeptID as ID,DeptName as Display from Dept" and returns the
            // first result table.
            string sql = string.Format("select {1} as ID,{2} as Display from {0}",
                tableName, keyField, displayField);
            return this.Handler.DBHelper.ExecuteDataSet(sql).Tables[0];
        }
    }
}
