using System;
using System.Collections.Generic;

namespace VALVINOR.BAL.Users
{
    /// <summary>
    /// This is the read-only view of a module's rights. Power adds setters and ToByte for storage.
    /// </summary>
    public interface IPower
    {
        /// <summary>
        /// 编号
        /// </summary>
        String NO { get; }

        /// <summary>
        /// 名称
        /// </summary>
        String Name { get; }

        /// <summary>
        /// 执行权限
        /// </summary>
        bool Execute { get; }

        /// <summary>
        /// 添加权限
        /// </summary>
        bool Add { get; }

        /// <summary>
        /// 修改权限
        /// </summary>
        bool Edit { get; }

        /// <summary>
        /// 删除权限
        /// </summary>
        bool Delete { get; }

        /// <summary>
        /// 审核
        /// </summary>
        bool Audit { get; }

        /// <summary>
        /// 反审核
        /// </summary>
        bool UnAudit { get; }

        /// <summary>
        /// 范围
        /// </summary>
        Dictionary<string, string> Scopes { get; }
    }
}
