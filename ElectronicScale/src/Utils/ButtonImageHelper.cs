/*
 * Repaints an existing control as an image button: the image is stretched over the control, its
 * text is centred on top, and a rounded border is drawn whose colour depends on hover and focus.
 * The constructor hooks the control's Paint, MouseEnter and MouseLeave events. The mouse handlers
 * only set the hover flag and do not invalidate, so the border colour changes at the control's
 * next repaint.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace 电子秤.Utils
{
public class ButtonImageHelper
{
	private Control btn;
	private Image img;
	public Color BorderColor
	{
		get{ return borderColor; }
		set{ borderColor = value; }
	}
	
	public float BorderWidth
	{
		get{ return borderWidth; }
		set{ borderWidth = value; }
	}
	private bool mouseover = false;
	
	private Color borderColor;
	private float borderWidth = 2;
	public ButtonImageHelper(Control button, Image image)
	{
		btn = button;
		img = image;
		btn.Paint += this.btn_Paint;
		btn.MouseEnter += this.btn_MouseEnter;
		btn.MouseLeave += this.btn_MouseLeave;
	}
	
	void btn_MouseLeave(object sender, EventArgs e)
	{
		mouseover = false;
		
	}
	void btn_MouseEnter(object sender, EventArgs e)
	{
		mouseover = true;
		
	}
	void btn_Paint(object sender, PaintEventArgs e)
	{
		Graphics g = e.Graphics;
		// Clearing with the parent's back colour makes the corners outside the rounded border
		// match the container.
		g.Clear(GetBackColor());
		Rectangle rect = new Rectangle(0, 0, btn.Width, btn.Height);
		
		//文本
		int x = 2; int y = 2;
		int w = rect.Width - 4;
		int h = rect.Height - 4;
		RectangleF textPos = new RectangleF(new PointF(x, y), new SizeF(w, h));
		
		// The image is inset by one pixel on each side, so a 100x30 control draws it into a 98x28
		// box at (1,1).
		g.DrawImage(img, new Rectangle( 1, 1, rect.Width - 2, rect.Height - 2));
		
		StringFormat format = new StringFormat();
		format.Alignment = StringAlignment.Center;
		format.LineAlignment = StringAlignment.Center;
		
		using (Brush textBrush = new SolidBrush(GetForeColor()))
			g.DrawString(btn.Text, btn.Font, textBrush, textPos, format);
		format.Dispose();
		
		//边框
		g.SmoothingMode = SmoothingMode.AntiAlias;
		Rectangle bounds = new Rectangle(rect.X, rect.Y, rect.Width - 1, rect.Height - 2);
		Brush brush = new SolidBrush(BorderColor);
		// Hover takes precedence: with the pointer over the control the border is #C6A300 whether
		// or not it has focus; focus alone gives #338FCC; otherwise BorderColor is used.
		if (mouseover && btn.Focused)
		{
			brush.Dispose();
			brush = new SolidBrush(ColorTranslator.FromHtml("#C6A300"));
		}
		else if (mouseover)
		{
			brush.Dispose();
			brush = new SolidBrush(ColorTranslator.FromHtml("#C6A300"));
		}
		else if (btn.Focused)
		{
			brush.Dispose();
			brush = new SolidBrush(ColorTranslator.FromHtml("#338FCC"));
		}
		using (Pen pen = new Pen(brush, BorderWidth))
		using (GraphicsPath path = GetRoundRectangle(bounds, 2))
			g.DrawPath(pen, path);
		
		// The dashed focus rectangle sits two pixels inside the border and is drawn only while the
		// control has focus.
		bounds = new Rectangle(bounds.X + 2, bounds.Y + 2, bounds.Width - 4, bounds.Height - 4);
		Pen p = new Pen(Color.Black, 0.5F);
		p.DashStyle = DashStyle.Dash;
		if (btn.Focused)
		{
			g.DrawRectangle(p, bounds);
		}
		p.Dispose();
		brush.Dispose();
		
	}
	
	Color GetBackColor()
	{
		// Without a parent the control's own back colour is used.
		if (btn.Parent != null)
			return btn.Parent.BackColor;
		else
			return btn.BackColor;
	}
	Color GetForeColor()
	{
		if (btn.Enabled)
			return btn.ForeColor;
		else
			return Color.Gray;
	}
	/// <summary>
	/// Traces the outline clockwise from the top edge, joining straight edges with quarter arcs
	/// drawn in 2r by 2r boxes at the corners, so r = 2 gives 4x4 arc boxes; the last arc ends
	/// where the first line starts.
	/// </summary>
	GraphicsPath GetRoundRectangle(Rectangle rectangle, int r)
	{
		int l = 2 * r;
		GraphicsPath gp = new GraphicsPath();
		gp.AddLine(new Point(rectangle.X + r, rectangle.Y), new Point(rectangle.Right - r, rectangle.Y));

		gp.AddArc(new Rectangle(rectangle.Right - l, rectangle.Y, l, l), 270, 90);
		gp.AddLine(new Point(rectangle.Right, rectangle.Y + r), new Point(rectangle.Right, rectangle.Bottom - r));

		gp.AddArc(new Rectangle(rectangle.Right - l, rectangle.Bottom - l, l, l), 0, 90);
		gp.AddLine(new Point(rectangle.Right - r, rectangle.Bottom), new Point(rectangle.X + r, rectangle.Bottom));

		gp.AddArc(new Rectangle(rectangle.X, rectangle.Bottom - l, l, l), 90, 90);
		gp.AddLine(new Point(rectangle.X, rectangle.Bottom - r), new Point(rectangle.X, rectangle.Y + r));

		gp.AddArc(new Rectangle(rectangle.X, rectangle.Y, l, l), 180, 90);
		return gp;
	}
}
}
