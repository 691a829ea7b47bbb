namespace VALVINOR.Forms
{
    /// <summary>
    /// 全局设置
    /// </summary>
    public static class GlobalClass
    {
        /// <summary>
        /// 运行时模式: 宿主程序启动时设为 true; 为 false 时(如设计器中)控件不弹出下拉
        /// </summary>
        public static bool RunTimeMode { get; set; }
    }
}
