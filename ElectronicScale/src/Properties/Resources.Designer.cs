namespace 电子秤.Properties
{
    using System.Drawing;

    /// <summary>
    /// 强类型资源类: 程序用到的图片
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("电子秤.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static Bitmap arrow_left
        {
            get { return (Bitmap)ResourceManager.GetObject("arrow_left"); }
        }

        internal static Bitmap arrow_up
        {
            get { return (Bitmap)ResourceManager.GetObject("arrow_up"); }
        }

        internal static Bitmap arrow_right
        {
            get { return (Bitmap)ResourceManager.GetObject("arrow_right"); }
        }

        internal static Bitmap arrow_down
        {
            get { return (Bitmap)ResourceManager.GetObject("arrow_down"); }
        }

        internal static Bitmap arrow_bg
        {
            get { return (Bitmap)ResourceManager.GetObject("arrow_bg"); }
        }

        internal static Bitmap 首页
        {
            get { return (Bitmap)ResourceManager.GetObject("首页"); }
        }

        internal static Bitmap 首页灰
        {
            get { return (Bitmap)ResourceManager.GetObject("首页灰"); }
        }

        internal static Bitmap 上一页
        {
            get { return (Bitmap)ResourceManager.GetObject("上一页"); }
        }

        internal static Bitmap 上一页灰
        {
            get { return (Bitmap)ResourceManager.GetObject("上一页灰"); }
        }

        internal static Bitmap 下一页
        {
            get { return (Bitmap)ResourceManager.GetObject("下一页"); }
        }

        internal static Bitmap 下一页灰
        {
            get { return (Bitmap)ResourceManager.GetObject("下一页灰"); }
        }

        internal static Bitmap 尾页
        {
            get { return (Bitmap)ResourceManager.GetObject("尾页"); }
        }

        internal static Bitmap 尾页灰
        {
            get { return (Bitmap)ResourceManager.GetObject("尾页灰"); }
        }

        internal static Bitmap 刷新2
        {
            get { return (Bitmap)ResourceManager.GetObject("刷新2"); }
        }

        internal static Bitmap back
        {
            get { return (Bitmap)ResourceManager.GetObject("back"); }
        }

        internal static Bitmap 列表选中
        {
            get { return (Bitmap)ResourceManager.GetObject("列表选中"); }
        }

        internal static Bitmap 空闲
        {
            get { return (Bitmap)ResourceManager.GetObject("空闲"); }
        }

        internal static Bitmap 开台
        {
            get { return (Bitmap)ResourceManager.GetObject("开台"); }
        }

        internal static Bitmap 脏台
        {
            get { return (Bitmap)ResourceManager.GetObject("脏台"); }
        }
    }
}
