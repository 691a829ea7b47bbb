/*
 * Paints a label as a rounded box: it clears to the parent's back color (or the system control
 * color), hands ButtonStyle.Draw a lighter shade and the label's BackColor, then centers the text
 * both ways.
 */
using System.Drawing;
using System.Windows.Forms;

namespace 电子秤.Utils
{
/// <summary>
/// 标题标签的绘制: 圆角渐变底色和居中的文字
/// </summary>
public class LabelPaintDraw
{
	public void DrawRoundRect(Graphics g, Label label)
	{
		g.Clear(label.Parent != null ? label.Parent.BackColor : SystemColors.Control);
		Rectangle rect = new Rectangle(0, 0, label.Width, label.Height);
		ButtonStyle.Draw(rect, g, 10, false, ControlPaint.Light(label.BackColor), label.BackColor);
		StringFormat format = new StringFormat();
		format.Alignment = StringAlignment.Center;
		format.LineAlignment = StringAlignment.Center;
		using (Brush brush = new SolidBrush(label.ForeColor))
			g.DrawString(label.Text, label.Font, brush, rect, format);
	}
}
}
