/*
 * Throws an ApplicationException with the given message when a required condition is false; a true
 * condition does nothing.
 */
using System;

namespace VALVINOR.Common
{
    /// <summary>
    /// 前置条件检查
    /// </summary>
    public static class Check
    {
        /// <summary>
        /// 条件不成立时抛出异常
        /// </summary>
        public static void Require(bool assertion, string message)
        {
            if (!assertion)
                throw new ApplicationException(message);
        }
    }
}
