namespace GarlaNia.DataSources.Designer
{
    partial class DefineParametersPanel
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
            this.label1 = new System.Windows.Forms.Label();
            this.ParametersListBox = new System.Windows.Forms.ListBox();
            this.EditPanel = new System.Windows.Forms.Panel();
            this.NameLabel = new System.Windows.Forms.Label();
            this.NameComboBox = new System.Windows.Forms.ComboBox();
            this.SourceLabel = new System.Windows.Forms.Label();
            this.SourceComboBox = new System.Windows.Forms.ComboBox();
            this.ValueLabel = new System.Windows.Forms.Label();
            this.ValueTextBox = new System.Windows.Forms.TextBox();
            this.DefaultValueLabel = new System.Windows.Forms.Label();
            this.DefaultValueTextBox = new System.Windows.Forms.TextBox();
            this.ParamDescLabel = new System.Windows.Forms.Label();
            this.EditPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(125, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "Define where each parameter of the {0}Method gets its value";
            // 
            // ParametersListBox
            // 
            this.ParametersListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.ParametersListBox.FormattingEnabled = true;
            this.ParametersListBox.IntegralHeight = false;
            this.ParametersListBox.Location = new System.Drawing.Point(13, 27);
            this.ParametersListBox.Name = "ParametersListBox";
            this.ParametersListBox.Size = new System.Drawing.Size(260, 355);
            this.ParametersListBox.TabIndex = 1;
            this.ParametersListBox.SelectedIndexChanged += new System.EventHandler(this.ParametersListBox_SelectedIndexChanged);
            // 
            // EditPanel
            // 
            this.EditPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.EditPanel.Controls.Add(this.NameLabel);
            this.EditPanel.Controls.Add(this.NameComboBox);
            this.EditPanel.Controls.Add(this.SourceLabel);
            this.EditPanel.Controls.Add(this.SourceComboBox);
            this.EditPanel.Controls.Add(this.ValueLabel);
            this.EditPanel.Controls.Add(this.ValueTextBox);
            this.EditPanel.Controls.Add(this.DefaultValueLabel);
            this.EditPanel.Controls.Add(this.DefaultValueTextBox);
            this.EditPanel.Controls.Add(this.ParamDescLabel);
            this.EditPanel.Location = new System.Drawing.Point(279, 27);
            this.EditPanel.Name = "EditPanel";
            this.EditPanel.Size = new System.Drawing.Size(593, 355);
            this.EditPanel.TabIndex = 2;
            // 
            // NameLabel
            // 
            this.NameLabel.AutoSize = true;
            this.NameLabel.Location = new System.Drawing.Point(3, 6);
            this.NameLabel.Name = "NameLabel";
            this.NameLabel.Size = new System.Drawing.Size(38, 13);
            this.NameLabel.TabIndex = 0;
            this.NameLabel.Text = "Name:";
            // 
            // NameComboBox
            // 
            this.NameComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.NameComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.NameComboBox.FormattingEnabled = true;
            this.NameComboBox.Location = new System.Drawing.Point(110, 3);
            this.NameComboBox.Name = "NameComboBox";
            this.NameComboBox.Size = new System.Drawing.Size(480, 21);
            this.NameComboBox.TabIndex = 1;
            this.NameComboBox.SelectedIndexChanged += new System.EventHandler(this.NameComboBox_SelectedIndexChanged);
            // 
            // SourceLabel
            // 
            this.SourceLabel.AutoSize = true;
            this.SourceLabel.Location = new System.Drawing.Point(3, 33);
            this.SourceLabel.Name = "SourceLabel";
            this.SourceLabel.Size = new System.Drawing.Size(44, 13);
            this.SourceLabel.TabIndex = 2;
            this.SourceLabel.Text = "Source:";
            // 
            // SourceComboBox
            // 
            this.SourceComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.SourceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SourceComboBox.FormattingEnabled = true;
            this.SourceComboBox.Location = new System.Drawing.Point(110, 30);
            this.SourceComboBox.Name = "SourceComboBox";
            this.SourceComboBox.Size = new System.Drawing.Size(480, 21);
            this.SourceComboBox.TabIndex = 3;
            this.SourceComboBox.SelectedIndexChanged += new System.EventHandler(this.SourceComboBox_SelectedIndexChanged);
            // 
            // ValueLabel
            // 
            this.ValueLabel.AutoSize = true;
            this.ValueLabel.Location = new System.Drawing.Point(3, 60);
            this.ValueLabel.Name = "ValueLabel";
            this.ValueLabel.Size = new System.Drawing.Size(37, 13);
            this.ValueLabel.TabIndex = 4;
            this.ValueLabel.Text = "Value:";
            // 
            // ValueTextBox
            // 
            this.ValueTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ValueTextBox.Location = new System.Drawing.Point(110, 57);
            this.ValueTextBox.Name = "ValueTextBox";
            this.ValueTextBox.Size = new System.Drawing.Size(480, 20);
            this.ValueTextBox.TabIndex = 5;
            this.ValueTextBox.TextChanged += new System.EventHandler(this.ValueTextBox_TextChanged);
            // 
            // DefaultValueLabel
            // 
            this.DefaultValueLabel.AutoSize = true;
            this.DefaultValueLabel.Location = new System.Drawing.Point(3, 86);
            this.DefaultValueLabel.Name = "DefaultValueLabel";
            this.DefaultValueLabel.Size = new System.Drawing.Size(74, 13);
            this.DefaultValueLabel.TabIndex = 6;
            this.DefaultValueLabel.Text = "DefaultValue:";
            // 
            // DefaultValueTextBox
            // 
            this.DefaultValueTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.DefaultValueTextBox.Location = new System.Drawing.Point(110, 83);
            this.DefaultValueTextBox.Name = "DefaultValueTextBox";
            this.DefaultValueTextBox.Size = new System.Drawing.Size(480, 20);
            this.DefaultValueTextBox.TabIndex = 7;
            this.DefaultValueTextBox.TextChanged += new System.EventHandler(this.DefaultValueTextBox_TextChanged);
            // 
            // ParamDescLabel
            // 
            this.ParamDescLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ParamDescLabel.Location = new System.Drawing.Point(3, 112);
            this.ParamDescLabel.Name = "ParamDescLabel";
            this.ParamDescLabel.Size = new System.Drawing.Size(587, 240);
            this.ParamDescLabel.TabIndex = 8;
            // 
            // DefineParametersPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ParametersListBox);
            this.Controls.Add(this.EditPanel);
            this.Name = "DPWP_Layout";
            this.Size = new System.Drawing.Size(884, 387);
            this.EditPanel.ResumeLayout(false);
            this.EditPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListBox ParametersListBox;
        private System.Windows.Forms.Panel EditPanel;
        private System.Windows.Forms.Label NameLabel;
        private System.Windows.Forms.ComboBox NameComboBox;
        private System.Windows.Forms.Label SourceLabel;
        private System.Windows.Forms.ComboBox SourceComboBox;
        private System.Windows.Forms.Label ValueLabel;
        private System.Windows.Forms.TextBox ValueTextBox;
        private System.Windows.Forms.Label DefaultValueLabel;
        private System.Windows.Forms.TextBox DefaultValueTextBox;
        private System.Windows.Forms.Label ParamDescLabel;
    }
}
