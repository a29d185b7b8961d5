/*
 * Shows a mode-selection window where only the tools allowed by FeatureCfg get a button. The
 * allowed buttons are stacked from the top and the window is sized to fit them. Clicking a button
 * opens that tool's form and hides this window instead of closing it.
 */
using Common;
using System;
using System.Windows.Forms;

namespace StartScreen
{
    public partial class Start : Form
    {
        public Start()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the buttons it moves exist only once
            // that call has created them.
            startScreen_ArrangeButtons();
        }

        /* ArrangeButtons
         * -----------------
         * This function displays and arranges the buttons on the start screen based on the features that are allowed.
        */
        private void startScreen_ArrangeButtons()
        {
            // Matches the first button's designer location; each shown button takes the current
            // point and pushes it 42 down (36 height plus a 6 gap).
            var currentScreenPosition = new System.Drawing.Point(12, 96);
            // Worked example: with FWU and debugging allowed, they sit at Y 96 and 138, and the
            // height becomes 174 + 84 = 258.
            int formHeight = 174;

            /* FWU Button */
            if (FeatureCfg.FeatCfg_IsAllowed(FeatureCfg.Features.FEATURE_BRIDATIA) == true)
            {
                buttonStartFWU.Visible = true;
                buttonStartFWU.Enabled = true;

                buttonStartFWU.Location = currentScreenPosition;
                currentScreenPosition.Y += 42;
                formHeight += 42;
            }
            else
            {
                // A skipped button leaves no gap, since the position only advances for shown
                // buttons.
                buttonStartFWU.Visible = false;
            }

            /* FACTORY Button */
            if (FeatureCfg.FeatCfg_IsAllowed(FeatureCfg.Features.FEATURE_AUTO_CONFIGURATION) == true)
            {
                buttonAutoConfiguration.Visible = true;
                buttonAutoConfiguration.Enabled = true;

                buttonAutoConfiguration.Location = currentScreenPosition;
                currentScreenPosition.Y += 42;
                formHeight += 42;
            }
            else
            {
                buttonAutoConfiguration.Visible = false;
            }

            /* DEBUGGING AND INFORMATION Button */
            if (FeatureCfg.FeatCfg_IsAllowed(FeatureCfg.Features.FEATURE_DEBUG_REPORT) == true)
            {
                buttonDebugAndInformation.Visible = true;
                buttonDebugAndInformation.Enabled = true;

                buttonDebugAndInformation.Location = currentScreenPosition;
                currentScreenPosition.Y += 42;
                formHeight += 42;
            }
            else
            {
                buttonDebugAndInformation.Visible = false;
            }

            // Form.Height is the outer height, title bar and borders included, not the client
            // area.
            this.Height = formHeight;

            return;
        }

        private void buttonStartFWU_Click(object sender, EventArgs e)
        {
            BRIDATIA.MainForm fwuForm = new BRIDATIA.MainForm("", "");

            fwuForm.Show();
            // Hide keeps this form and its handlers alive while the tool form is open.
            this.Hide();
        }

        private void buttonAutoConfiguration_Click(object sender, EventArgs e)
        {
            AutoConfig.ConfigureHs autoConfigForm = new AutoConfig.ConfigureHs();

            autoConfigForm.Show();
            this.Hide();
        }

        private void buttonDebugAndInformation_Click(object sender, EventArgs e)
        {
            DebugReport.DebugReport debugReport = new DebugReport.DebugReport();

            debugReport.Show();
            this.Hide();
        }
    }
}
