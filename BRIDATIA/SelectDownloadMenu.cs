using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Common;

namespace BRIDATIA
{
    /// <summary>
    /// Chooses a firmware file. A .bin (BIN_FILE) is read into Settings and FwFileBuffer: its header
    /// is version (2 bytes), branch (2), CRC16 of the image (2), flags (1: bit 0 nightly build,
    /// bit 1 reboots on completion), release label length (1) and the ASCII release label, all
    /// little-endian; the image follows. A .hex (HEX_FILE) is kept whole in FwFileBuffer.
    /// </summary>
    public class SelectDownloadMenu : UserControl
    {
        public enum FileType
        {
            BIN_FILE,
            HEX_FILE
        }

        private const int BIN_HEADER_SIZE = 8;
        private readonly FileType fileType;
        private readonly Label deviceNameLabel = new Label { Left = 0, Top = 0, Width = 260, Height = 18 };
        private readonly TextBox fileTextBox = new TextBox { Left = 0, Top = 20, Width = 196, ReadOnly = true, TabStop = false };
        private readonly Button browseButton = new Button { Left = 200, Top = 19, Width = 28, Height = 23, Text = "...", Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F), ForeColor = System.Drawing.SystemColors.ControlText };
        private readonly Button clearButton = new Button { Left = 230, Top = 19, Width = 28, Height = 23, Text = "X", Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F), ForeColor = System.Drawing.SystemColors.ControlText };

        public event EventHandler newBinFileEvent;
        public event EventHandler clearBinFileEvent;
        public event EventHandler newHexFileEvent;

        public SelectDownloadMenu(FileType type)
        {
            fileType = type;
            Settings = new FwuControlSettings();
            Controls.AddRange(new Control[] { deviceNameLabel, fileTextBox, browseButton, clearButton });
            browseButton.Click += (s, e) => Browse();
            clearButton.Click += (s, e) => ClearByUser();
        }

        public string DeviceName
        {
            get { return deviceNameLabel.Text; }
            set { deviceNameLabel.Text = value; }
        }

        public int Index { get; set; }

        public FwuControlSettings Settings { get; private set; }

        /// <summary>The firmware image of a .bin, or the whole chosen file; null until a file is read.</summary>
        public byte[] FwFileBuffer { get; private set; }

        private void Browse()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = fileType == FileType.BIN_FILE ? "Bin files (*.bin)|*.bin|All files (*.*)|*.*" : "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    ReadFile(dialog.FileName);
                }
            }
        }

        public void ClearFileSelection()
        {
            Settings = new FwuControlSettings();
            FwFileBuffer = null;
            fileTextBox.Text = "";
        }

        /// <summary>The clear button: forgets the file and tells the screen (clearBinFileEvent).</summary>
        private void ClearByUser()
        {
            ClearFileSelection();
            if (clearBinFileEvent != null)
                clearBinFileEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads the file and raises newBinFileEvent or newHexFileEvent. A .bin too short to hold its
        /// header and release label is refused with a message and nothing is kept.
        /// </summary>
        public bool ReadFile(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            FwuControlSettings settings = new FwuControlSettings();
            settings.SelectedFile = new FileInfo(fileName);
            byte[] buffer = data;
            if (fileType == FileType.BIN_FILE)
            {
                if (data.Length < BIN_HEADER_SIZE || data.Length < BIN_HEADER_SIZE + data[7])
                {
                    MessageBox.Show("Corrupt firmware file: " + settings.SelectedFile.Name);
                    return false;
                }
                settings.iBinDataLocationStart = (uint)(BIN_HEADER_SIZE + data[7]);
                buffer = data.Skip((int)settings.iBinDataLocationStart).ToArray();
                settings.iFwuCrc16 = BitConverter.ToUInt16(data, 4);
                settings.selectedFileFwVersion = "0x" + BitConverter.ToUInt16(data, 0).ToString("X4");
                settings.selectedFileFwBranch = "0x" + BitConverter.ToUInt16(data, 2).ToString("X4");
                settings.isNightlyBuild = (data[6] & 1) != 0;
                settings.rebootsOnCompletion = (data[6] & 2) != 0;
                string label = Encoding.ASCII.GetString(data, BIN_HEADER_SIZE, data[7]);
                Handset model = MainForm.Config.HandsetList[MainForm.SelectedHandsetIndex];
                settings.releaseLabelValid = model.ReleaseLabelKeywords.Any(k => label.Contains(k));
                settings.memoryStream = new MemoryStream(buffer);
            }
            Settings = settings;
            FwFileBuffer = buffer;
            fileTextBox.Text = settings.SelectedFile.Name;
            EventHandler handler = fileType == FileType.BIN_FILE ? newBinFileEvent : newHexFileEvent;
            if (handler != null)
                handler(this, EventArgs.Empty);
            return true;
        }
    }
}
