namespace DebugReport
{
    partial class DebugReport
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DebugReport));
            this.textBoxDebugReport = new System.Windows.Forms.RichTextBox();
            this.btn_GetDebugReport = new System.Windows.Forms.Button();
            this.btn_SendAsEmail = new System.Windows.Forms.Button();
            this.btn_CopyToClipboard = new System.Windows.Forms.Button();
            this.HSInfoLabel = new System.Windows.Forms.Label();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBoxDebugReport
            // 
            this.textBoxDebugReport.Location = new System.Drawing.Point(7, 76);
            this.textBoxDebugReport.Name = "textBoxDebugReport";
            this.textBoxDebugReport.Size = new System.Drawing.Size(444, 430);
            this.textBoxDebugReport.TabIndex = 0;
            this.textBoxDebugReport.Text = "";
            // 
            // btn_GetDebugReport
            // 
            this.btn_GetDebugReport.Location = new System.Drawing.Point(275, 44);
            this.btn_GetDebugReport.Name = "btn_GetDebugReport";
            this.btn_GetDebugReport.Size = new System.Drawing.Size(175, 26);
            this.btn_GetDebugReport.TabIndex = 1;
            this.btn_GetDebugReport.Text = "Get debug report";
            this.btn_GetDebugReport.UseVisualStyleBackColor = true;
            this.btn_GetDebugReport.Click += new System.EventHandler(this.btn_GetDebugReport_Click);
            // 
            // btn_SendAsEmail
            // 
            this.btn_SendAsEmail.Location = new System.Drawing.Point(275, 512);
            this.btn_SendAsEmail.Name = "btn_SendAsEmail";
            this.btn_SendAsEmail.Size = new System.Drawing.Size(175, 26);
            this.btn_SendAsEmail.TabIndex = 2;
            this.btn_SendAsEmail.Text = "Send as email";
            this.btn_SendAsEmail.UseVisualStyleBackColor = true;
            this.btn_SendAsEmail.Click += new System.EventHandler(this.btn_SendAsEmail_Click);
            // 
            // btn_CopyToClipboard
            // 
            this.btn_CopyToClipboard.Location = new System.Drawing.Point(7, 512);
            this.btn_CopyToClipboard.Name = "btn_CopyToClipboard";
            this.btn_CopyToClipboard.Size = new System.Drawing.Size(175, 26);
            this.btn_CopyToClipboard.TabIndex = 3;
            this.btn_CopyToClipboard.Text = "Copy to clipboard";
            this.btn_CopyToClipboard.UseVisualStyleBackColor = true;
            this.btn_CopyToClipboard.Click += new System.EventHandler(this.btn_CopyToClipboard_Click);
            // 
            // HSInfoLabel
            // 
            this.HSInfoLabel.AutoSize = true;
            this.HSInfoLabel.Location = new System.Drawing.Point(12, 19);
            this.HSInfoLabel.Name = "HSInfoLabel";
            this.HSInfoLabel.Size = new System.Drawing.Size(0, 13);
            this.HSInfoLabel.TabIndex = 5;
            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Location = new System.Drawing.Point(208, 19);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(0, 13);
            this.StatusLabel.TabIndex = 6;
            // 
            // DebugReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(455, 551);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.HSInfoLabel);
            this.Controls.Add(this.btn_CopyToClipboard);
            this.Controls.Add(this.btn_SendAsEmail);
            this.Controls.Add(this.btn_GetDebugReport);
            this.Controls.Add(this.textBoxDebugReport);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(471, 589);
            this.MinimumSize = new System.Drawing.Size(471, 589);
            this.Name = "DebugReport";
            this.Text = "Debug Report";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DebugReport_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.RichTextBox textBoxDebugReport;
        private System.Windows.Forms.Button btn_GetDebugReport;
        private System.Windows.Forms.Button btn_SendAsEmail;
        private System.Windows.Forms.Button btn_CopyToClipboard;
        private System.Windows.Forms.Label HSInfoLabel;
        private System.Windows.Forms.Label StatusLabel;
    }
}
