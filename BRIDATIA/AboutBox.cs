/*
 * Shows a fixed-size dialog, centred on its owner, holding one label that fills it and names the
 * tool.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace BRIDATIA
{
    /// <summary>
    /// Help > About: the tool's name and version.
    /// </summary>
    public class AboutBox : Form
    {
        public AboutBox()
        {
            Text = "About";
            Size = new Size(360, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // The version comes from the executing assembly's metadata at run time, so it tracks
            // each build.
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "Unified Support Tool\nParallel firmware update for DECT handsets\nVersion "
                     + Assembly.GetExecutingAssembly().GetName().Version
            });
        }
    }
}
