using Common;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace StartScreen
{
    static class Program
    {
        /* These two functions bring an already open application instance to the front.
        */
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, Int32 nCmdShow);

        [STAThread]
        static void Main()
        {
            try
            {
                /* Get application name */
                var currentApp = System.Diagnostics.Process.GetCurrentProcess();
                var appName = currentApp.ProcessName;

                /* Checks for multiple instances of the application */
                var openApps = System.Diagnostics.Process.GetProcessesByName(appName);
                // The list includes this process, so it is never empty; the copy to bring to the
                // front is another one.
                var otherApp = openApps.FirstOrDefault(other => other.Id != currentApp.Id) ?? openApps[0];

                // Matching is by process name only, so any running process with the same name
                // counts as an open instance.
                if (openApps.Length > 1)
                {
                    MessageBox.Show("The tool is already open.");
                    SetForegroundWindow(otherApp.MainWindowHandle);
                    // 9 is SW_RESTORE, which un-minimizes the window.
                    ShowWindow(otherApp.MainWindowHandle, 9);
                    return;
                }

                /* If no other instances, run the application */
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                var provider = FeatureCfg.FeatCfg_GetProvider();

                // This provider skips the start screen and runs the updater as the main form.
                if (provider == FeatureCfg.Providers.PROVIDER_NEC)
                {
                    BRIDATIA.MainForm frmFWU = new BRIDATIA.MainForm("", "");
                    Application.Run(frmFWU);
                }
                else
                {
                    Application.Run(new Start());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Main exception: " + ex.ToString());
                // Rethrown after the message so startup still fails with the original exception.
                throw;
            }
        }
    }
}
