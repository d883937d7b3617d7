/*
 * Declares the enumerations shared across the library: plugin kind, head, measurement types for
 * reference, sample and dark spectra, digital outputs for two plugin kinds, and predictor kinds.
 * Display names label each member. Browsable(false) hides a member from property grids, but its
 * value stays valid. Every enum except PredictorType numbers its members implicitly from 0, so
 * changing their order changes the stored numbers.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace PasSpectrometerLibraryTypes
{
    #region Spectrometer enumerations
    public enum SpectrometerPluginType
    {
        [Display(Name="-PSS")]
        PSS
        ,
        [Display(Name="-PSS2")]
        PSS2
        ,
        [Display(Name="-Simulation")]
        Simulation
    }
    #endregion

    #region Head enumeration
    /// <summary>
    /// None is the first member and so has value 0, the default of an uninitialised HeadType field.
    /// </summary>
    [Serializable]
    public enum HeadType
    {
        [Display(Name="-None")]
        None
        ,
        [Display(Name="-PSS-H-A03")]
        HA03
        ,
        [Display(Name="-PSS-H-B01")]
        HB01
        ,
        [Display(Name="-PSS-H-CRX")]
        HCRX
    }
    #endregion

    #region Measurement enumerations
    /// <summary>
    /// The integration-time search always asks for IntensityCounts from this enumeration.
    /// </summary>
    [Serializable()]
    public enum MeasurementTypeReference
    {
        [Display(Name="-Intensity in Counts")]
        IntensityCounts,
        [Display(Name="-Intensity in Counts/Second")]
        [Browsable(false)]
        IntensityCountsPerSecond,
        [Display(Name="-Percent of Maximum")]
        [Browsable(false)]
        PercentOfMaximum
    }

    [Serializable()]
    public enum MeasurementTypeSample
    {
        [Display(Name="-Intensity in Counts")]
        IntensityCounts,
        [Display(Name="-Intensity in Counts/Second")]
        [Browsable(false)]
        IntensityCountsPerSecond,
        [Display(Name="-Transmission")]
        Transmission,
        [Display(Name="-Reflectance")]
        Reflectance,
        [Display(Name="-Percent of Maximum")]
        [Browsable(false)]
        PercentOfMaximum,
        [Display(Name="-Absorbance")]
        Absorbance,
        [Display(Name="-Kubelka-Munk")]
        [Browsable(false)]
        KubelkaMunk
    }

    [Serializable()]
    public enum MeasurementTypeDark
    {
        [Display(Name="-Intensity in Counts")]
        IntensityCounts,
        [Display(Name="-Intensity in Counts/Second")]
        [Browsable(false)]
        IntensityCountsPerSecond
    }
    #endregion

    #region DigitalOutput enumerations
    [Serializable()]
    public enum DigitalOutputPSS
    {
        [Display(Name="-Digital Output 1")]
        DigOut1,
        [Display(Name="-Digital Output 2")]
        DigOut2,
        [Display(Name="-Digital Output 3")]
        DigOut3,
        [Display(Name="-Digital Output 4")]
        DigOut4
    }

    /// <summary>
    /// Its first four members match DigitalOutputPSS by name and value (0 to 3). The six extra
    /// outputs continue from 4.
    /// </summary>
    [Serializable()]
    public enum DigitalOutputPSS2
    {
        [Display(Name="-Digital Output 1")]
        DigOut1,
        [Display(Name="-Digital Output 2")]
        DigOut2,
        [Display(Name="-Digital Output 3")]
        DigOut3,
        [Display(Name="-Digital Output 4")]
        DigOut4,
        [Display(Name="-Digital Output 5")]
        DigOut5,
        [Display(Name="-Digital Output 6")]
        DigOut6,
        [Display(Name="-Digital Output 1 – 24V CONTROL")]
        DigOut24V1,
        [Display(Name="-Digital Output 2 – 24V CONTROL")]
        DigOut24V2,
        [Display(Name="-Digital Output 3 – 24V CONTROL")]
        DigOut24V3,
        [Display(Name="-Digital Output 4 – 24V CONTROL")]
        DigOut24V4
    }
    #endregion

    #region NIR enumerations
    /// <summary>
    /// Values are set explicitly and have gaps (2, 3, 4, 9), so casts from integers must use these
    /// numbers, and their order can change freely.
    /// </summary>
    [Serializable()]
    public enum PredictorType
    {
        [Display(Name="-OLUP")]
        OLUP = 2,
        [Display(Name="-SLQuan Predict")]
        SLQuanPredict = 3,
        [Display(Name="-SimcaQ")]
        SimcaQ = 4,
        /// <summary>
        /// NovaMath stays a valid value but is hidden from both property grids and IntelliSense.
        /// </summary>
        [Display (Name="-NovaMath"), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        NovaMath = 9
    }
    #endregion
}
