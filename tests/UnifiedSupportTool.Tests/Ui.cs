using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace UnifiedSupportTool.Tests
{
    /// <summary>Drives the real forms: their controls by name, message pumping, simulated handsets.</summary>
    static class Ui
    {
        public static T Field<T>(object owner, string name)
        {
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
            return owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(owner, args);
        }

        /// <summary>Pumps messages until the condition holds; false after the timeout.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>A new folder of simulated handsets, named by UST_HANDSETS for the code under test.</summary>
        public static string NewHandsetFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ust-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("UST_HANDSETS", folder);
            return folder;
        }

        public static string AddHandset(string folder, string name, string serial, string product = "8242DECT", string pid = "00C1", string version = "5581", string branch = "0005")
        {
            string path = Path.Combine(folder, name + ".handset");
            File.WriteAllLines(path, new[] { "vid=0D9A", "pid=" + pid, "serial=" + serial, "product=" + product, "manufacturer=DECT",
                "linkdate=20240115", "version=" + version, "branch=" + branch, "packetsize=256", "configsize=256" });
            return path;
        }
    }
}
