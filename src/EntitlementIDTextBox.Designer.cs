namespace Tetra.FeatureRepository
{
    partial class EntitlementIDTextBox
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
            this.eidTextBox = new System.Windows.Forms.TextBox();
            this.tableLayoutPanelEidBox = new System.Windows.Forms.TableLayoutPanel();
            this.infoIcon = new System.Windows.Forms.PictureBox();
            this.tableLayoutPanelEidBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.infoIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // eidTextBox
            // 
            this.eidTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eidTextBox.Location = new System.Drawing.Point(0, 0);
            this.eidTextBox.Margin = new System.Windows.Forms.Padding(0);
            this.eidTextBox.Name = "eidTextBox";
            this.eidTextBox.Size = new System.Drawing.Size(431, 20);
            this.eidTextBox.TabIndex = 0;
            this.eidTextBox.TextChanged += new System.EventHandler(this.eidTextBox_TextChanged);
            this.eidTextBox.MouseHover += new System.EventHandler(this.eidTextBox_MouseHover);
            // 
            // tableLayoutPanelEidBox
            // 
            this.tableLayoutPanelEidBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanelEidBox.AutoSize = true;
            this.tableLayoutPanelEidBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelEidBox.ColumnCount = 2;
            this.tableLayoutPanelEidBox.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelEidBox.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanelEidBox.Controls.Add(this.eidTextBox, 0, 0);
            this.tableLayoutPanelEidBox.Controls.Add(this.infoIcon, 1, 0);
            this.tableLayoutPanelEidBox.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelEidBox.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanelEidBox.Name = "tableLayoutPanelEidBox";
            this.tableLayoutPanelEidBox.RowCount = 1;
            this.tableLayoutPanelEidBox.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelEidBox.Size = new System.Drawing.Size(456, 20);
            this.tableLayoutPanelEidBox.TabIndex = 1;
            // 
            // infoIcon
            // 
            this.infoIcon.Dock = System.Windows.Forms.DockStyle.Fill;
            this.infoIcon.Image = global::Tetra.FeatureRepository.Properties.Resources.Preview;
            this.infoIcon.Location = new System.Drawing.Point(431, 0);
            this.infoIcon.Margin = new System.Windows.Forms.Padding(0);
            this.infoIcon.Name = "infoIcon";
            this.infoIcon.Size = new System.Drawing.Size(25, 20);
            this.infoIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.infoIcon.TabIndex = 1;
            this.infoIcon.TabStop = false;
            this.infoIcon.Click += new System.EventHandler(this.infoIcon_Click);
            this.infoIcon.MouseHover += new System.EventHandler(this.infoIcon_MouseHover);
            // 
            // EntitlementIDTextBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.tableLayoutPanelEidBox);
            this.Name = "EntitlementIDTextBox";
            this.Size = new System.Drawing.Size(456, 20);
            this.tableLayoutPanelEidBox.ResumeLayout(false);
            this.tableLayoutPanelEidBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.infoIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.TextBox eidTextBox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelEidBox;
        private System.Windows.Forms.PictureBox infoIcon;
    }
}
