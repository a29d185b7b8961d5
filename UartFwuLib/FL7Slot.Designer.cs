namespace UartFwuLib
{
    partial class FL7Slot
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
            this.slotProgressInfoTextBox = new System.Windows.Forms.TextBox();
            this.slotInfoTextBox = new System.Windows.Forms.RichTextBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.slotNumberLabel = new System.Windows.Forms.Label();
            this.deviceGroupBox = new System.Windows.Forms.GroupBox();
            this.deviceNametextBox = new System.Windows.Forms.TextBox();
            this.bootModeButton = new System.Windows.Forms.Button();
            this.slotStartButton = new System.Windows.Forms.Button();
            this.slotStatusFinal = new UartFwuLib.SlotStatusFinal();
            this.slotStatusProgress = new UartFwuLib.SlotStatusProgress();
            this.tableLayoutPanel1.SuspendLayout();
            this.deviceGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // slotProgressInfoTextBox
            // 
            this.slotProgressInfoTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.slotProgressInfoTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.slotProgressInfoTextBox.Location = new System.Drawing.Point(4, 80);
            this.slotProgressInfoTextBox.Name = "slotProgressInfoTextBox";
            this.slotProgressInfoTextBox.ReadOnly = true;
            this.slotProgressInfoTextBox.Size = new System.Drawing.Size(214, 11);
            this.slotProgressInfoTextBox.TabIndex = 8;
            this.slotProgressInfoTextBox.Text = "Remaining:";
            // 
            // slotInfoTextBox
            // 
            this.slotInfoTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.slotInfoTextBox.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.slotInfoTextBox.Location = new System.Drawing.Point(3, 14);
            this.slotInfoTextBox.Name = "slotInfoTextBox";
            this.slotInfoTextBox.ReadOnly = true;
            this.slotInfoTextBox.Size = new System.Drawing.Size(176, 15);
            this.slotInfoTextBox.TabIndex = 6;
            this.slotInfoTextBox.Text = "Comport1";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.slotNumberLabel, 0, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(156, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(65, 35);
            this.tableLayoutPanel1.TabIndex = 10;
            // 
            // slotNumberLabel
            // 
            this.slotNumberLabel.AutoSize = true;
            this.slotNumberLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.slotNumberLabel.Location = new System.Drawing.Point(22, 0);
            this.slotNumberLabel.Name = "slotNumberLabel";
            this.slotNumberLabel.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.slotNumberLabel.Size = new System.Drawing.Size(40, 31);
            this.slotNumberLabel.TabIndex = 0;
            this.slotNumberLabel.Text = "xx";
            // 
            // deviceGroupBox
            // 
            this.deviceGroupBox.Controls.Add(this.deviceNametextBox);
            this.deviceGroupBox.Location = new System.Drawing.Point(4, 99);
            this.deviceGroupBox.Name = "deviceGroupBox";
            this.deviceGroupBox.Size = new System.Drawing.Size(146, 49);
            this.deviceGroupBox.TabIndex = 11;
            this.deviceGroupBox.TabStop = false;
            this.deviceGroupBox.Text = "Chosen Model";
            // 
            // deviceNametextBox
            // 
            this.deviceNametextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.deviceNametextBox.Location = new System.Drawing.Point(10, 22);
            this.deviceNametextBox.Name = "deviceNametextBox";
            this.deviceNametextBox.ReadOnly = true;
            this.deviceNametextBox.Size = new System.Drawing.Size(129, 13);
            this.deviceNametextBox.TabIndex = 9;
            // 
            // bootModeButton
            // 
            this.bootModeButton.Location = new System.Drawing.Point(156, 106);
            this.bootModeButton.Name = "bootModeButton";
            this.bootModeButton.Size = new System.Drawing.Size(65, 20);
            this.bootModeButton.TabIndex = 10;
            this.bootModeButton.Text = "BootMode";
            this.bootModeButton.UseVisualStyleBackColor = true;
            this.bootModeButton.Click += new System.EventHandler(this.bootModeButton_Click);
            // 
            // slotStartButton
            // 
            this.slotStartButton.Location = new System.Drawing.Point(156, 128);
            this.slotStartButton.Name = "slotStartButton";
            this.slotStartButton.Size = new System.Drawing.Size(65, 20);
            this.slotStartButton.TabIndex = 1;
            this.slotStartButton.Text = "Start";
            this.slotStartButton.UseVisualStyleBackColor = true;
            this.slotStartButton.Click += new System.EventHandler(this.slotStartButton_Click);
            // 
            // slotStatusFinal
            // 
            this.slotStatusFinal.Location = new System.Drawing.Point(4, 28);
            this.slotStatusFinal.Name = "slotStatusFinal";
            this.slotStatusFinal.Size = new System.Drawing.Size(212, 48);
            this.slotStatusFinal.TabIndex = 9;
            this.slotStatusFinal.Visible = false;
            // 
            // slotStatusProgress
            // 
            this.slotStatusProgress.Location = new System.Drawing.Point(4, 35);
            this.slotStatusProgress.MinimumSize = new System.Drawing.Size(210, 60);
            this.slotStatusProgress.Name = "slotStatusProgress";
            this.slotStatusProgress.Size = new System.Drawing.Size(217, 67);
            this.slotStatusProgress.TabIndex = 7;
            // 
            // FL7Slot
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.bootModeButton);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.slotStatusFinal);
            this.Controls.Add(this.slotStartButton);
            this.Controls.Add(this.deviceGroupBox);
            this.Controls.Add(this.slotProgressInfoTextBox);
            this.Controls.Add(this.slotInfoTextBox);
            this.Controls.Add(this.slotStatusProgress);
            this.MaximumSize = new System.Drawing.Size(225, 155);
            this.MinimumSize = new System.Drawing.Size(225, 155);
            this.Name = "FL7Slot";
            this.Size = new System.Drawing.Size(223, 153);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.deviceGroupBox.ResumeLayout(false);
            this.deviceGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private SlotStatusFinal slotStatusFinal;
        private System.Windows.Forms.TextBox slotProgressInfoTextBox;
        private SlotStatusProgress slotStatusProgress;
        private System.Windows.Forms.RichTextBox slotInfoTextBox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        public System.Windows.Forms.Label slotNumberLabel;
        private System.Windows.Forms.GroupBox deviceGroupBox;
        private System.Windows.Forms.Button slotStartButton;
        private System.Windows.Forms.TextBox deviceNametextBox;
        private System.Windows.Forms.Button bootModeButton;
    }
}
