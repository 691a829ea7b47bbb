// Stand-in for DevExpress.XtraEditors.LabelControl (DevExpress is not served here): a plain label.
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class LabelControl : Label
    {
    }
}
