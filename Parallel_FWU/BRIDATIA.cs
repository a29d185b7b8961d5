using System;
using System.Windows.Forms;

namespace Parallel_FWU
{
    /// <summary>
    /// main entry class
    /// </summary>
    static class BRIDATIA
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Only the first argument is used, as a firmware file path. Any further arguments are
            // ignored.
            string autoUpdateFile = "";
            if(args.Length != 0)
            {
                autoUpdateFile = args[0];

            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false); 
            Application.Run(new global::BRIDATIA.MainForm(autoUpdateFile, ""));
        }
    }
}
