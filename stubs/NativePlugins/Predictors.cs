// Stand-in for the third-party chemometric engines behind the maker's predictor plugins:
// SLQuant and OLUP predict from the absorbance with the calibration data of their
// model files, layer thickness from the fringes of the reflectance; SIMCA-Q refuses every call,
// because the engine's OEM licence file is not to be had.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using PSSPluginsWrappers;

namespace Garnotix.PSS.Common
{
    public enum PredictorModel
    {
        SlQuanPredict,
        LayerThickness,
        SimcaQ,
        Olup
    }

    /// <summary>
    /// The outcome of one prediction; the spectrum the engine produced goes to the caller.
    /// </summary>
    public unsafe struct PredictorResult
    {
        public double result;
        public double leverage;
        public double reconstruction;
        public Spectrum* spectrum;
    }

    public unsafe struct PredictorBase
    {
        /// <summary>
        /// GCHandle of the PredictorEngine.
        /// </summary>
        public IntPtr engine;

        internal PredictorEngine Engine => (PredictorEngine)GCHandle.FromIntPtr(engine).Target;

        public static PredictorBase* Create(PredictorModel model)
        {
            PredictorEngine predictorEngine;
            switch (model)
            {
                case PredictorModel.SlQuanPredict:
                    predictorEngine = new SlQuanPredictEngine();
                    break;
                case PredictorModel.LayerThickness:
                    predictorEngine = new LayerThicknessEngine();
                    break;
                case PredictorModel.SimcaQ:
                    predictorEngine = new SimcaQEngine();
                    break;
                default:
                    predictorEngine = new OlupEngine();
                    break;
            }
            PredictorBase* result = (PredictorBase*)Marshal.AllocHGlobal(sizeof(PredictorBase));
            result->engine = GCHandle.ToIntPtr(GCHandle.Alloc(predictorEngine));
            return result;
        }

        /// <summary>
        /// darkForReference may be null; the dark then serves the reference too.
        /// </summary>
        public PredictorResult Predict(Spectrum* dark, Spectrum* reference, Spectrum* sample, Spectrum* darkForReference)
        {
            return Engine.Predict(dark, reference, sample, darkForReference);
        }

        public void Destroy()
        {
            if (engine != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(engine).Free();
            }
            engine = IntPtr.Zero;
        }

        public static void Delete(PredictorBase* predictor)
        {
            Marshal.FreeHGlobal((IntPtr)predictor);
        }
    }

    internal abstract unsafe class PredictorEngine
    {
        public abstract PredictorResult Predict(Spectrum* dark, Spectrum* reference, Spectrum* sample, Spectrum* darkForReference);

        /// <summary>
        /// Absorbance −log10(S/R) or reflectance S/R, each in counts per second of its own
        /// integration time; with dark correction S−D over R−D_R, where D_R is darkForReference, or
        /// D when it is null.
        /// </summary>
        protected static Spectrum* Measure(bool absorbance, bool darkCorrected, Spectrum* dark, Spectrum* reference, Spectrum* sample, Spectrum* darkForReference)
        {
            if (!darkCorrected)
            {
                return absorbance ? sample->Absorbance(reference) : sample->Reflectance(reference);
            }
            Spectrum* s = sample->Subtract(dark);
            Spectrum* r = null;
            try
            {
                r = reference->Subtract(darkForReference == null ? dark : darkForReference);
                return absorbance ? s->Absorbance(r) : s->Reflectance(r);
            }
            finally
            {
                Spectrum.Free(s);
                Spectrum.Free(r);
            }
        }

        /// <summary>
        /// The x values of the spectrum in the given unit.
        /// </summary>
        protected static double[] XIn(Spectrum* spectrum, XUnit unit)
        {
            Spectrum* converted = spectrum->WithXUnit(unit, null);
            try
            {
                return converted->wavelengths.ToArray();
            }
            finally
            {
                Spectrum.Free(converted);
            }
        }

        internal static double Attribute(XElement element, string name)
        {
            return double.Parse((string)element.Attribute(name), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// result = offset + Σ slope·mean(A over the band [min, max] nm) over the bands. Leverage:
        /// the bands' share of the spectrum's squared absorbance, Σ_bands A² / Σ A². Reconstruction:
        /// the RMS of A around its band mean over the band points, i.e. what the band means leave
        /// unexplained.
        /// </summary>
        protected static PredictorResult PredictFromAbsorbance(double offset, IList<Band> bands, bool darkCorrected, Spectrum* dark, Spectrum* reference, Spectrum* sample, Spectrum* darkForReference)
        {
            Spectrum* absorbance = Measure(true, darkCorrected, dark, reference, sample, darkForReference);
            try
            {
                double[] x = XIn(absorbance, XUnit.Nanometers);
                double[] a = absorbance->values.ToArray();
                double result = offset;
                double bandSquares = 0;
                double residualSquares = 0;
                int bandPoints = 0;
                foreach (Band band in bands)
                {
                    double[] inBand = Enumerable.Range(0, x.Length).Where(i => x[i] >= band.WavelengthMin && x[i] <= band.WavelengthMax).Select(i => a[i]).ToArray();
                    if (inBand.Length == 0)
                    {
                        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "No point of the spectrum lies between {0} and {1} nm", band.WavelengthMin, band.WavelengthMax));
                    }
                    double mean = inBand.Average();
                    result += band.Slope * mean;
                    bandSquares += inBand.Sum(v => v * v);
                    residualSquares += inBand.Sum(v => (v - mean) * (v - mean));
                    bandPoints += inBand.Length;
                }
                return new PredictorResult
                {
                    result = result,
                    leverage = bandSquares / a.Sum(v => v * v),
                    reconstruction = Math.Sqrt(residualSquares / bandPoints),
                    spectrum = absorbance
                };
            }
            catch
            {
                Spectrum.Free(absorbance);
                throw;
            }
        }
    }

    /// <summary>
    /// A slope over the mean absorbance of a wavelength band (nm).
    /// </summary>
    internal class Band
    {
        public double Slope;
        public double WavelengthMin;
        public double WavelengthMax;

        public Band(XElement element)
        {
            Slope = PredictorEngine.Attribute(element, "Slope");
            WavelengthMin = PredictorEngine.Attribute(element, "WavelengthMin");
            WavelengthMax = PredictorEngine.Attribute(element, "WavelengthMax");
        }
    }

    /// <summary>
    /// An SLQuant calibration: &lt;Calibration Name Method Offset Slope WavelengthMin WavelengthMax/&gt;
    /// anywhere in a CPF model file.
    /// </summary>
    internal class SlQuanCalibration : Band
    {
        public string Name;
        public string Method;
        public double Offset;

        public SlQuanCalibration(XElement element) : base(element)
        {
            Name = (string)element.Attribute("Name");
            Method = (string)element.Attribute("Method");
            Offset = PredictorEngine.Attribute(element, "Offset");
        }
    }

    internal unsafe class SlQuanPredictEngine : PredictorEngine
    {
        private string m_calibration;
        private string m_model;
        private bool m_darkCorrected;

        public static IList<SlQuanCalibration> ReadCalibrations(string fileName)
        {
            return XDocument.Load(fileName).Descendants("Calibration").Select(e => new SlQuanCalibration(e)).ToList();
        }

        public void SetParameters(string calibration, string model, bool darkCorrected)
        {
            m_calibration = calibration;
            m_model = model;
            m_darkCorrected = darkCorrected;
        }

        public override PredictorResult Predict(Spectrum* dark, Spectrum* reference, Spectrum* sample, Spectrum* darkForReference)
        {
            SlQuanCalibration calibration = ReadCalibrations(m_model).FirstOrDefault(c => c.Name == m_calibration);
            if (calibration == null)
            {
                throw new ArgumentException("The model " + m_model + " has no calibration " + m_calibration);
            }
            return PredictFromAbsorbance(calibration.Offset, new Band[] { calibration }, m_darkCorrected, dark, reference, sample, darkForReference);
        }
    }

    /// <summary>
    /// An OLUP model file: &lt;OlupModel Name Password Offset&gt; with one
    /// &lt;Component Slope WavelengthMin WavelengthMax/&gt; per component.
    /// </summary>
    internal class OlupModel
    {
        public string Name;
        public double Offset;
        public IList<Band> Components;

        /// <summary>
        /// A password other than the model's throws UnauthorizedAccessException.
        /// </summary>
        public static OlupModel Read(string fileName, string password)
        {
            XElement root = XDocument.Load(fileName).Root;
            if (((string)root.Attribute("Password") ?? string.Empty) != (password ?? string.Empty))
            {
                throw new UnauthorizedAccessException("Wrong password for the OLUP model " + fileName);
            }
            return new OlupModel
            {
                Name = (string)root.Attribute("Name"),
                Offset = PredictorEngine.Attribute(root, "Offset"),
                Components = root.Elements("Component").Select(e => new Band(e)).ToList()
            };
        }
    }

    internal unsafe class OlupEngine : PredictorEngine
    {
        private string m_modelName;
        private bool m_darkCorrected;
        private int m_usedComponents;
        private string m_password;

        /// <summary>
        /// The result level, outlier detection, pretreatment, sign, units and wavelength range
        /// change nothing here: the model's components fix the bands, in nm.
        /// </summary>
        public void SetParameters(string modelName, bool darkCorrected, PredictorOlupResultLevel resultLevel, PredictorOlupOutlierDetection outlierDetection, PredictorOlupPretreatments doPretreatments, int usedComponents, XUnit xUnit, YUnit yUnit, PredictorOlupSigned olupSigned, double wavelengthMax, double wavelengthMin, string password)
        {
            m_modelName = modelName;
            m_darkCorrected = darkCorrected;
            m_usedComponents = usedComponents;
            m_password = password;
        }

        /// <summary>
        /// result = Offset + Σ over the first usedComponents components of Slope·mean(A over its band).
        /// </summary>
        public override PredictorResult Predict(Spectrum* dark, Spectrum* reference, Spectrum* sample, Spectrum* darkForReference)
        {
            OlupModel model = OlupModel.Read(m_modelName, m_password);
            if (m_usedComponents < 1 || m_usedComponents > model.Components.Count)
            {
                throw new ArgumentOutOfRangeException("usedComponents", m_usedComponents, "The model has " + model.Components.Count + " components");
            }
            return PredictFromAbsorbance(model.Offset, model.Components.Take(m_usedComponents).ToList(), m_darkCorrected, dark, reference, sample, darkForReference);
        }
    }

    internal unsafe class LayerThicknessEngine : PredictorEngine
    {
        private double m_refractiveIndex;
        private double m_minimalThickness;
        private double m_maximalThickness;
        private double m_fftThreshold;
        private bool m_darkCorrected;

        /// <summary>
        /// Thicknesses in micrometres; a maximal thickness of 0 or below stands for the largest
        /// one the spectrum's sampling resolves.
        /// </summary>
        public void SetParameters(double refractiveIndex, double minimalThickness, double maximalThickness, double fftThreshold, bool darkCorrected)
        {
            m_refractiveIndex = refractiveIndex;
            m_minimalThickness = minimalThickness;
            m_maximalThickness = maximalThickness;
            m_fftThreshold = fftThreshold;
            m_darkCorrected = darkCorrected;
        }

        /// <summary>
        /// A layer d µm thick with index n puts fringes cos(2π·f·ν) on the reflectance, ν = 1e7/λ in
        /// 1/cm, f = 2·n·d·1e-4 cm. Over the candidates d = dmin + k·step, step = 1e4/(2·n·W) µm (one
        /// DFT bin for the span W of ν), the amplitude (2/W)·|∫(R − mean R)·e^(−2πifν)dν| is
        /// largest at the result; it stands only when that amplitude is above fftThreshold times
        /// √2·rms(R − mean R), the amplitude of one fringe holding all the variation, else NaN.
        /// The leverage is that ratio, the reconstruction the amplitude; the spectrum the reflectance.
        /// </summary>
        public override PredictorResult Predict(Spectrum* dark, Spectrum* reference, Spectrum* sample, Spectrum* darkForReference)
        {
            Spectrum* reflectance = Measure(false, m_darkCorrected, dark, reference, sample, darkForReference);
            try
            {
                double[] nu = XIn(reflectance, XUnit.Wavenumber);
                double[] r = reflectance->values.ToArray();
                int count = nu.Length;
                double[] weights = new double[count];
                double largestSpacing = 0;
                for (int i = 1; i < count; i++)
                {
                    double spacing = Math.Abs(nu[i] - nu[i - 1]);
                    weights[i - 1] += spacing / 2;
                    weights[i] += spacing / 2;
                    largestSpacing = Math.Max(largestSpacing, spacing);
                }
                double span = weights.Sum();
                double mean = Enumerable.Range(0, count).Sum(i => weights[i] * r[i]) / span;
                double rms = Math.Sqrt(Enumerable.Range(0, count).Sum(i => weights[i] * (r[i] - mean) * (r[i] - mean)) / span);

                double step = 1e4 / (2 * m_refractiveIndex * span);
                double maximal = m_maximalThickness > 0 ? m_maximalThickness : 1e4 / (4 * m_refractiveIndex * largestSpacing);
                double thickness = double.NaN;
                double amplitude = 0;
                int candidates = (int)Math.Floor((maximal - m_minimalThickness) / step) + 1;
                for (int k = 0; k < candidates; k++)
                {
                    double d = m_minimalThickness + k * step;
                    double f = 2 * m_refractiveIndex * d * 1e-4;
                    double re = 0;
                    double im = 0;
                    for (int i = 0; i < count; i++)
                    {
                        double phase = 2 * Math.PI * f * nu[i];
                        re += weights[i] * (r[i] - mean) * Math.Cos(phase);
                        im -= weights[i] * (r[i] - mean) * Math.Sin(phase);
                    }
                    double a = 2 / span * Math.Sqrt(re * re + im * im);
                    if (a > amplitude)
                    {
                        amplitude = a;
                        thickness = d;
                    }
                }
                double ratio = amplitude / (Math.Sqrt(2) * rms);
                return new PredictorResult
                {
                    result = ratio > m_fftThreshold ? thickness : double.NaN,
                    leverage = ratio,
                    reconstruction = amplitude,
                    spectrum = reflectance
                };
            }
            catch
            {
                Spectrum.Free(reflectance);
                throw;
            }
        }
    }

    /// <summary>
    /// The SIMCA-Q engine opens nothing without its OEM licence file, which nobody here has: every
    /// call is refused, whatever the passwords.
    /// </summary>
    internal unsafe class SimcaQEngine : PredictorEngine
    {
        private const string Refusal = "The SIMCA-Q engine has no OEM licence file and refuses the call";

        public static IList<string> ReadModels(string fileName, string password, string oemLicenseFilePassword)
        {
            throw new LicenseException(typeof(SimcaQEngine), null, Refusal);
        }

        public void SetParameters(string modelName, string projectName, bool darkCorrected, XUnit xUnit, YUnit yUnit, double wavelengthMax, double wavelengthMin, string password, string oemLicenseFilePassword)
        {
        }

        public override PredictorResult Predict(Spectrum* dark, Spectrum* reference, Spectrum* sample, Spectrum* darkForReference)
        {
            throw new LicenseException(typeof(SimcaQEngine), null, Refusal);
        }
    }
}
