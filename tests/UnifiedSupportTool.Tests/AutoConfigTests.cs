using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AutoConfig;
using Xunit;

namespace UnifiedSupportTool.Tests
{
    public class AutoConfigTests
    {
        private static ConfigureHs Open(string folder, out string nvsFile)
        {
            AppData.Install();
            nvsFile = Path.Combine(folder, "hs1.nvs");
            File.WriteAllBytes(nvsFile, FwuTests.Image(1024));
            Ui.AddHandset(folder, "hs1", "ab12");
            var form = new ConfigureHs();
            form.Show();
            return form;
        }

        private static void Click(ConfigureHs form, string button, string fileName = null)
        {
            Ui.Answering(() => Ui.Field<Button>(form, button).PerformClick(), fileName);
        }

        [Fact]
        public void SaveConfigThenUploadWritesTheConfigBack()
        {
            string folder = Ui.NewHandsetFolder(), nvs;
            using (ConfigureHs form = Open(folder, out nvs))
            {
                Button save = Ui.Field<Button>(form, "SaveFileButton");
                Assert.True(Ui.WaitFor(() => save.Enabled && Ui.Field<Label>(form, "AutoHSInfoLabel").Text.Contains("8242DECT")));
                string saved = Path.Combine(folder, "config.bin");
                Click(form, "SaveFileButton", saved);
                Assert.True(Ui.WaitFor(() => Ui.Field<AutoConfig.ConfigureHsFinal>(form, "ConfigureHsFinal1").Visible));
                byte[] file = File.ReadAllBytes(saved);
                // A saved config is a length byte, the version text and the config: 27 +
                // "8242DECT_PP_V0x5581_B0x0005" (27 chars) gives a 28-byte header, then 256 bytes,
                // 284 in all.
                Assert.Equal(27, file[0]);
                Assert.Equal("8242DECT_PP_V0x5581_B0x0005", System.Text.Encoding.ASCII.GetString(file, 1, 27));
                Assert.Equal(FwuTests.Image(256), file.Skip(28));

                // Every config byte is inverted so the upload differs from the NVS already on the
                // handset, while the header stays intact for the version check.
                byte[] changed = file.Select((b, i) => i < 28 ? b : (byte)~b).ToArray();
                File.WriteAllBytes(saved, changed);
                Ui.Field<uploadToHs>(form, "uploadToHs1").ReadFile(saved);
                Click(form, "autoConfigButton");
                Assert.True(Ui.WaitFor(() => Ui.Field<AutoConfig.ConfigureHsWriteFinal>(form, "configureHsWriteFinal1").Visible));
                byte[] after = File.ReadAllBytes(nvs);
                // Only the first 256 bytes of the 1024-byte NVS are replaced; the rest must come
                // back unchanged.
                Assert.Equal(changed.Skip(28), after.Take(256));
                Assert.Equal(FwuTests.Image(1024).Skip(256), after.Skip(256));
            }
        }

        [Fact]
        public void EepromDumpHoldsTheWholeNvs()
        {
            string folder = Ui.NewHandsetFolder(), nvs;
            using (ConfigureHs form = Open(folder, out nvs))
            {
                Assert.True(Ui.WaitFor(() => Ui.Field<Button>(form, "SaveAllFileButton").Enabled));
                string dump = Path.Combine(folder, "dump.bin");
                File.WriteAllBytes(dump, new byte[5000]); // an older, longer dump is overwritten
                Click(form, "SaveAllFileButton", dump);
                Assert.True(Ui.WaitFor(() => Ui.Field<AutoConfig.ConfigureHsFinal>(form, "ConfigureHsFinal1").Visible));
                Assert.Equal(FwuTests.Image(1024), File.ReadAllBytes(dump));
            }
        }

        [Fact]
        public void UploadRefusesAMissingOrForeignFile()
        {
            string folder = Ui.NewHandsetFolder(), nvs;
            using (ConfigureHs form = Open(folder, out nvs))
            {
                Assert.True(Ui.WaitFor(() => Ui.Field<Button>(form, "autoConfigButton").Enabled));
                // With no file chosen, the upload only asks for one.
                Assert.Equal(new[] { "Select file" }, Ui.Answering(() => Ui.Field<Button>(form, "autoConfigButton").PerformClick()));
                string foreign = Path.Combine(folder, "foreign.bin");
                using (var writer = new BinaryWriter(File.Create(foreign)))
                {
                    // BinaryWriter.Write(string) writes the same length-prefixed header as a saved
                    // config, so the only difference here is version 0x5570 against the handset's
                    // 0x5581.
                    writer.Write("8242DECT_PP_V0x5570_B0x0005");
                    writer.Write(FwuTests.Image(256));
                }
                Ui.Field<uploadToHs>(form, "uploadToHs1").ReadFile(foreign);
                Assert.Equal(new[] { "Configuration file mismatch" }, Ui.Answering(() => Ui.Field<Button>(form, "autoConfigButton").PerformClick()));
                // A refused file leaves the NVS exactly as written in Open.
                Assert.Equal(FwuTests.Image(1024), File.ReadAllBytes(nvs));
            }
        }

        /// <summary>
        /// Builds an info confirm mail: the fixed header, the strings "8242DECT" and "X" each
        /// ending in NUL, two bytes, then version and branch in machine byte order (low byte first
        /// on x86).
        /// </summary>
        private static byte[] InfoCfm(ushort version, ushort branch)
        {
            var mail = new System.Collections.Generic.List<byte> { 0x3A, 0x92, 0, 0, 1, 0, 0, 0, 0, 9, 0, 2, 0, 2, 0, 2, 0, 2, 0 };
            mail.AddRange(System.Text.Encoding.ASCII.GetBytes("8242DECT\0X\0"));
            mail.AddRange(new byte[] { 0x20, 0x24 });
            mail.AddRange(BitConverter.GetBytes(version));
            mail.AddRange(BitConverter.GetBytes(branch));
            return mail.ToArray();
        }

        [Fact]
        public void OnlyAHandsetVersionTooOldForAutoConfigurationKeepsTheButtonsOff()
        {
            AppData.Install();
            Ui.NewHandsetFolder();
            using (var form = new ConfigureHs())
            {
                form.Show();
                // Support is not one version threshold: 0x5570/5 and 0x5581/0 pass, and only
                // 0x5580/4 is refused, which also turns the buttons off.
                Assert.Empty(Ui.Answering(() => form.HandleAutoConfigInfoCfm(InfoCfm(0x5570, 5))));
                Assert.True(Ui.Field<Button>(form, "SaveFileButton").Enabled);
                var messages = Ui.Answering(() => form.HandleAutoConfigInfoCfm(InfoCfm(0x5580, 4)));
                Assert.Equal(new[] { "Handset version does not support auto configuration." }, messages);
                Assert.False(Ui.Field<Button>(form, "SaveFileButton").Enabled);
                Assert.False(Ui.Field<Button>(form, "autoConfigButton").Enabled);
                Assert.Empty(Ui.Answering(() => form.HandleAutoConfigInfoCfm(InfoCfm(0x5581, 0))));
                Assert.True(Ui.Field<Button>(form, "SaveAllFileButton").Enabled);
            }
        }
    }
}
