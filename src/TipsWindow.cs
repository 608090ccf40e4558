/*
 * Borderless popup form that shows either one text message or a grid of rows under fixed column
 * headers. SetHeader defines the columns once. Each SetToolTip overload switches modes by giving
 * almost all of the two-row percentage layout to either the label or the grid. ShowTip opens the
 * window owned by the caller near the mouse. Leaving the window or grid, or deactivating it, hides
 * it again and returns focus to the owner when the owner is a Control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Tetra.FeatureRepository
{
    public partial class TipsWindow : Form
    {
        public TipsWindow()
        {
            InitializeComponent();
            // Starts hidden, and ShowTip opens it only while it is hidden.
            this.Visible = false;
        }

        private IWin32Window _owner;

        public void SetToolTip(string info)
        {
            this.tipTxt.Text = info;
            this.dataGridViewTip.Rows.Clear();
            // The designer defines both rows as percentages, so 100 against 1 gives nearly all of
            // the height to the label.
            this.tableLayoutPanel1.RowStyles[0].Height = 100;
            this.tableLayoutPanel1.RowStyles[1].Height = 1;
            this.tipTxt.Visible = true;
            this.dataGridViewTip.Visible = false;
        }

        /// <summary>
        /// AddLines appends without clearing. Old rows are removed only by the text overload, which
        /// the entitlement box always calls when a query starts.
        /// </summary>
        public void SetToolTip(List<string[]> lineItems)
        {
            this.AddLines(lineItems);
            this.tipTxt.Visible = false;
            this.tipTxt.Text = string.Empty;
            this.tableLayoutPanel1.RowStyles[0].Height = 1;
            this.tableLayoutPanel1.RowStyles[1].Height = 100;
            this.dataGridViewTip.Visible = true;
            this.SetGridViewSize();
            // When the window is already open, it is moved again so its new size still fits above
            // the screen's bottom edge.
            if (this.Visible)
            {
                this.SetTipWindowLocation();
            }
        }

        public void SetHeader(List<string> headerList)
        {
            // MousePosition is in screen coordinates. Clearing the columns also discards any rows
            // that depend on them.
            this.Location = MousePosition;
            this.dataGridViewTip.Columns.Clear();
            this.AddHeader(headerList);
        }

        /// <summary>
        /// The column widths come from the grid's all-cells autosizing. For example, columns of
        /// 100, 80 and 90 give a width of 290 + 20 = 310, and row heights are summed but capped at
        /// 700 before the header height and 10 are added.
        /// </summary>
        private void SetGridViewSize()
        {
            this.dataGridViewTip.Width = 0;
            int dataGridViewWidth = 0;
            int dataGridViewHeight = 0;
            foreach (DataGridViewColumn col in dataGridViewTip.Columns)
            {
                dataGridViewWidth += col.Width;
            }
            foreach (DataGridViewRow row in dataGridViewTip.Rows)
            {
                dataGridViewHeight += row.Height;
            }
            if (dataGridViewHeight > 700)
            {
                dataGridViewHeight = 700;
            }
            this.dataGridViewTip.Width = dataGridViewWidth + 20;
            this.dataGridViewTip.Height = dataGridViewTip.ColumnHeadersHeight + dataGridViewHeight + 10;
        }

        private void AddHeader(List<string> headerList)
        {
            foreach (string header in headerList)
            {
                this.dataGridViewTip.Columns.Add(header, header);
            }
        }

        private void AddLines(List<string[]> lineItems)
        {
            foreach (string[] lineItem in lineItems)
            {
                this.dataGridViewTip.Rows.Add(lineItem);
            }
        }

        /// <summary>
        /// The location is set after Show, and the owner is stored so the hide handlers can return
        /// focus to it.
        /// </summary>
        public void ShowTip(IWin32Window owner)
        {
            if (!this.Visible)
            {
                this._owner = owner;
                this.Show(owner);
                this.SetTipWindowLocation();
            }
        }

        private void SetTipWindowLocation()
        {
            Point point = MousePosition;
            Rectangle workingArea = Screen.GetWorkingArea(this);
            // Only the bottom edge is checked: with a working area bottom of 1040, a window height
            // of 300 and the cursor at Y 900, the window is placed at Y 740.
            if (point.Y + this.Height > workingArea.Bottom)
            {
                this.Location = new Point(point.X, workingArea.Bottom - this.Height);
            }
            else 
            {
                this.Location = point;
            }

        }

        /// <summary>
        /// This handler and the two below behave the same, so the popup closes however the pointer
        /// or focus leaves it.
        /// </summary>
        private void TipsWindow_MouseLeave(object sender, EventArgs e)
        {
            this.Hide();
            if (_owner != null)
            {
                Control c = _owner as Control;
                if (c != null)
                {
                    c.Focus();
                }
            }
        }

        private void TipsWindow_Deactivate(object sender, EventArgs e)
        {
            this.Hide();
            if (_owner != null)
            {
                Control c = _owner as Control;
                if (c != null)
                {
                    c.Focus();
                }
            }
        }

        private void dataGridViewTip_MouseLeave(object sender, EventArgs e)
        {
            this.Hide();
            if (_owner != null)
            {
                Control c = _owner as Control;
                if (c != null)
                {
                    c.Focus();
                }
            }
        }
    }
}
