using System;
using System.Collections.ObjectModel;
using System.Linq;
using Garnotix.PSS.Common;
using PSSPluginsWrappers;
using Xunit;

namespace PasSpectrometerLibrary.Tests
{
    /// <summary>
    /// The spectrum arithmetic and x-unit conversion of the native stand-in, through
    /// PSSSpectrumWrapper as the controller calls it.
    /// </summary>
    public class SpectrumOperationsTests
    {
        private static readonly double[] Sample = { 100, 200, 400 };
        private static readonly double[] Reference = { 200, 400, 400 };

        /// <summary>
        /// A raw spectrum as the device gives it: x in nanometres from the pixel polynomial.
        /// </summary>
        private static unsafe PSSSpectrumWrapper Raw(double[] y, double c1 = 900, double c2 = 2, double c3 = 0.01, double laser = 0, YUnit unit = YUnit.Counts)
        {
            double[] x = Enumerable.Range(0, y.Length).Select(i => c1 + c2 * i + c3 * i * i).ToArray();
            SpectrumInfo info = new SpectrumInfo
            {
                Properties = new SpectrometerProperties(c1, c2, c3, null, null),
                Description = new SpectrometerDescription(16, "P1", "D1", "C1", "1.0", "S1", "Test", 900, 1700, laser)
            };
            return new PSSSpectrumWrapper(Spectrum.Create(x, y, XUnit.Nanometers, unit, 0.5, 1, DateTime.UtcNow.ToFileTimeUtc(), 25, info));
        }

        private static double[] X(PSSSpectrumWrapper spectrum)
        {
            return spectrum.SpectrumPoints.Select(p => p.XPos).ToArray();
        }

        private static double[] Y(PSSSpectrumWrapper spectrum)
        {
            return spectrum.SpectrumPoints.Select(p => p.Spectrum).ToArray();
        }

        private static void AssertClose(double[] expected, double[] actual, double tolerance = 1e-9)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.True(Math.Abs(expected[i] - actual[i]) <= tolerance * Math.Max(1, Math.Abs(expected[i])), $"point {i}: expected {expected[i]}, got {actual[i]}");
            }
        }

        /// <summary>
        /// Checks a derived spectrum and disposes it: values, unit, the x of its source and its
        /// name appended to the operations.
        /// </summary>
        private static void AssertResult(PSSSpectrumWrapper source, PSSSpectrumWrapper result, double[] y, YUnit unit, string operation)
        {
            using (result)
            {
                AssertClose(y, Y(result));
                Assert.Equal(unit, result.YUnit);
                Assert.Equal(X(source), X(result));
                Assert.Equal(operation, result.SpectrumOperation.Last());
                Assert.Equal(0.5, result.IntegrationTime);
            }
        }

        [Fact]
        public void OperationsOnOneSpectrumGiveTheirValuesAndUnits()
        {
            using (PSSSpectrumWrapper sample = Raw(Sample))
            using (PSSSpectrumWrapper dark = Raw(new double[] { 10, 20, 30 }))
            {
                AssertResult(sample, sample.Subtract(dark), new double[] { 90, 180, 370 }, YUnit.Counts, "Subtract");
                AssertResult(sample, sample.CountsPerSecond(), new double[] { 200, 400, 800 }, YUnit.CountsPerSecond, "CountsPerSecond");
                AssertResult(sample, sample.PercentOfMaximum(), Sample.Select(v => 100 * v / 65535).ToArray(), YUnit.PercentOfMaximum, "PercentOfMaximum");
                AssertResult(sample, sample.WithY(YUnit.Absorbance, new Collection<double> { 1, 2, 3 }), new double[] { 1, 2, 3 }, YUnit.Absorbance, "WithY");
                Assert.Equal(Sample, Y(sample));

                Assert.True(PSSSpectrumWrapper.IsCompatible(0.5, sample));
                Assert.False(PSSSpectrumWrapper.IsCompatible(0.25, sample));
            }
        }

        [Fact]
        public void OperationsAgainstAReferenceGiveTheirValuesAndUnits()
        {
            using (PSSSpectrumWrapper sample = Raw(Sample))
            using (PSSSpectrumWrapper reference = Raw(Reference))
            {
                AssertResult(sample, sample.Transmittance(reference), new double[] { 0.5, 0.5, 1 }, YUnit.Transmittance, "Transmittance");
                AssertResult(sample, sample.Absorbance(reference), new double[] { Math.Log10(2), Math.Log10(2), 0 }, YUnit.Absorbance, "Absorbance");
                AssertResult(sample, sample.KubelkaMunk(reference), new double[] { 0.25, 0.25, 0 }, YUnit.KubelkaMunk, "KubelkaMunk");

                // Reflectance and absorbance turn back into the raw counts.
                using (PSSSpectrumWrapper reflectance = sample.Reflectance(reference))
                using (PSSSpectrumWrapper absorbance = sample.Absorbance(reference))
                {
                    AssertResult(sample, sample.Reflectance(reference), new double[] { 0.5, 0.5, 1 }, YUnit.Reflectance, "Reflectance");
                    AssertResult(sample, reflectance.RawFromReflectance(reference), Sample, YUnit.Counts, "RawFromReflectance");
                    AssertResult(sample, absorbance.RawFromAbsorbance(reference), Sample, YUnit.Counts, "RawFromAbsorbance");
                }

                double expected = (100 * 200 + 200 * 400 + 400 * 400) / Math.Sqrt((100 * 100 + 200 * 200 + 400 * 400) * (200.0 * 200 + 400 * 400 + 400 * 400));
                Assert.Equal(expected, PSSSpectrumWrapper.Cosines(sample, reference), 12);
                Assert.Equal(1, PSSSpectrumWrapper.Cosines(sample, sample), 12);
            }
        }

        [Fact]
        public void SpectraOfDifferentLengthsAreRefused()
        {
            using (PSSSpectrumWrapper sample = Raw(Sample))
            using (PSSSpectrumWrapper shorter = Raw(new double[] { 1, 2 }))
            {
                Assert.Throws<ArgumentException>(() => sample.Subtract(shorter));
                Assert.Throws<ArgumentException>(() => sample.Absorbance(shorter));
                Assert.Throws<ArgumentException>(() => PSSSpectrumWrapper.Cosines(sample, shorter));
                Assert.Throws<ArgumentException>(() => sample.WithY(YUnit.Counts, new Collection<double> { 1, 2 }));
            }
        }

        [Fact]
        public void XUnitsConvertThroughNanometres()
        {
            double[] nm = { 900, 902.01, 904.04, 906.09 };
            using (PSSSpectrumWrapper raw = Raw(new double[] { 1, 2, 3, 4 }, laser: 785))
            using (PSSSpectrumWrapper pixel = raw.WithXUnit(XUnit.Pixel, null))
            using (PSSSpectrumWrapper meters = raw.WithXUnit(XUnit.Meters, new SuperSamplingParameters()))
            using (PSSSpectrumWrapper wavenumber = meters.WithXUnit(XUnit.Wavenumber, null))
            using (PSSSpectrumWrapper nanometers = pixel.WithXUnit(XUnit.Nanometers, null))
            using (PSSSpectrumWrapper raman = wavenumber.WithXUnit(XUnit.Ramanshift, null))
            {
                Assert.Equal(XUnit.Pixel, pixel.XUnit);
                Assert.Equal(new double[] { 0, 1, 2, 3 }, X(pixel));
                Assert.Equal(XUnit.Meters, meters.XUnit);
                AssertClose(nm.Select(v => v * 1e-9).ToArray(), X(meters));
                Assert.Equal(XUnit.Wavenumber, wavenumber.XUnit);
                AssertClose(nm.Select(v => 1e7 / v).ToArray(), X(wavenumber));
                // Pixel back to nanometres goes through the spectrometer properties.
                Assert.Equal(XUnit.Nanometers, nanometers.XUnit);
                AssertClose(nm, X(nanometers));
                Assert.Equal(XUnit.Ramanshift, raman.XUnit);
                AssertClose(nm.Select(v => 1e7 / 785 - 1e7 / v).ToArray(), X(raman));
                Assert.Equal(Y(raw), Y(raman));
            }

            using (PSSSpectrumWrapper noLaser = Raw(new double[] { 1, 2, 3, 4 }))
            {
                Assert.Throws<ArgumentException>(() => noLaser.WithXUnit(XUnit.Ramanshift, null));
            }
        }

        [Fact]
        public void NewSpectrometerPropertiesRecomputeTheWavelengths()
        {
            SpectrometerProperties properties = new SpectrometerProperties(1000, 5, 0.5, null, null);
            using (PSSSpectrumWrapper raw = Raw(new double[] { 1, 2, 3 }))
            using (PSSSpectrumWrapper wavenumber = raw.WithXUnit(XUnit.Wavenumber, null))
            using (PSSSpectrumWrapper recomputed = wavenumber.WithSpectrometerProperties(properties))
            {
                Assert.Equal(XUnit.Nanometers, recomputed.XUnit);
                AssertClose(new double[] { 1000, 1005.5, 1012 }, X(recomputed));
                Assert.Same(properties, recomputed.SpectrumSpectrometerProperties);
            }
        }

        [Fact]
        public void ResamplingInterpolatesOntoTheSuperSamplingGrid()
        {
            // Four pixels at 900, 1000, 1100, 1200 nm with y rising 10 per 100 nm.
            using (PSSSpectrumWrapper raw = Raw(new double[] { 0, 10, 20, 30 }, c1: 900, c2: 100, c3: 0))
            using (PSSSpectrumWrapper pixel = raw.WithXUnit(XUnit.Pixel, null))
            {
                SuperSamplingParameters parameters = new SuperSamplingParameters(10, 7, 256, 4, true, 1200e-9, 900e-9, XUnit.Nanometers);
                using (PSSSpectrumWrapper resampled = pixel.WithXUnit(XUnit.Pixel, parameters))
                {
                    Assert.Equal(XUnit.Nanometers, resampled.XUnit);
                    AssertClose(new double[] { 900, 950, 1000, 1050, 1100, 1150, 1200 }, X(resampled));
                    AssertClose(new double[] { 0, 5, 10, 15, 20, 25, 30 }, Y(resampled));
                    Assert.Same(parameters, resampled.SpectrumResamplingParameters);
                }

                parameters.XUnit = XUnit.Wavenumber;
                parameters.DestinationCount = 3;
                using (PSSSpectrumWrapper resampled = raw.WithXUnit(XUnit.Nanometers, parameters))
                {
                    Assert.Equal(XUnit.Wavenumber, resampled.XUnit);
                    AssertClose(new double[] { 1e7 / 900, 1e7 / 1050, 1e7 / 1200 }, X(resampled));
                    AssertClose(new double[] { 0, 15, 30 }, Y(resampled));
                }
            }
        }
    }
}
