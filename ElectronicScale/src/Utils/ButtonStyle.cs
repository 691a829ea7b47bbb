/*
 * Fills a rounded rectangle with a top-to-bottom gradient between two colours, optionally adding a
 * triangular pointer on its right side.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace 电子秤.Utils
{
public class ButtonStyle
{
	public ButtonStyle()
	{
	}
	public static void Draw(Rectangle rectangle,Graphics g,int _radius,bool cusp,Color begin_color,Color end_color) {
		int narrowBy = 2;
		g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
		LinearGradientBrush brush = new LinearGradientBrush(rectangle, begin_color, end_color, LinearGradientMode.Vertical);
		// With cusp the body is narrowed by 10 instead of 2, and a triangle with its tip at x =
		// rectangle.Width fills the freed strip between y offsets 10 and 30.
		if (cusp) {
			narrowBy = 10;
			PointF top = new PointF(rectangle.Width - 12, rectangle.Y + 10);
			PointF bottom = new PointF(rectangle.Width - 12, rectangle.Y + 30);
			PointF tip = new PointF(rectangle.Width, rectangle.Y + 20);
			PointF[] points = new PointF[] { top, bottom, tip };
			g.FillPolygon(brush, points);
		}
		using (GraphicsPath path = DrawRoundRect(rectangle.X, rectangle.Y, rectangle.Width - narrowBy, rectangle.Height - 1, _radius))
			g.FillPath(brush, path);
		brush.Dispose();
		
	}
	public static GraphicsPath DrawRoundRect(int x, int y, int width, int height,int radius)
	{
		GraphicsPath path = new GraphicsPath();
		// Each arc uses radius as the full width and height of its box. The right and bottom arcs
		// sit at width - radius and height - radius, so width and height act as right and bottom
		// coordinates.
		path.AddArc(x, y, radius, radius, 180, 90.0F);
		path.AddArc(width - radius, y, radius, radius, 270, 90.0F);
		path.AddArc(width - radius, height - radius, radius, radius, 0, 90.0F);
		path.AddArc(x, height - radius, radius, radius, 90, 90.0F);
		path.CloseAllFigures();
		return path;
	}
}
}
