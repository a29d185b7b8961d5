using System;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace UnifiedSupportTool.Tests
{
    /// <summary>Puts the shipped data where the program reads it (%APPDATA%\UnifiedSupportTool).</summary>
    static class AppData
    {
        public static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UnifiedSupportTool");

        public static void Install()
        {
            Directory.CreateDirectory(Folder);
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            // Existing copies are overwritten, so each test starts from the shipped files even
            // after an earlier test changed ModelName.cfg.
            foreach (string file in Directory.GetFiles(data))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)), true);
        }
    }
}
