/*
 * Takes over the painting of an existing control and draws it as an image button. The constructor
 * attaches handlers to the control's Paint, MouseEnter and MouseLeave events. The mouse handlers
 * only set a hover flag, and the paint handler reads that flag together with the control's focus
 * state to pick the border color. Each paint clears to the parent's back color, stretches the
 * image over the control, centers the text, then draws a rounded border and, while focused, a
 * dashed inner rectangle.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace VALVINOR.Forms
{
    public class ButtonImageHelper
    {
        private Control btn;
        private Image img;

        private Color borderColor;
        public Color BorderColor
        {
            get
            {
                return borderColor;
            }
            set { borderColor = value; }
        }
        

        public float BorderWidth
        {
            get { return borderWidth; }
            set { borderWidth = value; }
        }

        /// <summary>
        /// Shared between the mouse handlers and btn_Paint; the handlers do not request a repaint,
        /// so a change shows at the control's next Paint.
        /// </summary>
        private bool mouseover = false;
        private float borderWidth = 2f;

        public ButtonImageHelper(Control button, Image image)
        {
            btn = button;
            img = image;
            btn.Paint += new PaintEventHandler(btn_Paint);
            btn.MouseEnter += new EventHandler(btn_MouseEnter);
            btn.MouseLeave += new EventHandler(btn_MouseLeave);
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
            // Clearing to the parent's color lets the corners outside the rounded border blend
            // with the container behind the control.
            g.Clear(GetBackColor());
            //按钮区域
            Rectangle rectangle = new Rectangle(0, 0, btn.Width, btn.Height);
            //绘制文字
            int x = 2;
            int y = 2;
            // The text area is inset by 2 pixels on each side, so a 75x23 control gets a text
            // rectangle at (2,2) sized 71x19.
            int width = rectangle.Width - 4;
            int height = rectangle.Height - 4;
            RectangleF textRect = new RectangleF(new PointF(x, y), new SizeF(width, height));
            // The image is stretched to a 1-pixel inset, so on a 75x23 control it fills (1,1) with
            // size 73x21.
            g.DrawImage(img, new Rectangle(1, 1, rectangle.Width - 2, rectangle.Height - 2));
                //背景
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            using (Brush textBrush = new SolidBrush(GetForeColor()))
                g.DrawString(btn.Text, btn.Font, textBrush,
                    textRect, format);
            format.Dispose();

            //绘制外边框
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // For a 75x23 control the border path covers (0,0) with size 74x21.
            Rectangle bounds = new Rectangle(rectangle.X, rectangle.Y,
                rectangle.Width - 1, rectangle.Height - 2);
            Brush brush = new SolidBrush(BorderColor);
            // Border color priority: while hovered, one fixed color is used whether or not the
            // control is focused; focus without hover uses a second fixed color; otherwise
            // BorderColor applies. The brush created just before is disposed before it is
            // replaced.
            if (mouseover && btn.Focused)
            {
                brush.Dispose();
                brush = new SolidBrush(System.Drawing.ColorTranslator.FromHtml("#C6A300"));
            }
            else if (mouseover)
            {
                brush.Dispose();
                brush = new SolidBrush(System.Drawing.ColorTranslator.FromHtml("#C6A300"));
            }
            else if (btn.Focused)
            {
                brush.Dispose();
                brush = new SolidBrush(System.Drawing.ColorTranslator.FromHtml("#338FCC"));
            }

            using (Pen borderPen = new Pen(brush, BorderWidth))
            using (System.Drawing.Drawing2D.GraphicsPath path = GetRoundRectangle(bounds, 2))
                g.DrawPath(borderPen, path);
            //绘制虚线边框
            bounds = new Rectangle(bounds.X + 2, bounds.Y + 2,
                bounds.Width - 4, bounds.Height - 4);
            Pen pen = new Pen(Color.Black, 0.5f);
            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            if (btn.Focused)
            {
                g.DrawRectangle(pen, bounds);
            }
            pen.Dispose();
            brush.Dispose();
        }

        private Color GetBackColor()
        {
            if (btn.Parent != null) return btn.Parent.BackColor; else return btn.BackColor;
        }

        private Color GetForeColor()
        {
            if (btn.Enabled) return btn.ForeColor; else return Color.Gray;
        }

        /// <summary>
        /// Builds a closed outline from four edge lines joined by quarter-circle arcs of radius r,
        /// going clockwise from the top edge. Each arc lies in a 2r square in its corner; with r =
        /// 2, the top-right arc lies in (Right-4, Y, 4, 4) and sweeps 90 degrees starting at 270.
        /// The caller disposes the returned path.
        /// </summary>
        private System.Drawing.Drawing2D.GraphicsPath GetRoundRectangle(Rectangle rectangle, int r)
        {
            int l = 2 * r;
            System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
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
