/*
 * Runs end-to-end USB updates on MainForm with simulated handsets and provides helpers that the
 * other test classes share. A typical test installs app data, adds handsets to a new folder, and
 * shows the form. It then waits for one PanelDevice per handset, loads a .bin into the USB
 * download menu and presses the panel's forced start. Finally it checks the panel state, the
 * result text and the handset's .flash file. Every form test calls Release in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BRIDATIA;
using Xunit;

namespace UnifiedSupportTool.Tests
{
    public class FwuTests
    {
        public static byte[] Image(int length)
        {
            // Each byte is (i*13+5) truncated to a byte. For example, index 0 gives 5, 1 gives 18,
            // and 20 gives 9 (265 - 256). Calling it again with the same length rebuilds the same
            // image for comparison.
            return Enumerable.Range(0, length).Select(i => (byte)(i * 13 + 5)).ToArray();
        }

        /// <summary>A .bin as SelectDownloadMenu reads it: version, branch, CRC16, flags, label, image.</summary>
        public static string WriteBin(string folder, byte[] image, ushort version = 0x5590, string label = "8242 V55.90", ushort? crc = null)
        {
            // The name is always fw.bin, so a second call in the same folder overwrites the first.
            string path = Path.Combine(folder, "fw.bin");
            var bytes = new List<byte>();
            // BitConverter writes in host byte order, little-endian on usual hosts, so 0x5590 is
            // stored as 0x90 0x55. The header takes 8 bytes, and with the 11-character default
            // label the image starts at offset 19.
            bytes.AddRange(BitConverter.GetBytes(version));
            bytes.AddRange(BitConverter.GetBytes((ushort)0x0005));
            // Without crc, the CRC16 is computed over the image by the simulated handset's own
            // routine, so it matches. Passing a value such as 0x1234 stores a mismatching one.
            bytes.AddRange(BitConverter.GetBytes(crc ?? WFF_GenericHID_Communication_Library.SimulatedHandset.Crc16(image)));
            bytes.Add(0);
            // The label length is a single byte, so the label must stay under 256 characters.
            bytes.Add((byte)label.Length);
            bytes.AddRange(Encoding.ASCII.GetBytes(label));
            bytes.AddRange(image);
            File.WriteAllBytes(path, bytes.ToArray());
            return path;
        }

        /// <summary>
        /// Ends the screen's USB side as a model switch does (handles closed, panel workers
        /// stopped), so no worker of a finished test touches its disposed panels.
        /// </summary>
        public static void Release(MainForm form)
        {
            // RemoveUsbManager is private, hence Ui.Call. The never-true wait idles 300 ms so
            // panel workers can stop before Dispose.
            Ui.Call(form, "RemoveUsbManager");
            Ui.WaitFor(() => false, 300);
            form.Dispose();
        }

        public static string Result(Control statusFinal)
        {
            return Ui.Field<Label>(statusFinal, "resultLabel").Text;
        }

        public static Dictionary<string, PanelDevice> Panels(MainForm form)
        {
            // Returns the form's own dictionary, not a copy, so later reads see panels that were
            // added or removed.
            return Ui.Field<Dictionary<string, PanelDevice>>(form, "ListOfConnectedDevices");
        }

        [Fact]
        public void StartUpdatesTheHandsetOverUsb()
        {
            AppData.Install();
            string folder = Ui.NewHandsetFolder();
            string handset = Ui.AddHandset(folder, "hs1", "ab12", version: "5581");
            byte[] image = Image(4096);
            string bin = WriteBin(folder, image);
            var form = new MainForm("", "");
            try
            {
                form.Show();
                // Panels and their device info appear asynchronously after the handset is found,
                // so each is polled.
                Assert.True(Ui.WaitFor(() => Panels(form).Count == 1));
                PanelDevice panel = Panels(form).Values.Single();
                Assert.True(Ui.WaitFor(() => panel.DeviceInfoDataTextBox.Text.Contains("0x5581")));
                var menu = Ui.Field<SelectDownloadMenu>(form, "usbSelectDownloadMenu1");
                // The browse button's dialog is answered with the .bin path. The panel's settings
                // must then show the file's version.
                Ui.Answering(() => Ui.Field<Button>(menu, "browseButton").PerformClick(), bin);
                Assert.Equal("0x5590", panel.FwuComm.LocalSettings.selectedFileFwVersion);
                Ui.Field<Button>(panel, "buttonForcedStart").PerformClick();
                // Clean up UI keeps the updating panel while the UART tab hides the USB tab.
                var tabs = Ui.Field<TabControl>(form, "modeTabControl");
                tabs.SelectedIndex = 1;
                Ui.Field<ToolStripMenuItem>(form, "cleanUpUIToolStripMenuItem").PerformClick();
                Assert.Same(panel, Panels(form).Values.Single());
                tabs.SelectedIndex = 0;
                // Flashing can take a while, so the state is polled for up to 30 s before the
                // result label is read.
                Assert.True(Ui.WaitFor(() => panel.State == HandsetStateType.HANDSET_UPDATE_COMPLETED, 30000));
                Assert.True(Ui.WaitFor(() => Result(panel.PanelStatusFinal1) == "Completed"));
                Assert.Equal(image, File.ReadAllBytes(Path.ChangeExtension(handset, "flash")));
                Assert.Contains("version=5590", File.ReadAllLines(handset));
                // Once the update has finished, a second clean up removes the completed panel.
                Ui.Field<ToolStripMenuItem>(form, "cleanUpUIToolStripMenuItem").PerformClick();
                Assert.Empty(Panels(form));
            }
            finally
            {
                Release(form);
            }
        }

        [Fact]
        public void StartOnAnAProjectHandsetReadsTheFileVersionAsHex()
        {
            AppData.Install();
            string folder = Ui.NewHandsetFolder();
            Ui.AddHandset(folder, "hs1", "ab12", version: "A581");
            var form = new MainForm("", "");
            try
            {
                form.Show();
                Assert.True(Ui.WaitFor(() => Panels(form).Count == 1));
                PanelDevice panel = Panels(form).Values.Single();
                // The .bin is read before the handset's A581 version is shown, and its version
                // field is 0x5B9A.
                Ui.Field<SelectDownloadMenu>(form, "usbSelectDownloadMenu1").ReadFile(WriteBin(folder, Image(1024), version: 0x5B9A));
                Assert.True(Ui.WaitFor(() => panel.DeviceInfoDataTextBox.Text.Contains("0xA581")));
                Ui.Field<Button>(panel, "buttonForcedStart").PerformClick();
                // The major number 0xAB from the file's version digits is past 0x10: a selective reset.
                Assert.Equal(EepromReset.SelectiveReset, panel.FwuComm.LocalSettings.defaultEepromOnCompletion);
            }
            finally
            {
                Release(form);
            }
        }

        [Fact]
        public void ACrcMismatchEndsFailedAndNothingIsFlashed()
        {
            AppData.Install();
            string folder = Ui.NewHandsetFolder();
            string handset = Ui.AddHandset(folder, "hs1", "ab12");
            // The header CRC does not match the image. The panel must end Failed and no .flash
            // file may appear.
            string bin = WriteBin(folder, Image(1024), crc: 0x1234);
            var form = new MainForm("", "");
            try
            {
                form.Show();
                Assert.True(Ui.WaitFor(() => Panels(form).Count == 1));
                PanelDevice panel = Panels(form).Values.Single();
                Ui.Field<SelectDownloadMenu>(form, "usbSelectDownloadMenu1").ReadFile(bin);
                Assert.True(Ui.WaitFor(() => panel.DeviceInfoDataTextBox.Text.Contains("0x5581")));
                Ui.Field<Button>(panel, "buttonForcedStart").PerformClick();
                Assert.True(Ui.WaitFor(() => Result(panel.PanelStatusFinal1) == "Failed", 30000));
                Assert.False(File.Exists(Path.ChangeExtension(handset, "flash")));
            }
            finally
            {
                Release(form);
            }
        }

        [Fact]
        public void AnUpdateTheBlockingRulesRefuseShowsWhy()
        {
            AppData.Install();
            string folder = Ui.NewHandsetFolder();
            string handset = Ui.AddHandset(folder, "hs1", "ab12", product: "8262DECT", pid: "00C3");
            string bin = WriteBin(folder, Image(1024), label: "8262 V55.90");
            // The form opens with 8262DECT as its model, matching the handset added with that
            // product and pid 00C3.
            var form = new MainForm("", "8262DECT");
            try
            {
                form.Show();
                Assert.True(Ui.WaitFor(() => Panels(form).Count == 1));
                PanelDevice panel = Panels(form).Values.Single();
                var autoStart = Ui.Field<ToolStripMenuItem>(form, "automaticallyStartUpgradeToolStripMenuItem");
                // With auto-start on, loading the .bin runs the blocking check by itself and puts
                // No FWU DLL on the final status panel.
                autoStart.Checked = true;
                Assert.True(Ui.WaitFor(() => panel.DeviceInfoDataTextBox.Text.Contains("8262DECT")));
                Ui.Field<SelectDownloadMenu>(form, "usbSelectDownloadMenu1").ReadFile(bin);
                Assert.True(Ui.WaitFor(() => panel.PanelStatusFinal1.Visible && Result(panel.PanelStatusFinal1) == "No FWU DLL"));
                Assert.False(panel.PanelStatusFinal1.InvokeRequired); // its window is the UI thread's, so a Start can reach it
                autoStart.Checked = false;
                // With auto-start off, a forced start shows the refusal as a message box. The
                // panel stays waiting, with nothing flashed.
                var messages = Ui.Answering(() => Ui.Field<Button>(panel, "buttonForcedStart").PerformClick());
                Assert.Equal(new[] { "FWU service dll for the project is missing. Please consult Help file." }, messages);
                Assert.Equal("No FWU DLL", Result(panel.PanelStatusFinal1));
                Assert.Equal(HandsetStateType.HANDSET_WAITING, panel.State);
                Assert.False(File.Exists(Path.ChangeExtension(handset, "flash")));
            }
            finally
            {
                Release(form);
            }
        }

        [Fact]
        public void ACorruptBinIsRefusedAndNothingIsKept()
        {
            AppData.Install();
            string folder = Ui.NewHandsetFolder();
            var menu = new SelectDownloadMenu(SelectDownloadMenu.FileType.BIN_FILE);
            string bad = Path.Combine(folder, "fw.bin");
            // Three bytes cannot hold the 8-byte header that WriteBin lays out. ReadFile returns
            // false, names the file in its message and leaves FwFileBuffer null.
            File.WriteAllBytes(bad, new byte[] { 1, 2, 3 });
            bool read = true;
            Assert.Equal(new[] { "Corrupt firmware file: fw.bin" }, Ui.Answering(() => read = menu.ReadFile(bad)));
            Assert.False(read);
            Assert.Null(menu.FwFileBuffer);
            // A well-formed file whose label lacks the model's keyword is still read. The image
            // and version load, but releaseLabelValid is false.
            Assert.True(menu.ReadFile(WriteBin(folder, Image(512), label: "other label")));
            Assert.False(menu.Settings.releaseLabelValid);
            Assert.Equal(Image(512), menu.FwFileBuffer);
            Assert.Equal("0x5590", menu.Settings.selectedFileFwVersion);
        }
    }
}
