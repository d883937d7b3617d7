/*
 * Holds every setting needed to reach a spectrometer and run measurements as one object a property
 * grid can edit: connection, multiplexer, head, measurement, super-sampling, prediction, saving
 * and averaging options. Category names carry letter prefixes, so a grid sorted by category name
 * lists A through H in order, and the two prediction categories, which have no prefix, follow
 * them. The parameterless constructor only creates the nested super-sampling object. The copy
 * constructor copies every settable property and makes new copies of the nested object and the
 * pattern array, so the two instances share no mutable state.
 */
using PasSpectrometerLibraryTypes;
using PSSPluginsWrappers;
using PSSToolsLibraryPropertiesHelper;
using System;
using System.Xml.Serialization;

namespace PasSpectrometerLibraryDemo
{
    /// <summary>
    /// A property grid selects SpectrometerPluginType first when it shows this object.
    /// </summary>
    [System.ComponentModel.DefaultProperty("SpectrometerPluginType")]
    public class SpectrometerAndMeasurementParameters:DefaultPropertiesSetter
    {
        /// <summary>
        /// Without this the nested super-sampling object would be null, and the grid would have
        /// nothing to expand under "Super Sampling". Every other property keeps its type default
        /// here.
        /// </summary>
        public SpectrometerAndMeasurementParameters()
        {
            ParametersSuperSampling = new ParametersSuperSampling();    
        }

        /// <summary>
        /// This constructor does not chain to the parameterless one. A null argument leaves
        /// ParametersSuperSampling null and every other property at its type default.
        /// </summary>
        public SpectrometerAndMeasurementParameters(SpectrometerAndMeasurementParameters parameters)
        {
            // If the source's own super-sampling object is null, the copy still gets a new,
            // non-null ParametersSuperSampling with all values at zero or false, because that
            // constructor ignores a null source.
            if (parameters != null)
            {
                SpectrometerPluginType = parameters.SpectrometerPluginType;
                SpectrometerIP = parameters.SpectrometerIP;
                SpectrometerPort = parameters.SpectrometerPort;
                SimulationPath = parameters.SimulationPath;
                HeadType = parameters.HeadType;
                Average = parameters.Average;
                SubtractDark = parameters.SubtractDark;
                WavelengthMapping = parameters.WavelengthMapping;
                MeasurementTypeSample = parameters.MeasurementTypeSample;
                // The super-sampling object is copied too, so an edit of the copy leaves the
                // source as it was.
                ParametersSuperSampling = new ParametersSuperSampling(parameters.ParametersSuperSampling);
                PredictionModelPath = parameters.PredictionModelPath;
                HeadWaitingTime = parameters.HeadWaitingTime;
                HeadInPattern = parameters.HeadInPattern;
                HeadOutPattern = parameters.HeadOutPattern;
                HeadPatternMask = parameters.HeadPatternMask;
                RefractiveIndex = parameters.RefractiveIndex;
                MinimalThickness = parameters.MinimalThickness;
                MaximalThickness = parameters.MaximalThickness;
                FftThreshold = parameters.FftThreshold;
                PredictionDarkCorrected = parameters.PredictionDarkCorrected;
                MultiplexerChannel = parameters.MultiplexerChannel;
                MultiplexerWaitingTime = parameters.MultiplexerWaitingTime;
                SwitchingPatternMask = parameters.SwitchingPatternMask;
                SwitchingOperationCheckInput = parameters.SwitchingOperationCheckInput;
                // The array is cloned, so changing an element of the copy leaves the source's.
                SwitchingPatterns = parameters.SwitchingPatterns == null ? null : (int[])parameters.SwitchingPatterns.Clone();
                FolderName = parameters.FolderName;
                NumberOfSpectra = parameters.NumberOfSpectra;
                MeasurementPeriod = parameters.MeasurementPeriod;
                NumberOfSpectraAverage = parameters.NumberOfSpectraAverage;
            }
        }

        /// <summary>
        /// The default plugin is PSS. The IP and port below are described as applying to PSS or
        /// PSS2 devices, and SimulationPath to the simulation spectrometer.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Spectrometer plugin type")]
        [System.ComponentModel.Category("A. Spectrometer Settings")]
        [System.ComponentModel.DefaultValue(SpectrometerPluginType.PSS)]
        public SpectrometerPluginType SpectrometerPluginType { get; set; }

        [System.ComponentModel.Category("A. Spectrometer Settings")]
        [System.ComponentModel.DefaultValue("192.168.100.1")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Spectrometer IP address")]
        [System.ComponentModel.Description("Spectrometer IP address for PSS or PSS2 devices")]
        public string SpectrometerIP { get; set; }

        [System.ComponentModel.Category("A. Spectrometer Settings")]
        [System.ComponentModel.DefaultValue(7500)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Spectrometer port")]
        [System.ComponentModel.Description("Spectrometer port for PSS or PSS2 devices")]
        public int SpectrometerPort { get; set; }

        /// <summary>
        /// The Editor attribute makes the grid open a file selector for this value rather than
        /// plain text entry. The filter list for that dialog is in FileSelectorTypeEditorFilter at
        /// the end of the class.
        /// </summary>
        [System.ComponentModel.Category("A. Spectrometer Settings")]
        [System.ComponentModel.DefaultValue("Simulation.xml")]
        [System.ComponentModel.Editor(typeof(FileSelectorTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.DataAnnotations.Display(Name = "Simulation path")]
        [System.ComponentModel.Description("The path to XML file for Simulation Spectrometer")]
        public string SimulationPath { get; set; }

        [System.ComponentModel.Category("C. Head Settings")]
        [System.ComponentModel.DefaultValue(HeadType.HB01)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Head type")]
        public HeadType HeadType { get; set; }

        /// <summary>
        /// 0.0 is the default and, as the description states, selects the head type's own default
        /// delay instead of a zero wait.
        /// </summary>
        [System.ComponentModel.Category("C. Head Settings")]
        [System.ComponentModel.DefaultValue(0.0)]
        [System.ComponentModel.Description("The delay in seconds for the head switching operation. The value 0 means using the default value for this head type")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Head waiting time")]
        public double HeadWaitingTime { get; set; }

        /// <summary>
        /// The defaults are 4 for the in pattern, 0 for the out pattern and 4 for the pattern mask.
        /// </summary>
        [System.ComponentModel.Category("C. Head Settings")]
        [System.ComponentModel.DefaultValue(4)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Head in pattern")]
        public int HeadInPattern { get; set; }

        [System.ComponentModel.Category("C. Head Settings")]
        [System.ComponentModel.DefaultValue(0)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Head out pattern")]
        public int HeadOutPattern { get; set; }

        [System.ComponentModel.Category("C. Head Settings")]
        [System.ComponentModel.DefaultValue(4)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Head pattern mask")]
        public int HeadPatternMask { get; set; }

        /// <summary>
        /// The default channel is 0.
        /// </summary>
        [System.ComponentModel.Category("B. Multiplexer Settings")]
        [System.ComponentModel.DefaultValue(0)]
        [System.ComponentModel.DataAnnotations.Display(Name = "MultiplexerChannel")]
        [System.ComponentModel.Description("The multiplexer channel if the multiplexer is used")]
        public int MultiplexerChannel { get; set; }

        /// <summary>
        /// In seconds: the default 0.05 is a 50 ms pause for the multiplexer switch.
        /// </summary>
        [System.ComponentModel.Category("B. Multiplexer Settings")]
        [System.ComponentModel.DefaultValue(0.05)]
        [System.ComponentModel.Description("The delay in seconds for the multiplexer switching operation")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Multiplexer waiting time")]
        public double MultiplexerWaitingTime { get; set; }

        /// <summary>
        /// The default 7 is binary 111, and the eight default switching patterns 0 to 7 need only
        /// those three bits.
        /// </summary>
        [System.ComponentModel.Category("B. Multiplexer Settings")]
        [System.ComponentModel.DefaultValue(7)]
        [System.ComponentModel.Description("The mask depends from the multiplexer channels number")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Switching Pattern Mask")]
        public int SwitchingPatternMask { get; set; }

        [System.ComponentModel.Category("B. Multiplexer Settings")]
        [System.ComponentModel.DefaultValue(0)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Switching operation check input")]
        public int SwitchingOperationCheckInput { get; set; }

        /// <summary>
        /// ArrayConverter&lt;int&gt; lets the grid handle the int array. The copy constructor
        /// clones this array instead of sharing it.
        /// </summary>
        [System.ComponentModel.Category("B. Multiplexer Settings")]
        [System.ComponentModel.Description("The pattern depends from the multiplexer channels number")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Switching patterns")]
        [System.ComponentModel.DefaultValue(new int[] {0,1,2,3,4,5,6,7})]
        [System.ComponentModel.TypeConverter(typeof(ArrayConverter<int>))]
        public int[] SwitchingPatterns { get; set; }

        [System.ComponentModel.Category("D. Measurement Settings")]
        [System.ComponentModel.DefaultValue(1)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Average")]
        public int Average { get; set; }

        [System.ComponentModel.Category("D. Measurement Settings")]
        [System.ComponentModel.DefaultValue(true)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Subtract Dark")]
        [System.ComponentModel.Description("Subtract the dark spectrum from the reference or sample spectra")]
        public bool SubtractDark { get; set; }

        /// <summary>
        /// RefreshProperties.All makes the grid query and redraw every property after this value
        /// changes, not only this one.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Wavelength mapping")]
        [System.ComponentModel.Category("D. Measurement Settings")]
        [System.ComponentModel.DefaultValue(WavelengthMapping.Supersampling)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
        public WavelengthMapping WavelengthMapping { get; set; }

        [System.ComponentModel.Category("D. Measurement Settings")]
        [System.ComponentModel.DefaultValue(MeasurementTypeSample.IntensityCounts)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Measurement Type Sample")]
        public MeasurementTypeSample MeasurementTypeSample { get; set; }


        /// <summary>
        /// Has no DefaultValue. The grid expands the nested object's own properties under this
        /// entry, and their defaults are declared in ParametersSuperSampling.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Super Sampling")]
        [System.ComponentModel.Category("D. Measurement Settings")]
        [System.ComponentModel.TypeConverter(typeof(EmptyTextConverter))]
        public ParametersSuperSampling ParametersSuperSampling { get;  set; }

        /// <summary>
        /// A value of 0 asks for an unbounded block of spectra instead of none.
        /// </summary>
        [System.ComponentModel.Category("E. Multiple Sample Measurement")]
        [System.ComponentModel.DefaultValue(1)]
        [System.ComponentModel.Description("Number of spectra in the requested block. 0 means infinite number")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Number Of Spectra")]
        public int NumberOfSpectra { get; set; }

        /// <summary>
        /// In milliseconds: the default 20.0 gives 50 spectra per second, and 0 means as fast as
        /// possible.
        /// </summary>
        [System.ComponentModel.Category("E. Multiple Sample Measurement")]
        [System.ComponentModel.DefaultValue(20.0)]
        [System.ComponentModel.Description("Measurement period in ms, 0 means fast as possible")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Measurement period [ms]")]
        public double MeasurementPeriod { get; set; }

        /// <summary>
        /// This category name has no letter prefix and ends in a space. The file selector here is
        /// the same editor used for SimulationPath.
        /// </summary>
        [System.ComponentModel.Category("Prediction SlQuan Predict ")]
        [System.ComponentModel.DefaultValue("Calibration_GM.CPF")]
        [System.ComponentModel.Editor(typeof(FileSelectorTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.DataAnnotations.Display(Name = "Prediction model path")]
        [System.ComponentModel.Description("The path to CPF file for the SlQuanPredict predictor")]
        public string PredictionModelPath { get; set; }

        [System.ComponentModel.Category("Prediction LayerThickness")]
        [System.ComponentModel.DefaultValue(1.0)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Refractive Index")]
        public double RefractiveIndex { get; set; }

        [System.ComponentModel.Category("Prediction LayerThickness")]
        [System.ComponentModel.DefaultValue(10.0)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Minimal Thickness")]
        public double MinimalThickness { get; set; }

        /// <summary>
        /// The default is -1.0, below the 10.0 default of MinimalThickness.
        /// </summary>
        [System.ComponentModel.Category("Prediction LayerThickness")]
        [System.ComponentModel.DefaultValue(-1.0)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Maximal Thickness")]
        public double MaximalThickness { get; set; }

        [System.ComponentModel.Category("Prediction LayerThickness")]
        [System.ComponentModel.DefaultValue(0.4)]
        [System.ComponentModel.DataAnnotations.Display(Name = "FFT Threshold")]
        public double FftThreshold { get; set; }

        [System.ComponentModel.Category("Prediction LayerThickness")]
        [System.ComponentModel.DefaultValue(true)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Prediction Dark Corrected")]
        public bool PredictionDarkCorrected { get; set; }

        /// <summary>
        /// Has no DefaultValue, so after the parameterless constructor it is null until set. The
        /// folder selector editor lets the grid pick a directory.
        /// </summary>
        [System.ComponentModel.Category("F. Save spectra")]
        [System.ComponentModel.Editor(typeof(FolderSelectorTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Description("The path to the folder where spectra will be saved")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Folder name")]
        public string FolderName { get; set; }


        /// <summary>
        /// The default averages 100 spectra.
        /// </summary>
        [System.ComponentModel.Category("H. Average Sample Measurement")]
        [System.ComponentModel.DefaultValue(100)]
        [System.ComponentModel.Description("Number of spectra for Average")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Number Of Spectra for Average")]
        public int NumberOfSpectraAverage { get; set; }

        /// <summary>
        /// Browsable(false) hides this from the grid, and XmlIgnore keeps it out of XML
        /// serialization.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [XmlIgnore]
        public string FileSelectorTypeEditorFilter
        {
            get
            {
                // The string is in the standard file-dialog filter form: description and pattern
                // pairs separated by '|', giving three choices: XML, CPF and all files.
                return "XML files|*.XML|CPF files|*.CPF|All files|*.*";
            }
        }
    }
}
