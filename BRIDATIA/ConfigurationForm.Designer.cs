namespace BRIDATIA
{
    partial class ConfigurationForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.configurationGroupBox = new System.Windows.Forms.GroupBox();
            this.baudRateComboBox = new System.Windows.Forms.ComboBox();
            this.baudRateTextBox = new System.Windows.Forms.TextBox();
            this.targetTypeTextBox = new System.Windows.Forms.TextBox();
            this.deviceNameTextBox = new System.Windows.Forms.TextBox();
            this.targetTypeComboBox = new System.Windows.Forms.ComboBox();
            this.enterDeviceNameTextBox = new System.Windows.Forms.TextBox();
            this.deviceGroupBox = new System.Windows.Forms.GroupBox();
            this.deviceComboBox = new System.Windows.Forms.ComboBox();
            this.deviceTextBox = new System.Windows.Forms.TextBox();
            this.restoreDefaultButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.saveButton = new System.Windows.Forms.Button();
            this.configurationGroupBox.SuspendLayout();
            this.deviceGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // configurationGroupBox
            // 
            this.configurationGroupBox.Controls.Add(this.baudRateComboBox);
            this.configurationGroupBox.Controls.Add(this.baudRateTextBox);
            this.configurationGroupBox.Controls.Add(this.targetTypeTextBox);
            this.configurationGroupBox.Controls.Add(this.deviceNameTextBox);
            this.configurationGroupBox.Controls.Add(this.targetTypeComboBox);
            this.configurationGroupBox.Controls.Add(this.enterDeviceNameTextBox);
            this.configurationGroupBox.ForeColor = System.Drawing.Color.RoyalBlue;
            this.configurationGroupBox.Location = new System.Drawing.Point(12, 82);
            this.configurationGroupBox.Name = "configurationGroupBox";
            this.configurationGroupBox.Size = new System.Drawing.Size(336, 126);
            this.configurationGroupBox.TabIndex = 0;
            this.configurationGroupBox.TabStop = false;
            this.configurationGroupBox.Text = "Configuration";
            // 
            // baudRateComboBox
            // 
            this.baudRateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.baudRateComboBox.FormattingEnabled = true;
            this.baudRateComboBox.Location = new System.Drawing.Point(109, 89);
            this.baudRateComboBox.Margin = new System.Windows.Forms.Padding(10);
            this.baudRateComboBox.Name = "baudRateComboBox";
            this.baudRateComboBox.Size = new System.Drawing.Size(214, 21);
            this.baudRateComboBox.TabIndex = 3;
            this.baudRateComboBox.SelectedIndexChanged += new System.EventHandler(this.baudRateComboBox_SelectedIndexChanged);
            // 
            // baudRateTextBox
            // 
            this.baudRateTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.baudRateTextBox.Location = new System.Drawing.Point(13, 92);
            this.baudRateTextBox.Margin = new System.Windows.Forms.Padding(10);
            this.baudRateTextBox.Name = "baudRateTextBox";
            this.baudRateTextBox.ReadOnly = true;
            this.baudRateTextBox.Size = new System.Drawing.Size(76, 13);
            this.baudRateTextBox.TabIndex = 6;
            this.baudRateTextBox.Text = "Baud Rate:";
            // 
            // targetTypeTextBox
            // 
            this.targetTypeTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.targetTypeTextBox.Location = new System.Drawing.Point(13, 59);
            this.targetTypeTextBox.Margin = new System.Windows.Forms.Padding(10);
            this.targetTypeTextBox.Name = "targetTypeTextBox";
            this.targetTypeTextBox.ReadOnly = true;
            this.targetTypeTextBox.Size = new System.Drawing.Size(76, 13);
            this.targetTypeTextBox.TabIndex = 5;
            this.targetTypeTextBox.Text = "Target Type:";
            // 
            // deviceNameTextBox
            // 
            this.deviceNameTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.deviceNameTextBox.Location = new System.Drawing.Point(13, 26);
            this.deviceNameTextBox.Margin = new System.Windows.Forms.Padding(10);
            this.deviceNameTextBox.Name = "deviceNameTextBox";
            this.deviceNameTextBox.ReadOnly = true;
            this.deviceNameTextBox.Size = new System.Drawing.Size(76, 13);
            this.deviceNameTextBox.TabIndex = 4;
            this.deviceNameTextBox.Text = "Device Name:";
            // 
            // targetTypeComboBox
            // 
            this.targetTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.targetTypeComboBox.FormattingEnabled = true;
            this.targetTypeComboBox.Location = new System.Drawing.Point(109, 56);
            this.targetTypeComboBox.Margin = new System.Windows.Forms.Padding(10);
            this.targetTypeComboBox.Name = "targetTypeComboBox";
            this.targetTypeComboBox.Size = new System.Drawing.Size(214, 21);
            this.targetTypeComboBox.TabIndex = 2;
            this.targetTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.targetTypeComboBox_SelectedIndexChanged);
            // 
            // enterDeviceNameTextBox
            // 
            this.enterDeviceNameTextBox.Location = new System.Drawing.Point(109, 23);
            this.enterDeviceNameTextBox.Margin = new System.Windows.Forms.Padding(10);
            this.enterDeviceNameTextBox.Name = "enterDeviceNameTextBox";
            this.enterDeviceNameTextBox.Size = new System.Drawing.Size(214, 20);
            this.enterDeviceNameTextBox.TabIndex = 3;
            // 
            // deviceGroupBox
            // 
            this.deviceGroupBox.Controls.Add(this.deviceComboBox);
            this.deviceGroupBox.Controls.Add(this.deviceTextBox);
            this.deviceGroupBox.ForeColor = System.Drawing.Color.RoyalBlue;
            this.deviceGroupBox.Location = new System.Drawing.Point(12, 12);
            this.deviceGroupBox.Name = "deviceGroupBox";
            this.deviceGroupBox.Size = new System.Drawing.Size(336, 64);
            this.deviceGroupBox.TabIndex = 4;
            this.deviceGroupBox.TabStop = false;
            this.deviceGroupBox.Text = "Device";
            // 
            // deviceComboBox
            // 
            this.deviceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.deviceComboBox.FormattingEnabled = true;
            this.deviceComboBox.Location = new System.Drawing.Point(109, 26);
            this.deviceComboBox.Margin = new System.Windows.Forms.Padding(10);
            this.deviceComboBox.Name = "deviceComboBox";
            this.deviceComboBox.Size = new System.Drawing.Size(214, 21);
            this.deviceComboBox.TabIndex = 3;
            this.deviceComboBox.SelectedIndexChanged += new System.EventHandler(this.deviceComboBox_SelectedIndexChanged);
            // 
            // deviceTextBox
            // 
            this.deviceTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.deviceTextBox.Location = new System.Drawing.Point(13, 29);
            this.deviceTextBox.Margin = new System.Windows.Forms.Padding(10);
            this.deviceTextBox.Name = "deviceTextBox";
            this.deviceTextBox.ReadOnly = true;
            this.deviceTextBox.Size = new System.Drawing.Size(76, 13);
            this.deviceTextBox.TabIndex = 6;
            this.deviceTextBox.Text = "Device:";
            // 
            // restoreDefaultButton
            // 
            this.restoreDefaultButton.Location = new System.Drawing.Point(75, 214);
            this.restoreDefaultButton.Name = "restoreDefaultButton";
            this.restoreDefaultButton.Size = new System.Drawing.Size(87, 23);
            this.restoreDefaultButton.TabIndex = 5;
            this.restoreDefaultButton.Text = "Restore default";
            this.restoreDefaultButton.UseVisualStyleBackColor = true;
            this.restoreDefaultButton.Click += new System.EventHandler(this.restoreDefaultButton_Click);
            // 
            // removeButton
            // 
            this.removeButton.Location = new System.Drawing.Point(168, 214);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(87, 23);
            this.removeButton.TabIndex = 6;
            this.removeButton.Text = "Remove";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(261, 214);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(87, 23);
            this.saveButton.TabIndex = 7;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // ConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(363, 249);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.restoreDefaultButton);
            this.Controls.Add(this.deviceGroupBox);
            this.Controls.Add(this.configurationGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ConfigurationForm";
            this.Text = "Device Configuration";
            this.configurationGroupBox.ResumeLayout(false);
            this.configurationGroupBox.PerformLayout();
            this.deviceGroupBox.ResumeLayout(false);
            this.deviceGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox configurationGroupBox;
        private System.Windows.Forms.TextBox baudRateTextBox;
        private System.Windows.Forms.TextBox targetTypeTextBox;
        private System.Windows.Forms.TextBox deviceNameTextBox;
        private System.Windows.Forms.TextBox enterDeviceNameTextBox;
        private System.Windows.Forms.ComboBox targetTypeComboBox;
        private System.Windows.Forms.ComboBox baudRateComboBox;
        private System.Windows.Forms.GroupBox deviceGroupBox;
        private System.Windows.Forms.ComboBox deviceComboBox;
        private System.Windows.Forms.TextBox deviceTextBox;
        private System.Windows.Forms.Button restoreDefaultButton;
        private System.Windows.Forms.Button removeButton;
        private System.Windows.Forms.Button saveButton;
    }
}
