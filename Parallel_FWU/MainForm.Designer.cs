namespace Parallel_FWU
{
    /// <summary>
    /// Form MainForm
    /// </summary>
    partial class MainForm
    {
        /// <summary>
        /// Designer variable
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up resource being used
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows automation generate code
        /// <summary>
        /// Component initialize - do not modify this method
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.modelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileExitStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.preferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cleanUpUIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.preferencesAutoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.automaticallyStartUpgradeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpHelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.helpAboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.modeTabControl = new System.Windows.Forms.TabControl();
            this.usbTabPage = new System.Windows.Forms.TabPage();
            this.uartTabPage = new System.Windows.Forms.TabPage();
            this.mainInfoGroupBox = new System.Windows.Forms.GroupBox();
            this.mainInfoRichTextBox = new System.Windows.Forms.RichTextBox();
            this.mainSelectDlGroupBox = new System.Windows.Forms.GroupBox();
            this.warningsGroupBox = new System.Windows.Forms.GroupBox();
            this.warningsRichTextBox = new System.Windows.Forms.RichTextBox();
            this.menuStrip1.SuspendLayout();
            this.modeTabControl.SuspendLayout();
            this.mainInfoGroupBox.SuspendLayout();
            this.warningsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.modelToolStripMenuItem,
            this.fileExitStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // modelToolStripMenuItem
            // 
            this.modelToolStripMenuItem.Name = "modelToolStripMenuItem";
            this.modelToolStripMenuItem.Size = new System.Drawing.Size(108, 22);
            this.modelToolStripMenuItem.Text = "Model";
            // 
            // fileExitStripMenuItem
            // 
            this.fileExitStripMenuItem.Name = "fileExitStripMenuItem";
            this.fileExitStripMenuItem.Size = new System.Drawing.Size(108, 22);
            this.fileExitStripMenuItem.Text = "Exit";
            this.fileExitStripMenuItem.Click += new System.EventHandler(this.exitPFWUfileToolStripMenuItem);
            // 
            // preferencesToolStripMenuItem
            // 
            this.preferencesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cleanUpUIToolStripMenuItem,
            this.preferencesAutoToolStripMenuItem,
            this.automaticallyStartUpgradeToolStripMenuItem,
            this.configurationToolStripMenuItem});
            this.preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
            this.preferencesToolStripMenuItem.Size = new System.Drawing.Size(80, 20);
            this.preferencesToolStripMenuItem.Text = "Preferences";
            // 
            // cleanUpUIToolStripMenuItem
            // 
            this.cleanUpUIToolStripMenuItem.Name = "cleanUpUIToolStripMenuItem";
            this.cleanUpUIToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.cleanUpUIToolStripMenuItem.Text = "Clean up UI";
            this.cleanUpUIToolStripMenuItem.Click += new System.EventHandler(this.cleanUpUIToolStripMenuItem_Click);
            // 
            // preferencesAutoToolStripMenuItem
            // 
            this.preferencesAutoToolStripMenuItem.Checked = global::Parallel_FWU.Properties.Settings.Default.SettingAutoReArrange;
            this.preferencesAutoToolStripMenuItem.Name = "preferencesAutoToolStripMenuItem";
            this.preferencesAutoToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.preferencesAutoToolStripMenuItem.Text = "Auto rearrange";
            this.preferencesAutoToolStripMenuItem.Click += new System.EventHandler(this.ToggleAutoArrange);
            // 
            // automaticallyStartUpgradeToolStripMenuItem
            // 
            this.automaticallyStartUpgradeToolStripMenuItem.Checked = global::Parallel_FWU.Properties.Settings.Default.SettingAutomaticallyStartUpgrade;
            this.automaticallyStartUpgradeToolStripMenuItem.Name = "automaticallyStartUpgradeToolStripMenuItem";
            this.automaticallyStartUpgradeToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.automaticallyStartUpgradeToolStripMenuItem.Text = "Automatically start upgrade";
            this.automaticallyStartUpgradeToolStripMenuItem.CheckStateChanged += new System.EventHandler(this.automaticallyStartUpgradeToolStripMenuItem_CheckStateChanged);
            this.automaticallyStartUpgradeToolStripMenuItem.Click += new System.EventHandler(this.automaticallyStartUpgradeToolStripMenuItem_Click);
            // 
            // configurationToolStripMenuItem
            // 
            this.configurationToolStripMenuItem.Name = "configurationToolStripMenuItem";
            this.configurationToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.configurationToolStripMenuItem.Text = "Configuration";
            this.configurationToolStripMenuItem.Click += new System.EventHandler(this.configurationToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpHelpToolStripMenuItem,
            this.toolStripSeparator2,
            this.helpAboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // helpHelpToolStripMenuItem
            // 
            this.helpHelpToolStripMenuItem.Name = "helpHelpToolStripMenuItem";
            this.helpHelpToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.helpHelpToolStripMenuItem.Text = "Help F1";
            this.helpHelpToolStripMenuItem.Click += new System.EventHandler(this.helpPFWUhelpToolStripMenuItem);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(111, 6);
            // 
            // helpAboutToolStripMenuItem
            // 
            this.helpAboutToolStripMenuItem.Name = "helpAboutToolStripMenuItem";
            this.helpAboutToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.helpAboutToolStripMenuItem.Text = "About";
            this.helpAboutToolStripMenuItem.Click += new System.EventHandler(this.aboutPFWUhelpToolStripMenuItem);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.preferencesToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1264, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // modeTabControl
            // 
            this.modeTabControl.Controls.Add(this.usbTabPage);
            this.modeTabControl.Controls.Add(this.uartTabPage);
            this.modeTabControl.Location = new System.Drawing.Point(12, 24);
            this.modeTabControl.Name = "modeTabControl";
            this.modeTabControl.SelectedIndex = 0;
            this.modeTabControl.Size = new System.Drawing.Size(970, 688);
            this.modeTabControl.TabIndex = 1;
            this.modeTabControl.SelectedIndexChanged += new System.EventHandler(this.modeTabControl_SelectedIndexChanged);
            // 
            // usbTabPage
            // 
            this.usbTabPage.BackColor = System.Drawing.SystemColors.Control;
            this.usbTabPage.Location = new System.Drawing.Point(4, 22);
            this.usbTabPage.Name = "usbTabPage";
            this.usbTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.usbTabPage.Size = new System.Drawing.Size(962, 662);
            this.usbTabPage.TabIndex = 0;
            this.usbTabPage.Text = "USB mode";
            // 
            // uartTabPage
            // 
            this.uartTabPage.Location = new System.Drawing.Point(4, 22);
            this.uartTabPage.Name = "uartTabPage";
            this.uartTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.uartTabPage.Size = new System.Drawing.Size(962, 662);
            this.uartTabPage.TabIndex = 1;
            this.uartTabPage.Text = "UART mode";
            // 
            // mainInfoGroupBox
            // 
            this.mainInfoGroupBox.Controls.Add(this.mainInfoRichTextBox);
            this.mainInfoGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mainInfoGroupBox.ForeColor = System.Drawing.Color.RoyalBlue;
            this.mainInfoGroupBox.Location = new System.Drawing.Point(988, 158);
            this.mainInfoGroupBox.Name = "mainInfoGroupBox";
            this.mainInfoGroupBox.Size = new System.Drawing.Size(266, 350);
            this.mainInfoGroupBox.TabIndex = 2;
            this.mainInfoGroupBox.TabStop = false;
            this.mainInfoGroupBox.Text = "Info";
            // 
            // mainInfoRichTextBox
            // 
            this.mainInfoRichTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.mainInfoRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.mainInfoRichTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainInfoRichTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mainInfoRichTextBox.Location = new System.Drawing.Point(3, 18);
            this.mainInfoRichTextBox.Name = "mainInfoRichTextBox";
            this.mainInfoRichTextBox.Size = new System.Drawing.Size(260, 329);
            this.mainInfoRichTextBox.TabIndex = 0;
            this.mainInfoRichTextBox.Text = "";
            // 
            // mainSelectDlGroupBox
            // 
            this.mainSelectDlGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mainSelectDlGroupBox.ForeColor = System.Drawing.Color.RoyalBlue;
            this.mainSelectDlGroupBox.Location = new System.Drawing.Point(988, 38);
            this.mainSelectDlGroupBox.Name = "mainSelectDlGroupBox";
            this.mainSelectDlGroupBox.Size = new System.Drawing.Size(266, 116);
            this.mainSelectDlGroupBox.TabIndex = 3;
            this.mainSelectDlGroupBox.TabStop = false;
            this.mainSelectDlGroupBox.Text = "Select download file";
            // 
            // warningsGroupBox
            // 
            this.warningsGroupBox.Controls.Add(this.warningsRichTextBox);
            this.warningsGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.warningsGroupBox.ForeColor = System.Drawing.Color.RoyalBlue;
            this.warningsGroupBox.Location = new System.Drawing.Point(988, 514);
            this.warningsGroupBox.Name = "warningsGroupBox";
            this.warningsGroupBox.Size = new System.Drawing.Size(266, 198);
            this.warningsGroupBox.TabIndex = 4;
            this.warningsGroupBox.TabStop = false;
            this.warningsGroupBox.Text = "Warnings";
            // 
            // warningsRichTextBox
            // 
            this.warningsRichTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.warningsRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.warningsRichTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.warningsRichTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.warningsRichTextBox.Location = new System.Drawing.Point(3, 18);
            this.warningsRichTextBox.Name = "warningsRichTextBox";
            this.warningsRichTextBox.Size = new System.Drawing.Size(260, 177);
            this.warningsRichTextBox.TabIndex = 0;
            this.warningsRichTextBox.Text = "";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(1264, 722);
            this.Controls.Add(this.warningsGroupBox);
            this.Controls.Add(this.mainSelectDlGroupBox);
            this.Controls.Add(this.mainInfoGroupBox);
            this.Controls.Add(this.modeTabControl);
            this.Controls.Add(this.menuStrip1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MaximumSize = new System.Drawing.Size(1280, 760);
            this.MinimumSize = new System.Drawing.Size(1280, 760);
            this.Name = "MainForm";
            this.Text = "Parallel Firmware Update";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResizeEnd += new System.EventHandler(this.MainForm_ResizeEnd);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.modeTabControl.ResumeLayout(false);
            this.mainInfoGroupBox.ResumeLayout(false);
            this.warningsGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fileExitStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem preferencesToolStripMenuItem;
        /// <summary>
        /// Starts from the saved setting. ToggleAutoArrange flips and saves it by hand.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem preferencesAutoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpHelpToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem helpAboutToolStripMenuItem;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem cleanUpUIToolStripMenuItem;
        /// <summary>
        /// Page order is fixed: index 0 is USB mode and index 1 is UART mode, which the switch
        /// statements in MainForm rely on.
        /// </summary>
        private System.Windows.Forms.TabControl modeTabControl;
        private System.Windows.Forms.TabPage usbTabPage;
        private System.Windows.Forms.TabPage uartTabPage;
        private System.Windows.Forms.GroupBox mainInfoGroupBox;
        private System.Windows.Forms.GroupBox mainSelectDlGroupBox;
        private System.Windows.Forms.RichTextBox mainInfoRichTextBox;
        private System.Windows.Forms.ToolStripMenuItem configurationToolStripMenuItem;
        /// <summary>
        /// Clicking toggles the check by hand; CheckStateChanged then applies the mode to the USB
        /// panels.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem automaticallyStartUpgradeToolStripMenuItem;
        /// <summary>
        /// The drop-down holds only the model entries added at startup, so each entry's position is
        /// its index in Config.HandsetList.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem modelToolStripMenuItem;
        private System.Windows.Forms.GroupBox warningsGroupBox;
        private System.Windows.Forms.RichTextBox warningsRichTextBox;
    }
}
