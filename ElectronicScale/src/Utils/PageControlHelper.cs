using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using 电子秤.Properties;

namespace 电子秤.Utils
{
/// <summary>
/// Lays out one page of controls built from Values into Parent, filling rows first or, with
/// FirstLeft, columns first, and adds previous and next page buttons. listIndex[p] holds the index
/// of the last item shown on page p, recorded while page p is shown; page p + 1 starts after it.
/// </summary>
public  class PageControlHelper
{
    private Panel parent;
    private Size btnSize;
    private bool firstLeft;
    private bool enabled;
    private System.Collections.IEnumerable values;
    public int Pad = 1;
    public int Margin = 5;
    public int Page = 0; // 页码
    private List<int> listIndex = new List<int>();
    private Control lastBtn = null;
    public Control btnNext = null; // 下一页按钮
    public PageControlHelper(Panel parent, Size btnSize, System.Collections.IEnumerable values = null)
    {
        this.Parent = parent;
        this.BtnSize = btnSize;
        this.Values = values;
        this.FirstLeft = false;
        this.Enabled = true;
    }
    public Panel Parent
    { 
        get { return parent; }
        set { parent = value; }
    }
    public Size BtnSize
    {
        get { return btnSize; }
        set { btnSize = value; }
    }
    public bool FirstLeft
    {
        get { return firstLeft; }
        set { firstLeft = value; }
    }
    public bool Enabled
    {
        get { return enabled; }
        set { enabled = value; }
    }
    public System.Collections.IEnumerable Values
    {
        get { return values; }
        set { values = value; Page = 0; } // 新数据从第一页开始
    }
    
    public delegate Control CreateControlHandler(object value);
    public event CreateControlHandler OnCreateControl;
    public event CreateControlHandler OnCreatePrePage;
    public event CreateControlHandler OnCreateNextPage;

    public void LoadControl()
    {
        int startIndex = GetStartIndex();// 坐标开始的按钮
        int X = Margin;// 第一个按钮的坐标
        int Y = Margin;
        Parent.Controls.Clear();
        // Slots per row: each button takes Width + Pad and the last needs no trailing Pad, hence
        // the + Pad. E.g. width 300, Margin 5, Pad 1, buttons 58 wide gives (300 - 5 + 1) / 59 = 5.
        int perRow = (Parent.Width - Margin + Pad) / (BtnSize.Width + Pad); // 一行显示多少个按钮
        int perColumn = (Parent.Height - Margin + Pad) / (BtnSize.Height + Pad); // 一列显示多少个按钮
        Panel panel = new Panel();
        panel.Dock = DockStyle.Fill;
        
        // On every page but the first, a previous button takes the first slot. Items continue in
        // the next slot along the fill direction, or along the other axis when only one slot fits
        // in that direction.
        if (startIndex > 0) // 有上一页按钮
        {
            Control btn = GetPrePage();
            btn.Location = new Point(X, Y);
            panel.Controls.Add(btn);
            if (FirstLeft)
            { // 先左手排顺序
                if (perColumn == 1)
                    X += (BtnSize.Width + Pad);
                else
                    Y += (BtnSize.Height + Pad);
            }
            else
            { // 先右手排顺序
                if (perRow == 1)
                    Y += (BtnSize.Height + Pad);
                else
                    X += (BtnSize.Width + Pad);
            }
        }
        lastBtn = null;
        btnNext = null;
        int i = 0; // 当前获取数据的index
        bool upperLimit = false; // 按钮放満没有
        // Every item is enumerated so that i ends as the item count; only items from the start
        // index on are placed, until the panel is full.
        foreach (var item in Values)
        {
            if (i >= startIndex && !upperLimit)
            {
                // Ends as the index of the last placed item, which is then stored so that the
                // next page starts after it.
                startIndex = i;
                Control control = GetControl(item);
                control.Location = new Point(X, Y);
                control.Size = BtnSize;
                if (!Enabled)
                {
                    control.Enabled = false;
                }
                panel.Controls.Add(control);
                lastBtn = control;
                // Steps to the next slot and wraps to a new column or row at the edge; when the
                // wrapped slot is also past the edge, placement stops.
                if (FirstLeft)
                { // 先左手排顺序
                    Y += (BtnSize.Height + Pad);
                    if (Y + BtnSize.Height > Parent.Height)
                    {
                        Y = Margin;
                        X += (BtnSize.Width + Pad);
                        if (X + BtnSize.Width > Parent.Width)
                        {
                            upperLimit = true;
                        }
                    }
                }
                else
                { // 先右手排顺序
                    X += (BtnSize.Width + Pad);
                    if (X + BtnSize.Width > Parent.Width)
                    {
                        X = Margin;
                        Y += (BtnSize.Height + Pad);
                        if (Y + BtnSize.Height > Parent.Height)
                        {
                            upperLimit = true;
                        }
                    }
                }
            }
            i++;
        }
        
        // This holds only when items remain after the last placed one, and then at least one item
        // was placed, so lastBtn is set. The next button tries the slot after lastBtn in its row
        // (its column with FirstLeft), then the start of the next one, and otherwise takes
        // lastBtn's slot and removes it.
        if (startIndex + 1 < i) // 有下一页按钮
        {
            btnNext = GetNextPage();
            if (FirstLeft)
            { // 先左手排顺序
                if (lastBtn.Top + lastBtn.Height + Pad + btnNext.Height <= Parent.Height)
                { // 当前换行就可以
                    btnNext.Location = new Point(lastBtn.Left, lastBtn.Top + lastBtn.Height + Pad);
                }
                else if (lastBtn.Left + lastBtn.Width + Pad + btnNext.Width <= Parent.Width)
                { // 需要换行才可以
                    btnNext.Location = new Point(lastBtn.Left + lastBtn.Width + Pad, Margin);
                }
                else
                { // 都不行就 替换最后一个
                    startIndex--;
                    panel.Controls.Remove(lastBtn);
                    btnNext.Location = lastBtn.Location;
                }
            }
            else
            { // 先右手排顺序
                if (lastBtn.Left + lastBtn.Width + Pad + btnNext.Width <= Parent.Width)
                { // 当前换行就可以
                    btnNext.Location = new Point(lastBtn.Left + lastBtn.Width + Pad, lastBtn.Top);
                }
                else if (lastBtn.Top + lastBtn.Height + Pad + btnNext.Height <= Parent.Height)
                { // 需要换行才可以
                    btnNext.Location = new Point(Margin, lastBtn.Top + lastBtn.Height + Pad);
                }
                else
                { // 都不行就 替换最后一个
                    startIndex--;
                    panel.Controls.Remove(lastBtn);
                    btnNext.Location = lastBtn.Location;
                }
            }
            // Appends on the first visit to this page and overwrites on later layouts, so
            // redrawing at a new size updates the next page's start.
            if (Page == listIndex.Count)
            {
                listIndex.Add(startIndex);
            }
            else
            {
                listIndex[Page] = startIndex;
            }
            panel.Controls.Add(btnNext);
        }
        Parent.Controls.Add(panel);
    }
    /// <summary>
    /// 設定画面高度
    /// </summary>
    public void AdjustHeight()
    {
        // Applies only when no next button was needed; the height becomes the last control's
        // bottom plus Margin.
        if (lastBtn != null && btnNext == null)
        {
            Parent.Height = lastBtn.Top + lastBtn.Height + Margin;
        }
    }
    /// <summary>
    /// 開始控件的index
    /// </summary>
    /// <returns></returns>
    private int GetStartIndex()
    {
        // Page must stay within 0..listIndex.Count; a higher Page without first visiting the
        // earlier pages throws ArgumentOutOfRangeException.
        if (Page == 0)
            return 0;
        return listIndex[Page - 1] + 1;
    }
    // 上一页的控件
    private Control GetPrePage()
    {
        Control btn = null;
        // With no handler, or one that returns null, an arrow PageImgButton is used instead: left
        // when a row holds more than one button, otherwise up.
        if (OnCreatePrePage != null)
            btn = OnCreatePrePage(null);
        if (btn == null)
        {
            int perRow = (Parent.Width - Margin + Pad) / (BtnSize.Width + Pad); // 一行显示多少个按钮
            btn = new PageImgButton(perRow > 1 ? Resources.arrow_left : Resources.arrow_up);
            btn.Size = BtnSize;
            
        }
        btn.Click += this.btnPre_Click;
        return btn;
    }
    // generate control
    private Control GetControl(object value)
    {
        Control control = null;
        if (OnCreateControl != null)
            control = OnCreateControl(value);

        // With no handler, or one that returns null, a placeholder button is used.
        if (control == null)
        {
            control = new Button();
            control.Text = "没有控件";
        }
        return control;
    }
    // 下一页的控件
    private Control GetNextPage()
    {
        Control btn = null;
        if (OnCreateNextPage != null)
            btn = OnCreateNextPage(null);
        if (btn == null)
        {
            int perRow = (Parent.Width - Margin + Pad) / (BtnSize.Width + Pad); // 一行显示多少个按钮
            btn = new PageImgButton(perRow > 1 ? Resources.arrow_right : Resources.arrow_down);
            btn.Size = BtnSize;
            
        }
        btn.Click += this.btnNext_Click;
        return btn;
    }
    // 下一页按钮
    void btnNext_Click(object sender, EventArgs e)
    {
        // Page has no bound here; only the next button's presence keeps it within the recorded
        // pages.
        Page++;
        LoadControl();
    }
    // 前一页按钮
    void btnPre_Click(object sender, EventArgs e)
    {
        Page--;
        LoadControl();
    }
}
}
