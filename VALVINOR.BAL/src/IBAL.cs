using System;
using System.Data;

namespace VALVINOR.BAL
{
    /// <summary>
    /// 业务对象基本动作
    /// </summary>
    public interface IBAL
    {
        /// <summary>
        /// 取业务对象基本表结构的新行
        /// </summary>
        /// <returns></returns>
        DataRow GetNewItem();

        /// <summary>
        /// 是否能删除此记录
        /// </summary>
        /// <param name="rec"></param>
        /// <param name="message">返回不能删除的原因</param>
        /// <returns>true能删除</returns>
        bool CanDelete(object rec, out string message);

        /// <summary>
        /// 删除业务对象
        /// </summary>
        /// <param name="rec"></param>
        void Delete(object rec);

        /// <summary>
        /// 新增一个业务对象
        /// </summary>
        /// <param name="rec"></param>
        void Create(object rec);

        /// <summary>
        /// 新增一个业务对象
        /// </summary>
        /// <param name="rec"></param>
        void Insert(object rec);

        /// <summary>
        /// 修改一个业务对象
        /// </summary>
        /// <param name="rec"></param>
        void Modify(object rec);

        /// <summary>
        /// The form without an argument is what SysUser uses to load every module.
        /// </summary>
        object GetDataTable();
        object GetDataTable(string where);

        /// <summary>
        /// 判断一个值是否重复
        /// </summary>
        /// <param name="keyValue">主键值</param>
        /// <param name="columnName">判断的列名</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        bool IsRepeat(object keyValue, string columnName, object value);
    }

    /// <summary>
    /// 业务对象审核操作
    /// </summary>
    public interface IBALEx : IBAL
    {
        /// <summary>
        /// 审核业务对象
        /// </summary>
        /// <param name="rec"></param>
        void Audit(object rec);

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="rec"></param>
        /// <param name="auditID"></param>
        /// <param name="auditName"></param>
        /// <param name="date"></param>
        void Audit(object rec, object auditID, string auditName, DateTime date);

        /// <summary>
        /// 取消审核
        /// </summary>
        /// <param name="rec"></param>
        void UnAudit(object rec);

        /// <summary>
        /// 是否已经审核
        /// </summary>
        bool IsAudit(Object rec);
    }

    /// <summary>
    /// 业务对象单据审核操作基本类
    /// </summary>
    public interface IBill : IBALEx, IPager
    {
        /// <summary>
        /// This holds the detail rows of the current bill.
        /// </summary>
        DataTable ItemTable { get; set; }

        /// <summary>
        /// 取业务对象明细表
        /// </summary>
        /// <param name="billID"></param>
        /// <returns></returns>
        DataTable GetItemTable(object billID);

        /// <summary>
        /// 依据查询条件获取单摞汇总表
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        DataTable GetSumTable(string where);
    }

    public interface IDoAction
    {
        /// <summary>
        /// action names the operation and jsonVal carries its data as JSON text; the result is
        /// returned as a string.
        /// </summary>
        string DoAction(string action, string jsonVal);
    }
}
