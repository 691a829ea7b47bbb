using System.Drawing;
using System.Drawing.Drawing2D;

namespace 电子秤.Utils
{
public class ButtonStyle
{
	public ButtonStyle()
	{
	}
	/// <summary>
	/// Fills a rounded rectangle with a vertical gradient. With cusp, a triangle pointing right is
	/// also filled between x = Width - 12 and Width, from y + 10 to y + 30, and the body is
	/// narrowed by 10 px instead of 2.
	/// </summary>
	public static void Draw(Rectangle rectangle,Graphics g,int _radius,bool cusp,Color begin_color,Color end_color) {
		int num = 2;
		g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
		LinearGradientBrush brush = new LinearGradientBrush(rectangle, begin_color, end_color, LinearGradientMode.Vertical);
		if (cusp) {
			num = 10;
			PointF tf = new PointF((float)(rectangle.Width - 12), (float)(rectangle.Y + 10));
			PointF tf2 = new PointF((float)(rectangle.Width - 12), (float)(rectangle.Y + 30));
			PointF tf3 = new PointF((float)rectangle.Width, (float)(rectangle.Y + 20));
			PointF[] points = new PointF[] { tf, tf2, tf3 };
			g.FillPolygon(brush, points);
		}
		using (GraphicsPath path = DrawRoundRect(rectangle.X, rectangle.Y, rectangle.Width - num, rectangle.Height - 1, _radius))
			g.FillPath(brush, path);
		brush.Dispose();
		
	}
	/// <summary>
	/// The right and bottom arcs sit at width - radius and height - radius, so width and height act
	/// as the right and bottom edges; radius is the arc box size.
	/// </summary>
	public static GraphicsPath DrawRoundRect(int x, int y, int width, int height,int radius)
	{
		GraphicsPath GetRoundRectPath = new GraphicsPath();
		GetRoundRectPath.AddArc(x, y, radius, radius, 180, 90.0F);
		GetRoundRectPath.AddArc(width - radius, y, radius, radius, 270, 90.0F);
		GetRoundRectPath.AddArc(width - radius, height - radius, radius, radius, 0, 90.0F);
		GetRoundRectPath.AddArc(x, height - radius, radius, radius, 90, 90.0F);
		GetRoundRectPath.CloseAllFigures();
		return GetRoundRectPath;
	}
}
}
