/*
 * Each image property opens the embedded resource stream again and builds a new Icon or Bitmap on
 * every read, so each caller gets its own object to dispose. The error texts are fixed English
 * strings.
 */
using System.Drawing;
using System.IO;

namespace PasSpectrometerLibraryDemo.Properties
{
    /// <summary>
    /// The program's icon, LED images and error texts. The images are embedded in the assembly
    /// from the Resources folder.
    /// </summary>
    internal static class Resources
    {
        internal static Icon App
        {
            get { return new Icon(GetStream("App.ico")); }
        }

        internal static Bitmap led_grey
        {
            get { return new Bitmap(GetStream("led_grey.png")); }
        }

        internal static Bitmap led_green_on
        {
            get { return new Bitmap(GetStream("led_green_on.png")); }
        }

        internal static Bitmap led_orange
        {
            get { return new Bitmap(GetStream("led_orange.png")); }
        }

        internal static string IDS_ERROR_HEADER
        {
            get { return "Error"; }
        }

        internal static string IDS_ERROR_INITIALIZATION
        {
            get { return "The spectrometer could not be initialized."; }
        }

        internal static string IDS_ERROR_INTEGRATION_TIME
        {
            get { return "No suitable integration time was found."; }
        }

        internal static string IDS_ERROR_UNKNOWN_SPECTRUM_TYPE
        {
            get { return "Unknown spectrum type."; }
        }

        internal static string IDS_ERROR_GET_SPECTRUM
        {
            get { return "The spectrum could not be measured."; }
        }

        private static Stream GetStream(string name)
        {
            // The resource name joins the default namespace, the Resources folder and the file
            // name with dots. For example, "led_grey.png" gives
            // "PasSpectrometerLibraryDemo.Resources.led_grey.png". An unknown name gives a null
            // stream, and the Icon or Bitmap constructor then throws. The stream is left open,
            // which a GDI+ Bitmap made from a stream needs for its whole lifetime.
            return typeof(Resources).Assembly.GetManifestResourceStream("PasSpectrometerLibraryDemo.Resources." + name);
        }
    }
}
