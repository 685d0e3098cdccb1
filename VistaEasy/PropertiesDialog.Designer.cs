namespace VistaEasy
{
    partial class PropertiesDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.AutoClosePrescanWindowCheckBox = new System.Windows.Forms.CheckBox();
            this.MinimizeScanDialogCheckBox = new System.Windows.Forms.CheckBox();
            this.UseVistaEasyViewCheckBox = new System.Windows.Forms.CheckBox();
            this.SaveButton = new System.Windows.Forms.Button();
            this.PrescanWindowUndecoratedCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.y2_tb = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.x2_tb = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.y1_tb = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.x1_tb = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.modesComboBox = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.devicesComboBox = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // AutoClosePrescanWindowCheckBox
            // 
            this.AutoClosePrescanWindowCheckBox.AutoSize = true;
            this.AutoClosePrescanWindowCheckBox.Checked = true;
            this.AutoClosePrescanWindowCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.AutoClosePrescanWindowCheckBox.Location = new System.Drawing.Point(6, 46);
            this.AutoClosePrescanWindowCheckBox.Name = "AutoClosePrescanWindowCheckBox";
            this.AutoClosePrescanWindowCheckBox.Size = new System.Drawing.Size(157, 17);
            this.AutoClosePrescanWindowCheckBox.TabIndex = 1;
            this.AutoClosePrescanWindowCheckBox.Text = "Autoclose Prescan Window";
            this.AutoClosePrescanWindowCheckBox.UseVisualStyleBackColor = true;
            // 
            // MinimizeScanDialogCheckBox
            // 
            this.MinimizeScanDialogCheckBox.AutoSize = true;
            this.MinimizeScanDialogCheckBox.Checked = true;
            this.MinimizeScanDialogCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.MinimizeScanDialogCheckBox.Location = new System.Drawing.Point(6, 73);
            this.MinimizeScanDialogCheckBox.Name = "MinimizeScanDialogCheckBox";
            this.MinimizeScanDialogCheckBox.Size = new System.Drawing.Size(198, 17);
            this.MinimizeScanDialogCheckBox.TabIndex = 2;
            this.MinimizeScanDialogCheckBox.Text = "Open the prescan window minimized";
            this.MinimizeScanDialogCheckBox.UseVisualStyleBackColor = true;
            // 
            // UseVistaEasyViewCheckBox
            // 
            this.UseVistaEasyViewCheckBox.AutoSize = true;
            this.UseVistaEasyViewCheckBox.Location = new System.Drawing.Point(6, 99);
            this.UseVistaEasyViewCheckBox.Name = "UseVistaEasyViewCheckBox";
            this.UseVistaEasyViewCheckBox.Size = new System.Drawing.Size(117, 17);
            this.UseVistaEasyViewCheckBox.TabIndex = 3;
            this.UseVistaEasyViewCheckBox.Text = "Use VistaEasyView";
            this.UseVistaEasyViewCheckBox.UseVisualStyleBackColor = true;
            // 
            // SaveButton
            // 
            this.SaveButton.Location = new System.Drawing.Point(282, 168);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(151, 32);
            this.SaveButton.TabIndex = 4;
            this.SaveButton.Text = "Save";
            this.SaveButton.UseVisualStyleBackColor = true;
            this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // PrescanWindowUndecoratedCheckBox
            // 
            this.PrescanWindowUndecoratedCheckBox.AutoSize = true;
            this.PrescanWindowUndecoratedCheckBox.Checked = true;
            this.PrescanWindowUndecoratedCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.PrescanWindowUndecoratedCheckBox.Location = new System.Drawing.Point(6, 19);
            this.PrescanWindowUndecoratedCheckBox.Name = "PrescanWindowUndecoratedCheckBox";
            this.PrescanWindowUndecoratedCheckBox.Size = new System.Drawing.Size(219, 17);
            this.PrescanWindowUndecoratedCheckBox.TabIndex = 5;
            this.PrescanWindowUndecoratedCheckBox.Text = "Hide prescan window title bar and border";
            this.PrescanWindowUndecoratedCheckBox.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.y2_tb);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.x2_tb);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.y1_tb);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.x1_tb);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(282, 65);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(151, 97);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Prescan window position";
            // 
            // y2_tb
            // 
            this.y2_tb.Location = new System.Drawing.Point(97, 60);
            this.y2_tb.Name = "y2_tb";
            this.y2_tb.Size = new System.Drawing.Size(36, 20);
            this.y2_tb.TabIndex = 7;
            this.y2_tb.Text = "700";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(82, 63);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(18, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "y2";
            // 
            // x2_tb
            // 
            this.x2_tb.Location = new System.Drawing.Point(24, 60);
            this.x2_tb.Name = "x2_tb";
            this.x2_tb.Size = new System.Drawing.Size(36, 20);
            this.x2_tb.TabIndex = 5;
            this.x2_tb.Text = "700";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(9, 63);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(18, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "x2";
            // 
            // y1_tb
            // 
            this.y1_tb.Location = new System.Drawing.Point(97, 27);
            this.y1_tb.Name = "y1_tb";
            this.y1_tb.Size = new System.Drawing.Size(36, 20);
            this.y1_tb.TabIndex = 3;
            this.y1_tb.Text = "200";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(82, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(18, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "y1";
            // 
            // x1_tb
            // 
            this.x1_tb.Location = new System.Drawing.Point(24, 27);
            this.x1_tb.Name = "x1_tb";
            this.x1_tb.Size = new System.Drawing.Size(36, 20);
            this.x1_tb.TabIndex = 1;
            this.x1_tb.Text = "200";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(21, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "x1 ";
            // 
            // modesComboBox
            // 
            this.modesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.modesComboBox.FormattingEnabled = true;
            this.modesComboBox.Location = new System.Drawing.Point(167, 32);
            this.modesComboBox.Name = "modesComboBox";
            this.modesComboBox.Size = new System.Drawing.Size(266, 21);
            this.modesComboBox.TabIndex = 7;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 35);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(87, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "Acquisition mode";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 8);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(41, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "Device";
            // 
            // devicesComboBox
            // 
            this.devicesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.devicesComboBox.FormattingEnabled = true;
            this.devicesComboBox.Location = new System.Drawing.Point(167, 5);
            this.devicesComboBox.Name = "devicesComboBox";
            this.devicesComboBox.Size = new System.Drawing.Size(266, 21);
            this.devicesComboBox.TabIndex = 9;
            this.devicesComboBox.SelectionChangeCommitted += new System.EventHandler(this.devicesComboBox_SelectionChangeCommitted);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.PrescanWindowUndecoratedCheckBox);
            this.groupBox2.Controls.Add(this.AutoClosePrescanWindowCheckBox);
            this.groupBox2.Controls.Add(this.MinimizeScanDialogCheckBox);
            this.groupBox2.Controls.Add(this.UseVistaEasyViewCheckBox);
            this.groupBox2.Location = new System.Drawing.Point(12, 65);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(257, 135);
            this.groupBox2.TabIndex = 11;
            this.groupBox2.TabStop = false;
            // 
            // PropertiesDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(441, 208);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.devicesComboBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.modesComboBox);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.SaveButton);
            this.Name = "PropertiesDialog";
            this.Text = "VistaEasy Properties Dialog";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.PropertiesDialog_FormClosed);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox AutoClosePrescanWindowCheckBox;
        private System.Windows.Forms.CheckBox MinimizeScanDialogCheckBox;
        private System.Windows.Forms.CheckBox UseVistaEasyViewCheckBox;
        private System.Windows.Forms.Button SaveButton;
        private System.Windows.Forms.CheckBox PrescanWindowUndecoratedCheckBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox y2_tb;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox x2_tb;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox y1_tb;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox x1_tb;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox modesComboBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox devicesComboBox;
        private System.Windows.Forms.GroupBox groupBox2;
    }
}
