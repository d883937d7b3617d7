using System;
using System.Windows.Forms;

using PasSpectrometerLibrarySpectrometerController;

namespace PasSpectrometerLibraryDemo
{
    internal static class Program
    {
        /// <summary>
        /// The controller singleton; Disconnect replaces it, so it is fetched on each call.
        /// </summary>
        internal static SpectrometerController SpectrometerController
        {
            get { return SpectrometerController.SpectrometerControllerSingleton; }
        }

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain());

            Properties.Settings.Default.Save();
            SpectrometerController.Deinitialize();
        }
    }
}
