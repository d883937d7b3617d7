/*
 * Groups a spectrometer description, a head description, an array of predictions and a count of
 * received spectra into one object for display. Each property carries a Display label, and the two
 * description properties are shown through EmptyTextConverter.
 */
using PasSpectrometerLibraryTypes;
using PSSPluginsWrappers;
using PSSToolsLibraryPropertiesHelper;
using System.ComponentModel;

namespace PasSpectrometerLibraryDemo
{
    public class Descriptions
    {
        public Descriptions()
        { }

        [System.ComponentModel.DataAnnotations.Display(Name = "Spectrometer description")]
        [TypeConverter(typeof(EmptyTextConverter))]
        public SpectrometerDescription SpectrometerDescription { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Head description")]
        [TypeConverter(typeof(EmptyTextConverter))]
        public HeadDescription HeadDescription { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Predictions")]
        public Prediction[] Predictions { get; set; }

        /// <summary>
        /// The marked default of 0 is also an int's own default, so a new instance already holds
        /// it.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Received Spectra")]
        [System.ComponentModel.DefaultValue(0)]
        public int ReceivedSpectra { get; set; }

    }
}
