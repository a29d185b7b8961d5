/*
 * Covers the shared library pieces: the handset model list read from the installed config, startup
 * without a config folder, and the FL7 option setters. The startup test launches the executable
 * with an empty HOME. If the process is still running after eight seconds, the test passes,
 * because the tool is then waiting on its message instead of having exited.
 */
using System;
using System.Diagnostics;
using System.IO;
using Common;
using FL7Library;
using Xunit;

namespace UnifiedSupportTool.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ConfigManagerReadsTheShippedHandsetModels()
        {
            AppData.Install();
            var list = new ConfigManager().HandsetList;
            // The list is compared by position, and index 1 is the G566 entry whose USB PID and
            // UART target are checked next.
            Assert.Equal(new[] { "8242DECT", "G566", "8262DECT" }, list.ConvertAll(h => h.Name));
            Assert.Equal("00C2", list[1].UsbConfig.Pid);
            Assert.Equal(FL7Class.TargetType.SC14452_EXT_SPI_FLASH_BMC, list[1].UartConfig.TargetType);
            Assert.Equal(new[] { "8242" }, list[0].ReleaseLabelKeywords);
        }

        [Fact]
        public void AMissingConfigFolderIsReportedInsteadOfCrashing()
        {
            // A new user's HOME has no tool folder yet: the tool says so and waits for OK.
            string home = Path.Combine(Path.GetTempPath(), "ust-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Parallel_FWU.exe")) { UseShellExecute = false, RedirectStandardError = true };
            start.EnvironmentVariables["HOME"] = home;
            // Removed so the child does not inherit the runner's config location and sees only the
            // empty HOME.
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            using (Process process = Process.Start(start))
            {
                // Staying alive past the timeout is the pass condition. An early exit fails, and
                // its standard error becomes the assertion message.
                bool exited = process.WaitForExit(8000);
                if (!exited)
                    process.Kill();
                Assert.False(exited, process.StandardError.ReadToEnd());
            }
        }

        [Fact]
        public void FL7OptionsKeepOnlyTheirOwnBits()
        {
            var fl7 = new FL7Class(1);
            fl7.LogOn = 3;
            // Writing 3 reads back as 1 because the setter keeps only the option's own bit. The
            // reset mode is then switched twice, and each switch must read back exactly.
            Assert.Equal(1u, fl7.LogOn);
            fl7.ResetMode = FL7Class.ResetModeType.DO_NOT_RESET_MODE;
            Assert.Equal(FL7Class.ResetModeType.DO_NOT_RESET_MODE, fl7.ResetMode);
            fl7.ResetMode = FL7Class.ResetModeType.SW_RESET_MODE;
            Assert.Equal(FL7Class.ResetModeType.SW_RESET_MODE, fl7.ResetMode);
        }
    }
}
