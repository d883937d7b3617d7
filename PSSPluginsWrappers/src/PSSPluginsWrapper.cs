/*
 * Defines the managed side of a spectrometer plugin layer. Abstract contracts for spectrum file
 * input/output and digital I/O work on native pointer types. Read-only description classes are
 * filled only through internal constructors, and mutable settings classes report through IsEmpty
 * whether they still hold their defaults. Thin wrapper subclasses take a native spectrometer or
 * predictor pointer, pass it to their base class, and forward each setting straight to the device
 * or engine reached through that pointer. No state is shared between the classes; each wrapper
 * acts only on the object it was built with.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace PSSPluginsWrappers
{
    //FileIo
    public abstract class ISpectraFileIo
    {
        /// <summary>
        /// Save takes a caller-supplied wide-string pointer as its first argument and also returns
        /// a wide-string pointer; implementations decide how the two relate.
        /// </summary>
        public abstract unsafe std.wstring* Save(std.wstring* result, Garnotix.PSS.Common.Spectrum* spectrum);

        /// <summary>
        /// Load receives the path and a pointer to a stop flag rather than a bool value, so the
        /// implementation reads the flag through the pointer and not from a copy taken at the call.
        /// </summary>
        public abstract unsafe std.vector_spectrum* Load(std.vector_spectrum* result, std.wstring* path, bool* signalStop);

        /// <summary>
        /// Unlike Load, LoadRaw takes only the path, with no result buffer or stop flag, and hands
        /// back a single spectrum pointer.
        /// </summary>
        public abstract unsafe Garnotix.PSS.Common.Spectrum* LoadRaw(std.wstring* path);
    }
    //DigitalIOClient
    public abstract class IDigitalIOClient
    {
        /// <summary>
        /// Implementations receive the digital I/O settings as a native pointer; the type does not
        /// state whether the pointer may be kept after the call.
        /// </summary>
        public abstract unsafe void SetIo(std.digital_io* io);
    }

    /// <summary>
    /// Read-only record whose values are set only by the internal constructors; none of the four
    /// properties has a setter.
    /// </summary>
    public class Context
    {
        private string m_userName;

        private string m_computerName;

        private string m_description;

        private DateTime m_timeStamp;

        internal Context()
        {
            // The parameterless form leaves the three strings null and marks the timestamp with
            // DateTime.MinValue, so callers can tell it apart from a real time.
            this.m_timeStamp = DateTime.MinValue;
        }

        internal Context(string userName, string computerName, string description, DateTime timeStamp)
        {
            this.m_userName = userName;
            this.m_computerName = computerName;
            this.m_description = description;
            this.m_timeStamp = timeStamp;
        }

        /// <summary>
        /// The Display names start with a dash, and that text is what UI code reading the
        /// DataAnnotations attribute will show, dash included.
        /// </summary>
        [Display(Name = "-User Name")]
        public string UserName => m_userName;

        [Display(Name = "-Computer Name")]
        public string ComputerName => m_computerName;

        [Display(Name = "-Description")]
        public string Description => m_description;

        [Display(Name = "-Timestamp")]
        public DateTime Timestamp => m_timeStamp;
    }


    /// <summary>
    /// Pairs a serial with a type string; an instance made by the parameterless constructor leaves
    /// both null and so reports IsEmpty as true.
    /// </summary>
    public class HeadDescription
    {

        private string m_serial;

        private string m_type;

        internal HeadDescription()
        {
        }

        internal HeadDescription(string serial, string type)
        {
            m_serial = serial;
            m_type = type;
        }

        public string Serial => m_serial;

        public string HeadType => m_type;

        /// <summary>
        /// Hidden from property-grid style browsing because it is derived from the other two values
        /// rather than stored.
        /// </summary>
        [Browsable(false)]
        public bool IsEmpty
        {
            // U1 marshals the bool as a single byte when the value crosses into native code.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Both parts must be missing for an empty head: serial "" with type null is empty,
                // while serial "" with any non-empty type is not.
                return string.IsNullOrEmpty(m_serial) && string.IsNullOrEmpty(m_type);
            }
        }
    }

    /// <summary>
    /// Read-only description of a spectrometer; the only mutable part is the pixel list, which is
    /// exposed directly.
    /// </summary>
    public class SpectrometerDescription
    {

        private int m_adConverterBits;
        private string m_polychromatorSerial;
        private string m_detectorSerial;
        private string m_controllerSerial;
        private string m_controllerFWVersion;
        private string m_slitID;
        private Collection<int> m_pixelsToCorrect;
        private string m_spectrometerType;
        private double m_wavelengthMin;
        private double m_wavelengthMax;
        private double m_wavelengthRamanLaser;

        internal SpectrometerDescription()
        {
            // Every instance gets a non-null pixel collection here, because the full constructor
            // chains to this one through this().
            this.m_pixelsToCorrect = new Collection<int>();
            this.m_wavelengthMin = 0;
            this.m_wavelengthMax = 0;
            this.m_wavelengthRamanLaser = 0;
        }

        /// <summary>
        /// The full constructor never fills PixelsToCorrect, so that list starts empty and can only
        /// be filled later through the property.
        /// </summary>
        internal SpectrometerDescription(int adConverterBits, string polychromatorSerial, string detectorSerial, string controllerSerial, string controllerFWVersion, string slitID, string spectrometerType, double wavelengthMin, double wavelengthMax, double wavelengthRamanLaser) : this()
        {
            this.m_adConverterBits = adConverterBits;
            this.m_polychromatorSerial = polychromatorSerial;
            this.m_detectorSerial = detectorSerial;
            this.m_controllerSerial = controllerSerial;
            this.m_controllerFWVersion = controllerFWVersion;
            this.m_slitID = slitID;
            this.m_spectrometerType = spectrometerType;
            this.m_wavelengthMin = wavelengthMin;
            this.m_wavelengthMax = wavelengthMax;
            this.m_wavelengthRamanLaser = wavelengthRamanLaser;
        }

        public int ADConverterBits => m_adConverterBits;

        public string PolychromatorSerial => m_polychromatorSerial;

        public string DetectorSerial => m_detectorSerial;

        public string ControllerSerial => m_controllerSerial;

        public string FWVersion => m_controllerFWVersion;

        public string SlitID => m_slitID;

        /// <summary>
        /// Returns the field itself, not a copy, so entries added or removed by a caller change
        /// this description.
        /// </summary>
        public Collection<int> PixelsToCorrect => m_pixelsToCorrect;

        public string SpectrometerType => m_spectrometerType;

        public double WavelengthMin => m_wavelengthMin;

        public double WavelengthMax => m_wavelengthMax;

        public double WavelengthRamanLaser => m_wavelengthRamanLaser;
    }

    /// <summary>
    /// Holds three scalar values and two lists of doubles, readable through C1, C2, C3, P and Q.
    /// </summary>
    public class SpectrometerProperties
    {
        private double m_c1;

        private double m_c2;

        private double m_c3;

        private Collection<double> m_p;

        private Collection<double> m_q;

        /// <summary>
        /// The defaults set first are all replaced by the arguments below; the only visible effect
        /// of the order is that P or Q ends up null when a null list is passed.
        /// </summary>
        public SpectrometerProperties(double c1, double c2, double c3, Collection<double> p, Collection<double> q)
        {
            m_c1 = 0;
            m_c2 = 0;
            m_c3 = 0;
            m_p = new Collection<double>();
            m_q = new Collection<double>();
            m_c1 = c1;
            m_c2 = c2;
            m_c3 = c3;
            // A null p or q gives a null P or Q, whereas the internal constructor gives empty
            // collections, so readers of P and Q must allow for null.
            m_p = ((p == null) ? null : new Collection<double>(p));
            m_q = ((q == null) ? null : new Collection<double>(q));
        }

        /// <summary>
        /// Used where no values are known: all scalars are zero and both lists exist but are empty.
        /// </summary>
        internal SpectrometerProperties()
        {
            m_c1 = 0;
            m_c2 = 0;
            m_c3 = 0;
            m_p = new Collection<double>();
            m_q = new Collection<double>();
        }

        public double C1 => m_c1;

        public double C2 => m_c2;

        public double C3 => m_c3;

        public Collection<double> P => m_p;

        public Collection<double> Q => m_q;
    }

    /// <summary>
    /// A single point of a spectrum: its position on the x axis and its value, both readable and
    /// writable after construction.
    /// </summary>
    public class SpectrumData
    {
        private double m_xpos;

        private double m_spectrum;

        /// <summary>
        /// The arguments replace the zero defaults, so the stored values are exactly x and s.
        /// </summary>
        public SpectrumData(double x, double s)
        {
            m_xpos = 0;
            m_spectrum = 0;
            m_xpos = x;
            m_spectrum = s;
        }

        public double XPos
        {
            get
            {
                return m_xpos;
            }
            set
            {
                m_xpos = value;
            }
        }

        public double Spectrum
        {
            get
            {
                return m_spectrum;
            }
            set
            {
                m_spectrum = value;
            }
        }
    }

    /// <summary>
    /// Settings for super-sampling; every property can be changed after construction, and IsEmpty
    /// tells whether all of them are still at their defaults.
    /// </summary>
    public class SuperSamplingParameters
    {

        private double m_decay;

        private int m_destinationCount;

        private int m_extendedCount;

        private bool m_fillFactorCompensation;

        private int m_sourceCount;

        private double m_wavelengthMax;

        private double m_wavelengthMin;

        private XUnit m_xUnit;

        /// <summary>
        /// The argument order differs from the field order: sourceCount comes before
        /// fillFactorCompensation, and wavelengthMax before wavelengthMin, so callers passing
        /// values by position must follow this signature.
        /// </summary>
        public SuperSamplingParameters(double decay, int destinationCount, int extendedCount, int sourceCount, [MarshalAs(UnmanagedType.U1)] bool fillFactorCompensation, double wavelengthMax, double wavelengthMin, XUnit xUnit)
        {
            m_decay = 0;
            m_destinationCount = 0;
            m_extendedCount = 0;
            m_fillFactorCompensation = false;
            m_sourceCount = 0;
            m_wavelengthMax = 0;
            m_wavelengthMin = 0;
            m_xUnit = XUnit.Pixel;
            m_decay = decay;
            m_destinationCount = destinationCount;
            m_extendedCount = extendedCount;
            m_sourceCount = sourceCount;
            m_fillFactorCompensation = fillFactorCompensation;
            m_wavelengthMax = wavelengthMax;
            m_wavelengthMin = wavelengthMin;
            m_xUnit = xUnit;
        }
        /// <summary>
        /// Gives the reference state that IsEmpty checks against: zeros, false and XUnit.Pixel.
        /// </summary>
        public SuperSamplingParameters()
        {
            m_decay = 0;
            m_destinationCount = 0;
            m_extendedCount = 0;
            m_fillFactorCompensation = false;
            m_sourceCount = 0;
            m_wavelengthMax = 0;
            m_wavelengthMin = 0;
            m_xUnit = XUnit.Pixel;
        }
        public double Decay
        {
            get
            {
                return m_decay;
            }
            set
            {
                m_decay = value;
            }
        }

        public int DestinationCount
        {
            get
            {
                return m_destinationCount;
            }
            set
            {
                m_destinationCount = value;
            }
        }

        public int ExtendedCount
        {
            get
            {
                return m_extendedCount;
            }
            set
            {
                m_extendedCount = value;
            }
        }

        public int SourceCount
        {
            get
            {
                return m_sourceCount;
            }
            set
            {
                m_sourceCount = value;
            }
        }

        /// <summary>
        /// U1 on both accessors keeps the flag marshaled as one byte in either direction.
        /// </summary>
        public bool FillFactorCompensation
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_fillFactorCompensation;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_fillFactorCompensation = value;
            }
        }

        public double WavelengthMax
        {
            get
            {
                return m_wavelengthMax;
            }
            set
            {
                m_wavelengthMax = value;
            }
        }

        public double WavelengthMin
        {
            get
            {
                return m_wavelengthMin;
            }
            set
            {
                m_wavelengthMin = value;
            }
        }

        public XUnit XUnit
        {
            get
            {
                return m_xUnit;
            }
            set
            {
                m_xUnit = value;
            }
        }

        /// <summary>
        /// Hidden from browsing because it is computed from the other fields.
        /// </summary>
        [Browsable(false)]
        public bool IsEmpty
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Exact comparison is used for the doubles, so a wavelength of 1e-12 already makes
                // the object non-empty; the full constructor given zeros, false and XUnit.Pixel
                // also yields an empty object.
                return (0 == m_decay) && (0 == m_destinationCount) && (0 == m_extendedCount) && !m_fillFactorCompensation && (0 == m_sourceCount) && (0 == m_wavelengthMax) && (0 == m_wavelengthMin) && (XUnit.Pixel == m_xUnit);
            }
        }
    }

    /// <summary>
    /// Spectrometer wrapper whose port check, parameter forwarding and trigger setup are specific
    /// to this device kind.
    /// </summary>
    public class SpectrometerWrapperPSS : SpectrometerWrapperBase
    {
        protected SpectrometerWrapperPSS()
        {
        }

        public unsafe SpectrometerWrapperPSS(Garnotix.PSS.Common.SpectrometerBase* spectrometer) : base(spectrometer)
        {
        }

        /// <summary>
        /// The base value must be exactly 6 or ArgumentException is thrown; otherwise the wrapper
        /// reports 4, so callers never see the base count.
        /// </summary>
        public override int GetIOInputConfig()
        {
            if (6 != base.GetIOInputConfig())
                throw new ArgumentException("Unexpected input ports number");
            return 4;
        }

        protected override unsafe void SetParameters(double time, bool dark, bool reference, int average)
        {
            // Forwards the four acquisition settings unchanged to the native device held by the
            // base wrapper.
            Spectrometer->Device.SetParameters(time, dark, reference, average);
        }

        public unsafe void SetTriggersParameters(bool startTrigger, TriggerModePSS triggerMode0, double triggerDebounceDelay0, TriggerModePSS triggerMode1, double triggerDebounceDelay1, double triggerTimeout)
        {
            // The six trigger settings are boxed into an object array in parameter order, and the
            // whole array replaces the Triggers value in one assignment.
            Spectrometer->Device.Triggers = new object[] { startTrigger, triggerMode0, triggerDebounceDelay0, triggerMode1, triggerDebounceDelay1, triggerTimeout };
        }
    }

    /// <summary>
    /// Second device-kind wrapper with its own port counts, an output mask shift and an extra
    /// transfer setting.
    /// </summary>
    public class SpectrometerWrapperPSS2 : SpectrometerWrapperBase
    {
        protected SpectrometerWrapperPSS2()
        {
        }

        public unsafe SpectrometerWrapperPSS2(Garnotix.PSS.Common.SpectrometerBase* spectrometer) : base(spectrometer)
        {
        }

        /// <summary>
        /// Same pattern as the other wrapper but with different numbers: the base must report 10,
        /// and 8 is returned.
        /// </summary>
        public override int GetIOInputConfig()
        {
            if (10 != base.GetIOInputConfig())
                throw new ArgumentException("Unexpected input ports number");
            return 8;
        }

        /// <summary>
        /// Keeps the low 16 bits of mask, shifts them up 8 bits for ReadIO, then shifts the result
        /// back down and keeps 16 bits; for mask 0x10003, 0x0003 is sent as 0x0300, and a ReadIO
        /// result of 0x0100 comes back as 0x0001.
        /// </summary>
        public override int GetIOOutput(int mask)
        {
            return (ReadIO((mask & 0xFFFF) << 8) >> 8) & 0xFFFF;
        }

        protected override unsafe void SetParameters(double time, bool dark, bool reference, int average)
        {
            Spectrometer->Device.SetParameters(time, dark, reference, average);
        }

        public unsafe void SetTriggersParameters(TriggerModePSS2 scanTriggerMode, TriggerModePSS2 sweepTriggerMode, TriggerSignalModePSS2 triggerSignalMode, int scanTriggerPort, int sweepTriggerPort)
        {
            // Five trigger values are packed in parameter order, with the two port numbers boxed
            // as ints after the three modes.
            Spectrometer->Device.Triggers = new object[] { scanTriggerMode, sweepTriggerMode, triggerSignalMode, scanTriggerPort, sweepTriggerPort };
        }

        /// <summary>
        /// Writes the block count to the device as given, with no range check in this method.
        /// </summary>
        public unsafe void SetAdditionalParameters(int fscanTransferBlocks)
        {
            Spectrometer->Device.TransferBlocks = fscanTransferBlocks;
        }
    }

    /// <summary>
    /// Simulation wrapper that only changes how acquisition parameters are forwarded and keeps
    /// every other base behavior.
    /// </summary>
    public class SpectrometerWrapperSimulation : SpectrometerWrapperBase
    {
        protected SpectrometerWrapperSimulation()
        {
        }

        public unsafe SpectrometerWrapperSimulation(Garnotix.PSS.Common.SpectrometerBase* spectrometer) : base(spectrometer)
        {
        }

        /// <summary>
        /// Forwards the four acquisition settings unchanged to the device held by the base wrapper.
        /// </summary>
        protected override unsafe void SetParameters(double time, bool dark, bool reference, int average)
        {
            Spectrometer->Device.SetParameters(time, dark, reference, average);
        }
    }

    /// <summary>
    /// Predictor wrappers like this one cast the engine of the wrapped predictor to one concrete
    /// engine type before forwarding, so each must wrap a predictor whose engine is of that type.
    /// </summary>
    public class PredictorWrapperSlQuanPredict : PredictorWrapper
    {
        protected PredictorWrapperSlQuanPredict()
        {
        }

        public unsafe PredictorWrapperSlQuanPredict(Garnotix.PSS.Common.PredictorBase* predictor) : base(predictor)
        {
        }

        /// <summary>
        /// Forwards the calibration, model and dark-correction flag to the engine in one call;
        /// nothing is stored in the wrapper.
        /// </summary>
        public unsafe void SetParameters(string calibration, string model, bool darkCorrected)
        {
            ((Garnotix.PSS.Common.SlQuanPredictEngine)m_predictor->Engine).SetParameters(calibration, model, darkCorrected);
        }
    }

    public class PredictorWrapperLayerThickness : PredictorWrapper
    {
        protected PredictorWrapperLayerThickness()
        {
        }

        public unsafe PredictorWrapperLayerThickness(Garnotix.PSS.Common.PredictorBase* predictor) : base(predictor)
        {
        }

        /// <summary>
        /// Forwards the thickness range, refractive index and FFT threshold to the engine as given;
        /// this method does not check that the minimum is below the maximum.
        /// </summary>
        public unsafe void SetParameters(double refractiveIndex, double minimalThickness, double maximalThickness, double fftThreshold, bool darkCorrected)
        {
            ((Garnotix.PSS.Common.LayerThicknessEngine)m_predictor->Engine).SetParameters(refractiveIndex, minimalThickness, maximalThickness, fftThreshold, darkCorrected);
        }
    }

    public class PredictorWrapperSimcaQPredict : PredictorWrapper
    {
        protected PredictorWrapperSimcaQPredict()
        {
        }

        public unsafe PredictorWrapperSimcaQPredict(Garnotix.PSS.Common.PredictorBase* predictor) : base(predictor)
        {
        }

        /// <summary>
        /// Forwards nine values in this order, with wavelengthMax before wavelengthMin, to the
        /// engine's own SetParameters.
        /// </summary>
        public unsafe void SetParameters(string modelName, string projectName, bool darkCorrected, XUnit xUnit, YUnit yUnit, double wavelengthMax, double wavelengthMin, string password, string oemLicenseFilePassword)
        {
            ((Garnotix.PSS.Common.SimcaQEngine)m_predictor->Engine).SetParameters(modelName, projectName, darkCorrected, xUnit, yUnit, wavelengthMax, wavelengthMin, password, oemLicenseFilePassword);
        }
    }

    public class PredictorWrapperOlupPredict : PredictorWrapper
    {
        protected PredictorWrapperOlupPredict()
        {
        }

        public unsafe PredictorWrapperOlupPredict(Garnotix.PSS.Common.PredictorBase* predictor) : base(predictor)
        {
        }

        /// <summary>
        /// Forwards the twelve values unchanged and in this order to the engine; the wrapper keeps
        /// none of them.
        /// </summary>
        public unsafe void SetParameters(string modelName, bool darkCorrected, PredictorOlupResultLevel resultLevel, PredictorOlupOutlierDetection outlierDetection, PredictorOlupPretreatments doPretreatments, int usedComponents, XUnit xUnit, YUnit yUnit, PredictorOlupSigned olupSigned, double wavelengthMax, double wavelengthMin, string password)
        {
            ((Garnotix.PSS.Common.OlupEngine)m_predictor->Engine).SetParameters(modelName, darkCorrected, resultLevel, outlierDetection, doPretreatments, usedComponents, xUnit, yUnit, olupSigned, wavelengthMax, wavelengthMin, password);
        }
    }

    /// <summary>
    /// Adds no parameter setter of its own and only passes the predictor pointer to the base class.
    /// </summary>
    public class PredictorWrapperNovaMathPredict : PredictorWrapper
    {
        protected PredictorWrapperNovaMathPredict()
        {
        }

        public unsafe PredictorWrapperNovaMathPredict(Garnotix.PSS.Common.PredictorBase* predictor) : base(predictor)
        {
        }
    }

    /// <summary>
    /// Read-only pair of method name and calibration name; the parameterless constructor leaves
    /// both null.
    /// </summary>
    public class SLQuanPredictMethodInfo
    {
        private string m_methodName;

        private string m_calibrationName;

        internal SLQuanPredictMethodInfo()
        {
        }

        internal SLQuanPredictMethodInfo(string methodName, string calibrationName)
        {
            m_methodName = methodName;
            m_calibrationName = calibrationName;
        }

        public string MethodName => m_methodName;

        public string CalibrationName => m_calibrationName;
    }

}
