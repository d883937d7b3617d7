namespace PasSpectrometerLibraryDemo
{
    partial class DigitalIOTester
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
            this.propertyGridIOStates = new System.Windows.Forms.PropertyGrid();
            this.tableLayoutPanelIO = new System.Windows.Forms.TableLayoutPanel();
            this.buttonClose = new System.Windows.Forms.Button();
            this.tableLayoutPanelIO.SuspendLayout();
            this.SuspendLayout();
            // 
            // propertyGridIOStates
            // 
            this.propertyGridIOStates.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridIOStates.LineColor = System.Drawing.SystemColors.ControlDark;
            this.propertyGridIOStates.Location = new System.Drawing.Point(3, 3);
            this.propertyGridIOStates.Name = "propertyGridIOStates";
            this.propertyGridIOStates.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.propertyGridIOStates.Size = new System.Drawing.Size(462, 331);
            this.propertyGridIOStates.TabIndex = 1;
            this.propertyGridIOStates.ToolbarVisible = false;
            // 
            // tableLayoutPanelIO
            // 
            this.tableLayoutPanelIO.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanelIO.ColumnCount = 1;
            this.tableLayoutPanelIO.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelIO.Controls.Add(this.buttonClose, 0, 1);
            this.tableLayoutPanelIO.Controls.Add(this.propertyGridIOStates, 0, 0);
            this.tableLayoutPanelIO.Location = new System.Drawing.Point(12, 12);
            this.tableLayoutPanelIO.Name = "tableLayoutPanelIO";
            this.tableLayoutPanelIO.RowCount = 2;
            this.tableLayoutPanelIO.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelIO.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelIO.Size = new System.Drawing.Size(468, 376);
            this.tableLayoutPanelIO.TabIndex = 2;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(361, 340);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(104, 33);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // DigitalIOTester
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(492, 400);
            this.Controls.Add(this.tableLayoutPanelIO);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DigitalIOTester";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Digital IO";
            this.tableLayoutPanelIO.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PropertyGrid propertyGridIOStates;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelIO;
        private System.Windows.Forms.Button buttonClose;
    }
}
