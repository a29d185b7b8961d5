/*
 * Exercises the update screen's menus: model choice, preference toggles, the help, about and
 * configuration windows, and the eight-panel limit. Open installs app data, creates an empty
 * handset folder and shows a MainForm. Every test that opens a form passes it to FwuTests.Release
 * in finally, so USB workers stop before the form is disposed. Saved settings are read back by
 * reflection, so each menu click can be checked against what the application stores.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BRIDATIA;
using Xunit;

namespace UnifiedSupportTool.Tests
{
    public class FwuMenuTests
    {
        private static object Setting(string name)
        {
            // Settings is a class of the tested assembly, so it is found by name. Default is
            // static, hence the null target of GetValue.
            object settings = typeof(MainForm).Assembly.GetType("BRIDATIA.Properties.Settings").GetProperty("Default").GetValue(null);
            return settings.GetType().GetProperty(name).GetValue(settings);
        }

        private static void Click(MainForm form, string item)
        {
            Ui.Field<ToolStripMenuItem>(form, item).PerformClick();
        }

        private static MainForm Open()
        {
            AppData.Install();
            Ui.NewHandsetFolder();
            // Both constructor arguments are empty here. Another test passes a model name as the
            // second argument.
            var form = new MainForm("", "");
            form.Show();
            return form;
        }

        [Fact]
        public void ModelMenuSwitchesTheModelAndRemembersIt()
        {
            MainForm form = Open();
            try
            {
                var models = Ui.Field<ToolStripMenuItem>(form, "modelToolStripMenuItem").DropDownItems.Cast<ToolStripMenuItem>().ToList();
                // Items are compared by position with the three configured models. Clicking index
                // 1 must set the static SelectedHandsetIndex, log the choice and save G566.
                Assert.Equal(new[] { "8242DECT", "G566", "8262DECT" }, models.Select(m => m.Text));
                models[1].PerformClick();
                Assert.Equal(1, MainForm.SelectedHandsetIndex);
                Assert.Contains("Selected model: G566", form.InfoBoxText);
                Assert.Equal("G566", Setting("SettingSelectedModel"));
                // Only the clicked item stays checked. Clicking index 0 afterwards shows that the
                // saved setting follows every switch.
                Assert.True(models[1].Checked && !models[0].Checked);
                models[0].PerformClick();
                Assert.Equal("8242DECT", Setting("SettingSelectedModel"));
            }
            finally
            {
                FwuTests.Release(form);
            }
        }

        [Fact]
        public void PreferencesToggleAndAreRemembered()
        {
            MainForm form = Open();
            try
            {
                // The starting value is read, not assumed, since saved settings can carry over
                // between runs. Each toggle is clicked twice so it ends where it started.
                bool arrange = (bool)Setting("SettingAutoReArrange");
                Click(form, "preferencesAutoToolStripMenuItem");
                Assert.Equal(!arrange, (bool)Setting("SettingAutoReArrange"));
                Click(form, "preferencesAutoToolStripMenuItem");
                Assert.Equal(arrange, (bool)Setting("SettingAutoReArrange"));

                var autoStart = Ui.Field<ToolStripMenuItem>(form, "automaticallyStartUpgradeToolStripMenuItem");
                bool started = autoStart.Checked;
                Click(form, "automaticallyStartUpgradeToolStripMenuItem");
                Assert.Equal(!started, (bool)Setting("SettingAutomaticallyStartUpgrade"));
                Click(form, "automaticallyStartUpgradeToolStripMenuItem");
                // After the second click, the item's own check mark must be back to its first
                // state, matching the setting.
                Assert.Equal(started, autoStart.Checked);
            }
            finally
            {
                FwuTests.Release(form);
            }
        }

        [Fact]
        public void HelpAboutAndConfigurationOpenTheirWindows()
        {
            MainForm form = Open();
            try
            {
                Click(form, "helpHelpToolStripMenuItem");
                Click(form, "helpAboutToolStripMenuItem");
                // F1 is sent by calling the KeyDown handler directly. Together with the Help item
                // it opens a second HelpBox, hence the count of two below.
                Ui.Call(form, "MainForm_KeyDown", form, new KeyEventArgs(Keys.F1));
                Click(form, "configurationToolStripMenuItem");
                var open = Application.OpenForms.Cast<Form>().ToList();
                Assert.Equal(2, open.OfType<HelpBox>().Count());
                Assert.Single(open.OfType<AboutBox>());
                ConfigurationForm config = open.OfType<ConfigurationForm>().Single();
                // Help and about windows are closed here. The configuration form stays open for
                // the save checks and is disposed at the end.
                foreach (Form f in open.Where(f => f is HelpBox || f is AboutBox))
                    f.Dispose();

                string cfg = Path.Combine(AppData.Folder, "ModelName.cfg");
                string[] before = File.ReadAllLines(cfg);
                // ModelName.cfg is comma-separated, so a comma in the name is refused with a
                // message and the file must stay unchanged. Ui.Answering dismisses the message
                // boxes and returns their texts.
                Ui.Field<TextBox>(config, "enterDeviceNameTextBox").Text = "G,999";
                Assert.Contains("Invalid characters in name", Ui.Answering(() => Ui.Field<Button>(config, "saveButton").PerformClick()));
                Assert.Equal(before, File.ReadAllLines(cfg));
                Ui.Field<TextBox>(config, "enterDeviceNameTextBox").Text = "G999";
                Ui.Field<ComboBox>(config, "baudRateComboBox").SelectedItem = "57600";
                Ui.Answering(() => Ui.Field<Button>(config, "saveButton").PerformClick());
                // A valid save writes one quoted line of name, baud rate and the target type still
                // selected in the form.
                Assert.Contains("\"G999\",\"57600\",\"SC14428_BMC\"", File.ReadAllLines(cfg));
                Ui.Answering(() => Ui.Field<Button>(config, "restoreDefaultButton").PerformClick());
                // Restore default must rewrite ModelName.cfg with the first three comma-separated
                // fields of each DefaultModelName.cfg line. Any further fields are dropped.
                Assert.Equal(File.ReadAllLines(Path.Combine(AppData.Folder, "DefaultModelName.cfg")).Select(l => string.Join(",", l.Split(',').Take(3))),
                             File.ReadAllLines(cfg));
                config.Dispose();
            }
            finally
            {
                FwuTests.Release(form);
            }
        }

        [Fact]
        public void MoreThanEightHandsetsAreWarnedAbout()
        {
            AppData.Install();
            string folder = Ui.NewHandsetFolder();
            // Nine handsets, one more than the limit, are added before the form is shown.
            for (int i = 1; i <= 9; i++)
                Ui.AddHandset(folder, "hs" + i, "sn" + i);
            var form = new MainForm("", "");
            try
            {
                form.Show();
                Assert.Equal(8, FwuTests.Panels(form).Count);
                Assert.Contains("More than 8 handsets are connected. Only 8 will be shown.", Ui.Field<RichTextBox>(form, "warningsRichTextBox").Text);
                // The kept panels must be numbered 1 to 8 with no gaps. They are sorted first
                // because the dictionary's order is not fixed.
                Assert.Equal(Enumerable.Range(1, 8).Select(i => (ushort)i), FwuTests.Panels(form).Values.Select(p => p.HidPanelId).OrderBy(i => i));
            }
            finally
            {
                FwuTests.Release(form);
            }
        }
    }
}
