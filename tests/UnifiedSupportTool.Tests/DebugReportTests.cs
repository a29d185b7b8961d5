/*
 * Drives the debug report form against simulated handsets. The form shows handset info once a
 * handset is attached, fetches the report through its button, and also saves it in the app data
 * folder. One test calls the info-confirm handler directly on raw bytes. Form controls are reached
 * by field name through Ui, and asynchronous updates are polled with Ui.WaitFor. A separate test
 * saves an unsent mail draft as .eml and checks its headers, body and base64 attachment.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Windows.Forms;
using Common.Error;
using Xunit;

namespace UnifiedSupportTool.Tests
{
    public class DebugReportTests
    {
        [Fact]
        public void GetDebugReportTransfersTheHandsetsReport()
        {
            AppData.Install();
            string folder = Ui.NewHandsetFolder();
            string report = "Reset cause: watchdog\r\n" + new string('x', 300) + "\r\nend of report";
            // The report file is written beside the simulated handset before the handset is added,
            // so the text is in place when the form finds the handset.
            File.WriteAllText(Path.Combine(folder, "hs1.debugreport.txt"), report);
            Ui.AddHandset(folder, "hs1", "ab12");
            using (var form = new DebugReport.DebugReport())
            {
                form.Show();
                Label info = Ui.Field<Label>(form, "HSInfoLabel");
                // Handset info arrives asynchronously, so the label is polled. The status label
                // then shows the serial in upper case, so ab12 appears as AB12.
                Assert.True(Ui.WaitFor(() => info.Text.Contains("0x5581")));
                Assert.Contains("AB12", Ui.Field<Label>(form, "StatusLabel").Text);
                Ui.Field<Button>(form, "btn_GetDebugReport").PerformClick();
                RichTextBox text = Ui.Field<RichTextBox>(form, "textBoxDebugReport");
                Assert.True(Ui.WaitFor(() => text.Text.Length > 0));
                Assert.Equal(report, text.Text.TrimEnd());
                // The saved copy is read as UTF-16 (Encoding.Unicode) and must match the shown
                // text once trailing whitespace is trimmed.
                Assert.Equal(report, File.ReadAllText(Path.Combine(AppData.Folder, "DebugReport.txt"), Encoding.Unicode).TrimEnd());
            }
        }

        [Fact]
        public void WithoutHandsetTheButtonIsOffAndAnAttachTurnsItOn()
        {
            AppData.Install();
            string folder = Ui.NewHandsetFolder();
            using (var form = new DebugReport.DebugReport())
            {
                form.Show();
                // With an empty handset folder, the form starts with no handsets and a disabled
                // button. Adding a handset while the form is open must enable the button and fill
                // in the model info.
                Assert.Equal("No handsets found", Ui.Field<Label>(form, "StatusLabel").Text);
                Button get = Ui.Field<Button>(form, "btn_GetDebugReport");
                Assert.False(get.Enabled);
                Ui.AddHandset(folder, "hs1", "cd34");
                Assert.True(Ui.WaitFor(() => get.Enabled));
                Assert.True(Ui.WaitFor(() => Ui.Field<Label>(form, "HSInfoLabel").Text.Contains("8242DECT")));
            }
        }

        [Fact]
        public void InfoConfirmFieldsFollowTheHeaderBackToBack()
        {
            // Raw message bytes are handed straight to the handler, with no handset involved.
            byte[] mail = { 0x3A, 0x92, 0, 0, 1, 0, 0, 0, 0, 3, 0, 2, 0, 2, 0, 2, 0, 2, 0,
                            (byte)'A', (byte)'B', 0, (byte)'X', 0, 0x20, 0x05, 0x80, 0x55, 0x05, 0x00 };
            AppData.Install();
            Ui.NewHandsetFolder();
            using (var form = new DebugReport.DebugReport())
            {
                string text = form.HandleDebugReportInfoCfm(mail);
                // The result has three fields joined by Environment.NewLine, in the order device,
                // SW version, SW branch.
                Assert.Equal("Device\t\t:  AB" + Environment.NewLine + "SW version\t:  0x5580" + Environment.NewLine + "SW branch\t:  0x0005", text);
            }
        }

        [Fact]
        public void MailUtilitySavesAnUnsentDraftWithBodyAndAttachment()
        {
            // The drafts folder does not exist yet, so Save has to create it. The last check
            // confirms it then holds only the one .eml file.
            string folder = Path.Combine(Path.GetTempPath(), "ust-" + Guid.NewGuid().ToString("N"), "drafts");
            string attachmentFile = Path.GetTempFileName();
            File.WriteAllText(attachmentFile, "the report");
            var mail = new MailMessage { From = new MailAddress("someone@yourdomain.com"), Subject = "Debug Report", Body = "report body" };
            using (var attachment = new Attachment(attachmentFile))
            {
                mail.Attachments.Add(attachment);
                // Saving inside the using block keeps the attachment's file open while it is
                // encoded. With true passed, the output is expected to carry the X-Unsent: 1
                // header.
                MailUtility.Save(mail, Path.Combine(folder, "mymessage.eml"), true);
            }
            string eml = File.ReadAllText(Path.Combine(folder, "mymessage.eml"));
            Assert.Contains("X-Unsent: 1", eml);
            Assert.Contains("Subject: Debug Report", eml);
            Assert.Contains("report body", eml);
            // The attachment is looked for as the base64 of its ASCII text, the way it is encoded
            // inside the .eml.
            Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("the report")), eml);
            Assert.Single(Directory.GetFileSystemEntries(folder));
        }
    }
}
