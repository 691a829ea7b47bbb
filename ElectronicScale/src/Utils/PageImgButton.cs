/*
 * A label used as a paging arrow button. It tiles a background image across its width, draws its
 * Image scaled and centred, and outlines itself with a rounded border whose colour depends on
 * hover and focus. Mouse enter and leave update the hover flag and invalidate the label, so the
 * border repaints at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using 电子秤.Properties;
using Drawing2D = System.Drawing.Drawing2D;

namespace 电子秤.Utils
{
internal class PageImgButton : Label
{
    private bool mouseover = false;
    public PageImgButton(Image img)
    {
        Cursor = Cursors.Hand;
        Image = img;
    }
    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(BackColor);
        Rectangle rect = new Rectangle(0, 0, Width, Height);
        var bgimg = Resources.arrow_bg;
        Rectangle rectbg = new Rectangle(rect.X, rect.Y, bgimg.Width, rect.Height);
        // Tiles start at x = 0 and step by the tile width until one reaches past the right edge. A
        // 50-wide label with 20-wide tiles draws tiles at 0, 20 and 40.
        while (true)
        {
            g.DrawImage(bgimg, rectbg);
            if (rectbg.Right > Width)
            {
                break;
            }
            rectbg = new Rectangle(rectbg.Right, 0, rectbg.Width, rectbg.Height);
        }
        bgimg.Dispose();
        // Keeps the aspect ratio and leaves at least ten pixels of height. A 32x32 image in a
        // 58x30 label becomes 20x20, drawn at (19,5).
        int imgH = Math.Min(Image.Height, rect.Height - 10);
        int imgW = Image.Width * imgH / Image.Height;
        var newRect = new Rectangle((rect.Width - imgW) / 2, (rect.Height - imgH) / 2, imgW, imgH);
        g.DrawImage(Image, newRect);

        //绘制边框
        g.SmoothingMode = Drawing2D.SmoothingMode.AntiAlias;
        Rectangle bounds = new Rectangle(rect.X, rect.Y, rect.Width - 1, rect.Height - 2);
        Brush brush = new SolidBrush(ColorTranslator.FromHtml("#C6A300"));
        // Hover with focus keeps the default #C6A300, hover alone is black, and focus alone is
        // #338FCC.
        if (mouseover && Focused)
        {
            brush.Dispose();
            brush = new SolidBrush(ColorTranslator.FromHtml("#C6A300"));
        }
        else if (mouseover)
        {
            brush.Dispose();
            brush = new SolidBrush(Color.Black);
        }
        else if (Focused)
        {
            brush.Dispose();
            brush = new SolidBrush(ColorTranslator.FromHtml("#338FCC"));
        }
        // A pen built from a brush alone is one pixel wide, thinner than the border drawn by
        // ButtonImageHelper.
        using (Pen pen = new Pen(brush))
        using (Drawing2D.GraphicsPath path = GetRoundRectangle(bounds, 2))
            g.DrawPath(pen, path);

        // The dashed focus rectangle sits two pixels inside the border and is drawn only while the
        // label has focus.
        bounds = new Rectangle(bounds.X + 2, bounds.Y + 2, bounds.Width - 4, bounds.Height - 4);
        Pen p = new Pen(Color.Black, 0.5F);
        p.DashStyle = Drawing2D.DashStyle.Dash;
        if (Focused)
        {
            g.DrawRectangle(p, bounds);
        }
        p.Dispose();
        brush.Dispose();
    }
    protected override void OnMouseEnter(EventArgs e)
    {
        mouseover = true;
        base.OnMouseEnter(e);
        Invalidate();
    }
    protected override void OnMouseLeave(EventArgs e)
    {
        mouseover = false;
        base.OnMouseLeave(e);
        Invalidate();
    }
    /// <summary>
    /// Builds a rounded outline clockwise from the top edge, with quarter arcs in 2r by 2r boxes at
    /// the corners.
    /// </summary>
    Drawing2D.GraphicsPath GetRoundRectangle(Rectangle rectangle, int r)
    {
        int l = 2 * r;
        Drawing2D.GraphicsPath gp = new Drawing2D.GraphicsPath();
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
