using System.Drawing;
using System.Windows.Forms;

namespace BRIDATIA
{
    /// <summary>
    /// Progress of one update: a phase label over a ColorProgressbar (0..100). The slot and the
    /// auto configuration screen use it under their own names.
    /// </summary>
    public class PanelStatusProgress : UserControl
    {
        private Label phaseLabel = new Label { Dock = DockStyle.Top, Height = 20 };

        public ColorProgressbar ColorProgressbar1 { get; } = new ColorProgressbar { Dock = DockStyle.Top, Height = 20, ForeColor = Color.LimeGreen };

        public PanelStatusProgress()
        {
            Controls.Add(ColorProgressbar1);
            Controls.Add(phaseLabel);
        }

        public void SetProgressValue(int percent)
        {
            ColorProgressbar1.Value = percent;
        }

        private void SetPhase(string phase, int percent)
        {
            phaseLabel.Text = phase;
            SetProgressValue(percent);
            Show();
        }

        public void SetProgressToErasing(int percent = 0) { SetPhase("Erasing", percent); }

        public void SetProgressToTransfering() { SetPhase("Transfering", 0); }

        public void SetProgressToApplying() { SetPhase("Applying", 0); }
    }

    /// <summary>
    /// Outcome of one update: Completed, Failed or a file error, shown in colour.
    /// </summary>
    public class PanelStatusFinal : UserControl
    {
        private Label resultLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold) };

        public PanelStatusFinal()
        {
            Controls.Add(resultLabel);
        }

        private void SetResult(string text, Color color)
        {
            resultLabel.Text = text;
            resultLabel.ForeColor = color;
            Show();
        }

        public void SetToCompleted() { SetResult("Completed", Color.Green); }

        public void SetToFailed() { SetResult("Failed", Color.Red); }

        public void SetToFWUFileError(string message) { SetResult(message, Color.Red); }
    }
}

namespace FlashLoader
{
    public class SlotStatusProgress : BRIDATIA.PanelStatusProgress { }

    public class SlotStatusFinal : BRIDATIA.PanelStatusFinal { }
}

namespace AutoConfig
{
    public class ConfigureHsProgress : BRIDATIA.PanelStatusProgress { }

    public class ConfigureHsWriteProgress : BRIDATIA.PanelStatusProgress { }

    public class ConfigureHsFinal : BRIDATIA.PanelStatusFinal { }

    public class ConfigureHsWriteFinal : BRIDATIA.PanelStatusFinal { }

    /// <summary>Chooses the configuration file to upload; FileBuffer is null until one is read.</summary>
    public class uploadToHs : BRIDATIA.SelectDownloadMenu
    {
        public uploadToHs(FileType type) : base(type) { }

        public byte[] FileBuffer { get { return FwFileBuffer; } }
    }
}
