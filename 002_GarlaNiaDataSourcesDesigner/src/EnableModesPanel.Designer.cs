namespace GarlaNia.DataSources.Designer
{
    partial class EnableModesPanel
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
            this.InsertCheckBox = new System.Windows.Forms.CheckBox();
            this.UpdateCheckBox = new System.Windows.Forms.CheckBox();
            this.DeleteCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(125, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "Choose the changes that the data source allows";
            // 
            // InsertCheckBox
            // 
            this.InsertCheckBox.AutoSize = true;
            this.InsertCheckBox.Location = new System.Drawing.Point(13, 36);
            this.InsertCheckBox.Name = "InsertCheckBox";
            this.InsertCheckBox.Size = new System.Drawing.Size(91, 17);
            this.InsertCheckBox.TabIndex = 1;
            this.InsertCheckBox.Text = "Enable &Insert";
            this.InsertCheckBox.UseVisualStyleBackColor = true;
            // 
            // UpdateCheckBox
            // 
            this.UpdateCheckBox.AutoSize = true;
            this.UpdateCheckBox.Location = new System.Drawing.Point(13, 62);
            this.UpdateCheckBox.Name = "UpdateCheckBox";
            this.UpdateCheckBox.Size = new System.Drawing.Size(95, 17);
            this.UpdateCheckBox.TabIndex = 2;
            this.UpdateCheckBox.Text = "Enable &Update";
            this.UpdateCheckBox.UseVisualStyleBackColor = true;
            // 
            // DeleteCheckBox
            // 
            this.DeleteCheckBox.AutoSize = true;
            this.DeleteCheckBox.Location = new System.Drawing.Point(13, 88);
            this.DeleteCheckBox.Name = "DeleteCheckBox";
            this.DeleteCheckBox.Size = new System.Drawing.Size(92, 17);
            this.DeleteCheckBox.TabIndex = 3;
            this.DeleteCheckBox.Text = "Enable &Delete";
            this.DeleteCheckBox.UseVisualStyleBackColor = true;
            // 
            // EnableModesPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.InsertCheckBox);
            this.Controls.Add(this.UpdateCheckBox);
            this.Controls.Add(this.DeleteCheckBox);
            this.Name = "EMWP_Layout";
            this.Size = new System.Drawing.Size(884, 387);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox InsertCheckBox;
        private System.Windows.Forms.CheckBox UpdateCheckBox;
        private System.Windows.Forms.CheckBox DeleteCheckBox;
    }
}
