/*
 * Holds the super-sampling settings as editable grid properties, with both wavelength limits kept
 * in nanometres. One constructor copies another instance field for field. Another takes a
 * SuperSamplingParameters from the wrapper library and passes its wavelengths through
 * PasCollections.MToNm. The hidden PSSPluginsWrappersSuperSamplingParameters property goes the
 * other way, building a wrapper object and passing the wavelengths through NmToM.
 */
using PasSpectrometerLibraryTypes;
using PSSPluginsWrappers;
using PSSToolsLibraryPropertiesHelper;

namespace PasSpectrometerLibraryDemo
{
    [System.ComponentModel.TypeConverter(typeof(EmptyTextConverter))]
    public class ParametersSuperSampling:DefaultPropertiesSetter
    {
        public ParametersSuperSampling() { }

        /// <summary>
        /// Copies all eight settings unchanged. A null source leaves every property at its type
        /// default (0, false or the enum's zero value), not at the declared DefaultValue numbers.
        /// </summary>
        public ParametersSuperSampling(ParametersSuperSampling source)
        {
            if (source != null)
            {
                Decay = source.Decay;
                DestinationCount = source.DestinationCount;
                ExtendedCount = source.ExtendedCount;
                FillFactorCompensation = source.FillFactorCompensation;
                SourceCount = source.SourceCount;
                WavelengthMax = source.WavelengthMax;
                WavelengthMin = source.WavelengthMin;
                XUnit = source.XUnit;
            }
        }

        /// <summary>
        /// Copies the same eight settings as the copy constructor, but only the two wavelength
        /// limits go through MToNm, so the grid shows them in the nm units its labels name. A null
        /// source leaves every property at its type default.
        /// </summary>
        public ParametersSuperSampling(SuperSamplingParameters source)
        {
            if (source != null)
            {
                Decay = source.Decay;
                ExtendedCount = source.ExtendedCount;
                FillFactorCompensation = source.FillFactorCompensation;
                SourceCount = source.SourceCount;
                WavelengthMax = PasCollections.MToNm(source.WavelengthMax);
                WavelengthMin = PasCollections.MToNm(source.WavelengthMin);
                DestinationCount = source.DestinationCount;
                XUnit = source.XUnit;
            }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = "Decay")]
        [System.ComponentModel.Category("SuperSampling")]
        [System.ComponentModel.DefaultValue(10.0)]
        public double Decay { get; set; }


        [System.ComponentModel.DataAnnotations.Display(Name = "Extended Count")]
        [System.ComponentModel.Category("SuperSampling")]
        [System.ComponentModel.DefaultValue(256)]
        public int ExtendedCount { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Fill Factor Compensation")]
        [System.ComponentModel.Category("SuperSampling")]
        [System.ComponentModel.DefaultValue(true)]
        public bool FillFactorCompensation { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Source Count")]
        [System.ComponentModel.Category("SuperSampling")]
        [System.ComponentModel.DefaultValue(256)]
        public int SourceCount { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Wavelength Max [nm]")]
        [System.ComponentModel.Category("SuperSampling")]
        [System.ComponentModel.DefaultValue(1650.0)]
        public double WavelengthMax { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Wavelength Min [nm]")]
        [System.ComponentModel.Category("SuperSampling")]
        [System.ComponentModel.DefaultValue(850.0)]
        public double WavelengthMin { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Destination Count")]
        [System.ComponentModel.Category("SuperSampling")]
        [System.ComponentModel.DefaultValue(401)]
        public int DestinationCount { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "X Unit")]
        [System.ComponentModel.Category("SuperSampling")]
        [System.ComponentModel.DefaultValue(XUnit.Nanometers)]
        public XUnit XUnit { get; set; }

        /// <summary>
        /// Browsable(false) keeps this converted view out of the grid, which edits the nm-based
        /// properties instead.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public SuperSamplingParameters PSSPluginsWrappersSuperSamplingParameters
        {
            get
            {
                // Each read builds a fresh wrapper object from the current values, so later edits
                // here are not seen by an object read earlier, and changes to the returned object
                // do not reach this instance.
                return new SuperSamplingParameters()
                   {
                       Decay = this.Decay,
                       ExtendedCount = this.ExtendedCount,
                       SourceCount = this.SourceCount,
                       FillFactorCompensation = this.FillFactorCompensation,
                       WavelengthMax = PasCollections.NmToM(this.WavelengthMax),
                       WavelengthMin = PasCollections.NmToM(this.WavelengthMin),
                       DestinationCount = this.DestinationCount,
                       XUnit = this.XUnit
                   };
            }
        }

    }
}
