// Stand-in for the spectrum arithmetic of the maker's native spectrometer plugins: each
// operation returns a new native spectrum. The operations against a reference compare counts per
// second, (y / t) / (y_ref / t_ref), each with its own spectrum's integration time.
using System;
using System.Collections.Generic;
using PSSPluginsWrappers;

namespace Garnotix.PSS.Common
{
    public unsafe partial struct Spectrum
    {
        /// <summary>
        /// Full scale of the 16-bit A/D converter.
        /// </summary>
        private const double FullScale = 65535;

        public bool IsCompatible(double time)
        {
            return integrationTime == time;
        }

        public double Cosines(Spectrum* other)
        {
            double[] a = values.ToArray();
            double[] b = SameLength(other);
            double ab = 0, aa = 0, bb = 0;
            for (int i = 0; i < a.Length; i++)
            {
                ab += a[i] * b[i];
                aa += a[i] * a[i];
                bb += b[i] * b[i];
            }
            return ab / Math.Sqrt(aa * bb);
        }

        public Spectrum* CountsPerSecond()
        {
            double time = integrationTime;
            return Combine(null, YUnit.CountsPerSecond, "CountsPerSecond", (y, r) => y / time);
        }

        public Spectrum* PercentOfMaximum()
        {
            return Combine(null, YUnit.PercentOfMaximum, "PercentOfMaximum", (y, r) => 100 * y / FullScale);
        }

        /// <summary>
        /// Converts x to the unit; with resampling parameters that are set, resamples onto their
        /// grid instead and the x unit is theirs.
        /// </summary>
        public Spectrum* WithXUnit(XUnit unit, SuperSamplingParameters parameters)
        {
            SpectrumInfo newInfo = Info.Derive("WithXUnit");
            if (parameters == null || parameters.IsEmpty)
            {
                return With(ConvertX(wavelengths.ToArray(), xUnit, unit, Info.Properties), values.ToArray(), unit, yUnit, newInfo);
            }
            double[] source = ConvertX(wavelengths.ToArray(), xUnit, XUnit.Nanometers, Info.Properties);
            double[] y = values.ToArray();
            int count = parameters.DestinationCount;
            double[] grid = new double[count];
            double[] resampled = new double[count];
            for (int j = 0; j < count; j++)
            {
                grid[j] = 1e9 * (parameters.WavelengthMin + (parameters.WavelengthMax - parameters.WavelengthMin) * j / Math.Max(1, count - 1));
                resampled[j] = Interpolate(source, y, grid[j]);
            }
            newInfo.Resampling = parameters;
            return With(ConvertX(grid, XUnit.Nanometers, parameters.XUnit, null), resampled, parameters.XUnit, yUnit, newInfo);
        }

        public Spectrum* WithY(YUnit unit, IList<double> y)
        {
            if (y.Count != values.Count)
            {
                throw new ArgumentException("The values differ in length from the spectrum");
            }
            return With(wavelengths.ToArray(), y, xUnit, unit, Info.Derive("WithY"));
        }

        /// <summary>
        /// Recomputes the wavelengths of the pixels with the properties; x is then in nanometres.
        /// </summary>
        public Spectrum* WithSpectrometerProperties(SpectrometerProperties properties)
        {
            SpectrumInfo newInfo = Info.Derive("WithSpectrometerProperties");
            newInfo.Properties = properties;
            double[] pixels = ConvertX(wavelengths.ToArray(), xUnit, XUnit.Pixel, null);
            return With(ConvertX(pixels, XUnit.Pixel, XUnit.Nanometers, properties), values.ToArray(), XUnit.Nanometers, yUnit, newInfo);
        }

        public Spectrum* Subtract(Spectrum* other)
        {
            return Combine(other, yUnit, "Subtract", (y, r) => y - r);
        }

        public Spectrum* Transmittance(Spectrum* reference)
        {
            return Combine(reference, YUnit.Transmittance, "Transmittance", (y, r) => y / r, TimeRatio(reference));
        }

        public Spectrum* Reflectance(Spectrum* reference)
        {
            return Combine(reference, YUnit.Reflectance, "Reflectance", (y, r) => y / r, TimeRatio(reference));
        }

        public Spectrum* Absorbance(Spectrum* reference)
        {
            return Combine(reference, YUnit.Absorbance, "Absorbance", (y, r) => -Math.Log10(y / r), TimeRatio(reference));
        }

        public Spectrum* KubelkaMunk(Spectrum* reference)
        {
            return Combine(reference, YUnit.KubelkaMunk, "KubelkaMunk", (y, r) => (1 - y / r) * (1 - y / r) / (2 * y / r), TimeRatio(reference));
        }

        public Spectrum* RawFromReflectance(Spectrum* reference)
        {
            return Combine(reference, YUnit.Counts, "RawFromReflectance", (y, r) => y * r, TimeRatio(reference));
        }

        public Spectrum* RawFromAbsorbance(Spectrum* reference)
        {
            return Combine(reference, YUnit.Counts, "RawFromAbsorbance", (y, r) => Math.Pow(10, -y) * r, TimeRatio(reference));
        }

        /// <summary>
        /// t / t_ref, which scales the reference's counts to this spectrum's integration time, so
        /// that the operations against a reference compare counts per second; 1 with equal times.
        /// </summary>
        private double TimeRatio(Spectrum* reference)
        {
            return integrationTime == reference->integrationTime ? 1 : integrationTime / reference->integrationTime;
        }

        /// <summary>
        /// The values of the other spectrum, which must have as many as this one.
        /// </summary>
        private double[] SameLength(Spectrum* other)
        {
            if (other->values.Count != values.Count)
            {
                throw new ArgumentException("The spectra differ in length");
            }
            return other->values.ToArray();
        }

        /// <summary>
        /// A new spectrum with the same x and y[i] = operation(y[i], otherScale·other[i]) (other 0 when null).
        /// </summary>
        private Spectrum* Combine(Spectrum* other, YUnit unit, string operation, Func<double, double, double> function, double otherScale = 1)
        {
            double[] y = values.ToArray();
            double[] r = other == null ? new double[y.Length] : SameLength(other);
            for (int i = 0; i < y.Length; i++)
            {
                y[i] = function(y[i], r[i] * otherScale);
            }
            return With(wavelengths.ToArray(), y, xUnit, unit, Info.Derive(operation));
        }

        /// <summary>
        /// Converts x values through nanometres; Pixel is the index, its wavelength
        /// C1 + C2·i + C3·i² with the properties.
        /// </summary>
        private double[] ConvertX(double[] x, XUnit from, XUnit to, SpectrometerProperties properties)
        {
            if (from == to)
            {
                return x;
            }
            double laser = 0;
            if (from == XUnit.Ramanshift || to == XUnit.Ramanshift)
            {
                SpectrometerDescription description = Info.Description;
                if (description == null || description.WavelengthRamanLaser == 0)
                {
                    throw new ArgumentException("The spectrometer has no Raman laser wavelength");
                }
                laser = 1e7 / description.WavelengthRamanLaser;
            }
            double[] result = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                double nm;
                switch (from)
                {
                    case XUnit.Pixel:
                        nm = properties.C1 + properties.C2 * x[i] + properties.C3 * x[i] * x[i];
                        break;
                    case XUnit.Meters:
                        nm = x[i] * 1e9;
                        break;
                    case XUnit.Wavenumber:
                        nm = 1e7 / x[i];
                        break;
                    case XUnit.Ramanshift:
                        nm = 1e7 / (laser - x[i]);
                        break;
                    default:
                        nm = x[i];
                        break;
                }
                switch (to)
                {
                    case XUnit.Pixel:
                        result[i] = i;
                        break;
                    case XUnit.Meters:
                        result[i] = nm * 1e-9;
                        break;
                    case XUnit.Wavenumber:
                        result[i] = 1e7 / nm;
                        break;
                    case XUnit.Ramanshift:
                        result[i] = laser - 1e7 / nm;
                        break;
                    default:
                        result[i] = nm;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Linear interpolation of y(x) at t; outside x the nearer end value.
        /// </summary>
        private static double Interpolate(double[] x, double[] y, double t)
        {
            for (int i = 1; i < x.Length; i++)
            {
                if ((t - x[i - 1]) * (t - x[i]) <= 0 && x[i] != x[i - 1])
                {
                    return y[i - 1] + (y[i] - y[i - 1]) * (t - x[i - 1]) / (x[i] - x[i - 1]);
                }
            }
            return Math.Abs(t - x[0]) < Math.Abs(t - x[x.Length - 1]) ? y[0] : y[y.Length - 1];
        }
    }
}
