/*
 * Test helper that drives the application's WinForms forms from inside the test process. It reads
 * fields and calls methods by reflection, pumps the message loop while polling, and answers modal
 * dialogs automatically. It also writes handset description files into a fresh temp folder. That
 * folder's path is put in the UST_HANDSETS variable of this process's environment.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace UnifiedSupportTool.Tests
{
    /// <summary>Drives the real forms: their controls by name, message pumping, simulated handsets.</summary>
    static class Ui
    {
        public static T Field<T>(object owner, string name)
        {
            // Walks up to the base types because GetField with NonPublic does not return private
            // fields declared on a base class; if no level has the field, it throws
            // MissingFieldException.
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                    return (T)f.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            // Matches by name alone, so an overloaded name makes GetMethod throw
            // AmbiguousMatchException; exceptions from the called method arrive wrapped in
            // TargetInvocationException.
            return owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(owner, args);
        }

        /// <summary>Pumps messages until the condition holds; false after the timeout.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The timeout is checked only after a false condition, so a condition already true
                // returns true even with a timeout of zero.
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                // DoEvents lets queued messages run so the forms can update, and the short sleep
                // keeps the loop from spinning.
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Runs the action while answering the modal windows it opens: a file dialog gets the file
        /// name and its Open/Save button; a message box is answered Yes or OK, or closed. Returns the message boxes' texts.
        /// </summary>
        public static System.Collections.Generic.List<string> Answering(Action action, string fileName = null)
        {
            var messages = new System.Collections.Generic.List<string>();
            // A WinForms timer ticks through the message loop, so it keeps firing while the action
            // blocks inside a modal dialog's own loop.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The key is false for message boxes, and OrderBy puts false first, so a message
                // box is handled before any other form.
                foreach (Form form in Application.OpenForms.Cast<Form>().OrderBy(f => f.GetType().Name != "MessageBoxForm"))
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        messages.Add(Field<string>(form, "msgbox_text"));
                        Button yes = form.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Yes" || b.Text == "OK");
                        form.BeginInvoke(new Action(() => { if (yes != null) yes.PerformClick(); else form.Close(); }));
                        // Each tick handles at most one window; further dialogs wait for later
                        // ticks 100 ms apart.
                        return;
                    }
                    var all = new System.Collections.Generic.List<Control>();
                    Collect(form, all);
                    // The editable combo box is taken as the file-name box; nothing happens unless
                    // it, an Open/Save button and a file name are all present.
                    ComboBox name = all.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                    Button ok = all.OfType<Button>().FirstOrDefault(b => b.Text == "Save" || b.Text == "Open" || b.Text == "&Save" || b.Text == "&Open");
                    if (name != null && ok != null && fileName != null)
                    {
                        name.Text = fileName;
                        form.BeginInvoke(new Action(ok.PerformClick)); // out of this tick, which a modal prompt would hold
                        return;
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Stopped in finally so that, even if the action throws, the timer does not go on
                // answering dialogs opened by later tests.
                timer.Stop();
            }
            return messages;
        }

        private static void Collect(Control parent, System.Collections.Generic.List<Control> all)
        {
            foreach (Control c in parent.Controls)
            {
                all.Add(c);
                Collect(c, all);
            }
        }

        /// <summary>A new folder of simulated handsets, named by UST_HANDSETS for the code under test.</summary>
        public static string NewHandsetFolder()
        {
            // The N format gives 32 hex digits without hyphens, so each call gets a new folder.
            string folder = Path.Combine(Path.GetTempPath(), "ust-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("UST_HANDSETS", folder);
            return folder;
        }

        public static string AddHandset(string folder, string name, string serial, string product = "8242DECT", string pid = "00C1", string version = "5581", string branch = "0005")
        {
            // Each handset is a key=value text file named after the handset; WriteAllLines
            // overwrites an existing file with the same name.
            string path = Path.Combine(folder, name + ".handset");
            File.WriteAllLines(path, new[] { "vid=0D9A", "pid=" + pid, "serial=" + serial, "product=" + product, "manufacturer=DECT",
                "linkdate=20240115", "version=" + version, "branch=" + branch, "packetsize=256", "configsize=256" });
            return path;
        }
    }
}
