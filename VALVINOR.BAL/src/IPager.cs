using System.Data;

namespace VALVINOR.BAL
{
    /// <summary>
    /// 分页操作接口
    /// </summary>
    public interface IPager
    {
        /// <summary>
        /// 获取符合条件的记录数
        /// </summary>
        /// <param name="where"></param>
        int GetCount(string where);

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="where"></param>
        /// <param name="orderBy"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        System.Data.DataTable GetDataTable(string where, string orderBy,
         int pageSize, int pageIndex);
    }
}
