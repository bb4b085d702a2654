namespace GarlaNia.DataSources.Designer
{
    partial class GetTypeConfigurePanel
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.TypeDescLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.ContextLabel = new System.Windows.Forms.Label();
            this.DescPanel = new System.Windows.Forms.Panel();
            this.TypesListBox = new System.Windows.Forms.ListBox();
            this.ContextComboBox = new System.Windows.Forms.ComboBox();
            this.DescPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // TypeDescLabel
            // 
            this.TypeDescLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.TypeDescLabel.Location = new System.Drawing.Point(3, 28);
            this.TypeDescLabel.Name = "TypeDescLabel";
            this.TypeDescLabel.Size = new System.Drawing.Size(848, 37);
            this.TypeDescLabel.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(125, 15);
            this.label1.TabIndex = 3;
            this.label1.Text = "Identify the Entity class";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.Location = new System.Drawing.Point(4, 4);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(848, 24);
            this.label2.TabIndex = 0;
            this.label2.Text = "Pick one of these classes. It will be assigned to the EntityTypeName property on the EntityDAODataSource.";
            // 
            // DescPanel
            // 
            this.DescPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.DescPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.DescPanel.Controls.Add(this.TypeDescLabel);
            this.DescPanel.Controls.Add(this.label2);
            this.DescPanel.Location = new System.Drawing.Point(13, 312);
            this.DescPanel.Name = "DescPanel";
            this.DescPanel.Size = new System.Drawing.Size(859, 70);
            this.DescPanel.TabIndex = 5;
            // 
            // TypesListBox
            // 
            this.TypesListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.TypesListBox.FormattingEnabled = true;
            this.TypesListBox.IntegralHeight = false;
            this.TypesListBox.Location = new System.Drawing.Point(13, 27);
            this.TypesListBox.Name = "TypesListBox";
            this.TypesListBox.Size = new System.Drawing.Size(859, 246);
            this.TypesListBox.TabIndex = 4;
            this.TypesListBox.SelectedIndexChanged += new System.EventHandler(this.TypesListBox_SelectedIndexChanged);
            // 
            // ContextLabel
            // 
            this.ContextLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ContextLabel.AutoSize = true;
            this.ContextLabel.Location = new System.Drawing.Point(10, 285);
            this.ContextLabel.Name = "ContextLabel";
            this.ContextLabel.Size = new System.Drawing.Size(90, 15);
            this.ContextLabel.TabIndex = 6;
            this.ContextLabel.Text = "DataContext class:";
            // 
            // ContextComboBox
            // 
            this.ContextComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ContextComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ContextComboBox.FormattingEnabled = true;
            this.ContextComboBox.Location = new System.Drawing.Point(130, 282);
            this.ContextComboBox.Name = "ContextComboBox";
            this.ContextComboBox.Size = new System.Drawing.Size(742, 21);
            this.ContextComboBox.TabIndex = 7;
            this.ContextComboBox.SelectedIndexChanged += new System.EventHandler(this.ContextComboBox_SelectedIndexChanged);
            // 
            // GetTypeConfigurePanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.DescPanel);
            this.Controls.Add(this.TypesListBox);
            this.Controls.Add(this.ContextLabel);
            this.Controls.Add(this.ContextComboBox);
            this.Name = "GTWP_Layout";
            this.Size = new System.Drawing.Size(884, 387);
            this.DescPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label TypeDescLabel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label ContextLabel;
        private System.Windows.Forms.Panel DescPanel;
        private System.Windows.Forms.ListBox TypesListBox;
        private System.Windows.Forms.ComboBox ContextComboBox;
    }
}
