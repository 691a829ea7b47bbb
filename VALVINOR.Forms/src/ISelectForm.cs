using System.Windows.Forms;

namespace VALVINOR.Forms
{
    /// <summary>
    /// 选择窗体: 由调用方提供, 代替下拉列表
    /// </summary>
    public interface ISelectForm
    {
        DialogResult ShowDialog(IWin32Window owner);

        /// <summary>
        /// 选中的值
        /// </summary>
        object SelectValue { get; }
    }
}
