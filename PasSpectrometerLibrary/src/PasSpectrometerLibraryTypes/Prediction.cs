/*
 * Carries the result of applying a model and calibration to a spectrum, together with its leverage
 * and spectrum reconstruction values. Only Method can be set from outside; every other value comes
 * from the internal constructor. The type converter lets a property grid expand the object, while
 * Browsable(false) hides the attached spectrum there.
 */
using System.ComponentModel;

namespace PasSpectrometerLibraryTypes
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Prediction
    {
        public string       Model                   { get; private set; }
        public string       Calibration             { get; private set; }
        public string       Method                  { get; set; }
        public double       Result                  { get; private set; }
        public double       Leverage                { get; private set; }
        public double       SpectrumReconstruction  { get; private set; }
        [Browsable(false)]
        public Spectrum     Spectrum                { get; private set; }

        internal Prediction(string model, string calibration, double result, double leverage, double reconstruction, Spectrum spectrum)
        {
            Model                   = model;
            Calibration             = calibration;
            Result                  = result;
            Leverage                = leverage;
            SpectrumReconstruction  = reconstruction;
            Spectrum                = spectrum;
        }
    }
}
