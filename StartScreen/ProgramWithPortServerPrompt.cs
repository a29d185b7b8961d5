/*
 * Starts the tool as a single instance: a second launch shows a notice, then brings the already
 * running process's main window to the front and restores it. A first launch warns about running
 * RtxEaiPortServer processes and lets the user kill them or quit. It then runs one of two main
 * forms, chosen by the configured feature provider. Any exception is shown in a message box and
 * then rethrown.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Common;
using BRIDATIA;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.Forms.MessageBox;

namespace StartScreen
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Process current = Process.GetCurrentProcess();
                Process[] processes = Process.GetProcessesByName(current.ProcessName);
                // The process list includes the current process, so processes[0] always exists.
                // otherProcess is only used when a second instance was found, so the fallback is
                // never used.
                Process otherProcess = processes.FirstOrDefault(other => other.Id != current.Id) ?? processes[0];

                // A count above one means at least one other process with the same name is
                // running.
                if (processes.Length > 1)
                {
                    MessageBox.Show("The tool is already open.");
                    NativeMethods.SetForegroundWindow(otherProcess.MainWindowHandle);
                    NativeMethods.ShowWindow(otherProcess.MainWindowHandle, NativeMethods.SW_RESTORE);
                }
                else
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    // Ported processes are found by name only, so every process with this name is
                    // listed.
                    Process[] eaiProcesses = Process.GetProcessesByName("RtxEaiPortServer");
                    
                    if (eaiProcesses.Length > 0)
                    {
                        MessageBoxResult reply = System.Windows.MessageBox.Show("Please make sure to stop RtxEaiPortServer before proceeding." 
                            + Environment.NewLine + "RtxEaiPortServer could interfere with communication."
                            + Environment.NewLine + Environment.NewLine + "Do you want to force close on all RtxEaiPortServer instances?"
                            , "RtxEaiPortServer instances running", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        // Yes kills each listed process before startup goes on. No leaves Main
                        // without showing any form, so the tool does not start.
                        if (reply == MessageBoxResult.Yes)
                        {
                            // A Kill that throws shows its error, and the loop goes on to the later
                            // instances; startup still continues.
                            foreach (Process p in eaiProcesses)
                            {
                                try
                                {
                                    p.Kill();
                                }
                                catch (Exception e1)
                                {
                                    MessageBox.Show(e1.Message);
                                }
                            }
                        }
                        else if (reply == MessageBoxResult.No)
                            return;
                    }

                    // Only the Galvatix provider gets the BRIDATIA main form; every other provider
                    // gets the Start form.
                    if (FeatureCfg.FeatCfg_GetProvider() == FeatureCfg.Providers.Prov_Galvatix)
                    {
                        Application.Run(new BRIDATIA.MainForm("", ""));
                    }
                    else
                    {
                        Application.Run(new Start());
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Main exception: " + e.ToString());
                // Rethrowing after the message keeps the failure from being swallowed, so the
                // process still ends with the exception.
                throw;
            }
        }
    }
    static class NativeMethods
    {
        /// <summary>
        /// This is the Win32 ShowWindow command that restores a minimized window to its earlier
        /// size and position.
        /// </summary>
        internal const int SW_RESTORE = 9;

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }
}
