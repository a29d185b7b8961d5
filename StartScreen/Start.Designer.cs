namespace StartScreen
{
    partial class Start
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Start));
            this.buttonStartFWU = new System.Windows.Forms.Button();
            this.buttonAutoConfiguration = new System.Windows.Forms.Button();
            this.labelWelcome = new System.Windows.Forms.Label();
            this.labelSelectMode = new System.Windows.Forms.Label();
            this.buttonDebugAndInformation = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonStartFWU
            // 
            this.buttonStartFWU.Location = new System.Drawing.Point(12, 96);
            this.buttonStartFWU.Name = "buttonStartFWU";
            this.buttonStartFWU.Size = new System.Drawing.Size(257, 36);
            this.buttonStartFWU.TabIndex = 0;
            this.buttonStartFWU.Text = "FWU";
            this.buttonStartFWU.UseVisualStyleBackColor = true;
            this.buttonStartFWU.Click += new System.EventHandler(this.buttonStartFWU_Click);
            // 
            // buttonAutoConfiguration
            // 
            this.buttonAutoConfiguration.Location = new System.Drawing.Point(12, 138);
            this.buttonAutoConfiguration.Name = "buttonAutoConfiguration";
            this.buttonAutoConfiguration.Size = new System.Drawing.Size(257, 36);
            this.buttonAutoConfiguration.TabIndex = 1;
            this.buttonAutoConfiguration.Text = "Auto Configuration";
            this.buttonAutoConfiguration.UseVisualStyleBackColor = true;
            this.buttonAutoConfiguration.Click += new System.EventHandler(this.buttonAutoConfiguration_Click);
            // 
            // labelWelcome
            // 
            this.labelWelcome.AutoSize = true;
            this.labelWelcome.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelWelcome.Location = new System.Drawing.Point(24, 16);
            this.labelWelcome.Name = "labelWelcome";
            this.labelWelcome.Size = new System.Drawing.Size(242, 20);
            this.labelWelcome.TabIndex = 2;
            this.labelWelcome.Text = "Welcome to Unified Support Tool";
            // 
            // labelSelectMode
            // 
            this.labelSelectMode.AutoSize = true;
            this.labelSelectMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSelectMode.Location = new System.Drawing.Point(44, 53);
            this.labelSelectMode.Name = "labelSelectMode";
            this.labelSelectMode.Size = new System.Drawing.Size(205, 17);
            this.labelSelectMode.TabIndex = 3;
            this.labelSelectMode.Text = "Please select mode to continue";
            // 
            // buttonDebugAndInformation
            // 
            this.buttonDebugAndInformation.Location = new System.Drawing.Point(12, 180);
            this.buttonDebugAndInformation.Name = "buttonDebugAndInformation";
            this.buttonDebugAndInformation.Size = new System.Drawing.Size(257, 36);
            this.buttonDebugAndInformation.TabIndex = 4;
            this.buttonDebugAndInformation.Text = "Debugging and information";
            this.buttonDebugAndInformation.UseVisualStyleBackColor = true;
            this.buttonDebugAndInformation.Click += new System.EventHandler(this.buttonDebugAndInformation_Click);
            // 
            // Start
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(281, 262);
            this.Controls.Add(this.buttonDebugAndInformation);
            this.Controls.Add(this.labelSelectMode);
            this.Controls.Add(this.labelWelcome);
            this.Controls.Add(this.buttonAutoConfiguration);
            this.Controls.Add(this.buttonStartFWU);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Start";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Unified Support Tool";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonStartFWU;
        private System.Windows.Forms.Button buttonAutoConfiguration;
        private System.Windows.Forms.Label labelWelcome;
        private System.Windows.Forms.Label labelSelectMode;
        private System.Windows.Forms.Button buttonDebugAndInformation;
    }
}
