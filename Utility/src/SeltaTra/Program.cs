using System;
using System.Windows.Forms;

namespace SeltaTra
{
    static class Program
    {
        /// <summary>
        /// Starts the ELSATRA Configuration Utility.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Global.Initialize();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ConfigurationWindow());
        }
    }
}
