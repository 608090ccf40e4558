namespace Tetra.FeatureRepository
{
    partial class TipsWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dataGridViewTip = new System.Windows.Forms.DataGridView();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tipTxt = new System.Windows.Forms.Label();
            this.tipPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewTip)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.tipPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridViewTip
            // 
            this.dataGridViewTip.AllowUserToAddRows = false;
            this.dataGridViewTip.AllowUserToDeleteRows = false;
            this.dataGridViewTip.AllowUserToOrderColumns = true;
            this.dataGridViewTip.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dataGridViewTip.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridViewTip.BackgroundColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewTip.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridViewTip.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewTip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewTip.Location = new System.Drawing.Point(3, 140);
            this.dataGridViewTip.Name = "dataGridViewTip";
            this.dataGridViewTip.ReadOnly = true;
            this.dataGridViewTip.RowHeadersVisible = false;
            this.dataGridViewTip.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.dataGridViewTip.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewTip.Size = new System.Drawing.Size(567, 208);
            this.dataGridViewTip.TabIndex = 0;
            this.dataGridViewTip.MouseLeave += new System.EventHandler(this.dataGridViewTip_MouseLeave);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.dataGridViewTip, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tipTxt, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 39.13044F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 60.86956F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(573, 351);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // tipTxt
            // 
            this.tipTxt.AutoSize = true;
            this.tipTxt.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tipTxt.Location = new System.Drawing.Point(3, 0);
            this.tipTxt.Name = "tipTxt";
            this.tipTxt.Size = new System.Drawing.Size(567, 137);
            this.tipTxt.TabIndex = 1;
            // 
            // tipPanel
            // 
            this.tipPanel.AutoSize = true;
            this.tipPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tipPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tipPanel.Controls.Add(this.tableLayoutPanel1);
            this.tipPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tipPanel.Location = new System.Drawing.Point(0, 0);
            this.tipPanel.Name = "tipPanel";
            this.tipPanel.Size = new System.Drawing.Size(575, 353);
            this.tipPanel.TabIndex = 2;
            // 
            // TipsWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(575, 353);
            this.Controls.Add(this.tipPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "TipsWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Deactivate += new System.EventHandler(this.TipsWindow_Deactivate);
            this.MouseLeave += new System.EventHandler(this.TipsWindow_MouseLeave);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewTip)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tipPanel.ResumeLayout(false);
            this.tipPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView dataGridViewTip;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label tipTxt;
        private System.Windows.Forms.Panel tipPanel;
    }
}
