/*
 * Runs the update executable under mono as a separate process, pointing it at a .bin written into
 * a folder of simulated handsets, then checks the exit code and each handset's flashed image. Each
 * test installs app data and adds its handsets before starting the process. The process must
 * finish within two minutes.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace UnifiedSupportTool.Tests
{
    public class CommandLineTests
    {
        /// <summary>Runs Parallel_FWU.exe with the .bin as a user would; returns its exit code.</summary>
        private static int RunUpdate(string bin)
        {
            // UseShellExecute must be false for the EnvironmentVariables edit below to reach the
            // child process.
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Parallel_FWU.exe") + " " + bin) { UseShellExecute = false };
            // A dongle's slot also ends an automatic run (with 0 while no handset panel is listed).
            start.EnvironmentVariables.Remove("UST_DONGLES");
            using (Process process = Process.Start(start))
            {
                // WaitForExit with a timeout returns false if the process is still running after
                // 120 s, which fails the test instead of hanging it. The exit code is read only
                // after the process has exited.
                Assert.True(process.WaitForExit(120000));
                return process.ExitCode;
            }
        }

        [Fact]
        public void EveryHandsetIsUpdatedAndTheExitCodeIsZero()
        {
            AppData.Install();
            string folder = Ui.NewHandsetFolder();
            string first = Ui.AddHandset(folder, "hs1", "ab12");
            string second = Ui.AddHandset(folder, "hs2", "cd34");
            byte[] image = FwuTests.Image(2048);
            Assert.Equal(0, RunUpdate(FwuTests.WriteBin(folder, image)));
            // Both handsets must hold the full image, compared byte for byte with the .flash file
            // next to each handset's file.
            Assert.Equal(image, File.ReadAllBytes(Path.ChangeExtension(first, "flash")));
            Assert.Equal(image, File.ReadAllBytes(Path.ChangeExtension(second, "flash")));
        }

        [Fact]
        public void AFailedHandsetEndsTheRunWithMinusTwo()
        {
            AppData.Install();
            string folder = Ui.NewHandsetFolder();
            string handset = Ui.AddHandset(folder, "hs1", "ab12");
            // The wrong CRC makes the handset fail. The process's -2 is seen as 254 because a Unix
            // exit status keeps only the low eight bits. The handset must not get a .flash file.
            Assert.Equal(254, RunUpdate(FwuTests.WriteBin(folder, FwuTests.Image(2048), crc: 0x1234)));
            Assert.False(File.Exists(Path.ChangeExtension(handset, "flash")));
        }
    }
}
