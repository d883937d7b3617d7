/*
 * Builds dark, reference and sample spectra of known shape on one 256-point grid, writes model
 * files into a per-test temporary directory, runs each predictor wrapper and checks its result
 * against a value computed from the same known absorbance. Each wrapper and prediction the tests
 * create is added to a list. Dispose releases that list first, then the plugin manager that
 * created the predictors, then the directory. The Spectra helper returns dark, reference, sample
 * and dark-for-reference in the order Predict passes them on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Garnotix.PSS.Common;
using PSSPluginsWrappers;
using Xunit;

namespace PasSpectrometerLibrary.Tests
{
    /// <summary>
    /// The predictors at the wrappers, as the controller calls them behind its licence gate, over
    /// the chemometric-engine stand-ins.
    /// </summary>
    public class PredictorTests : IDisposable
    {
        /// <summary>
        /// Two calibrations in one series. The test selects "Protein", so offset 1.5, slope 4 and
        /// band 1150–1250 nm give the expected value. "Moisture" has a different offset, slope and
        /// band, so picking the wrong entry would change the result.
        /// </summary>
        private const string Model =
            "<Cpf><Series Name=\"Wheat\"><Calibrations>" +
            "<Calibration Name=\"Protein\" Method=\"Wheat\" Offset=\"1.5\" Slope=\"4\" WavelengthMin=\"1150\" WavelengthMax=\"1250\"/>" +
            "<Calibration Name=\"Moisture\" Method=\"Barley\" Offset=\"-0.5\" Slope=\"2\" WavelengthMin=\"1400\" WavelengthMax=\"1600\"/>" +
            "</Calibrations></Series></Cpf>";

        /// <summary>
        /// Offset 1 plus two components, each a slope times the mean absorbance over its band,
        /// which gives 1 + 2·mean(1150–1250) − 3·mean(1400–1600). The password must equal the one
        /// passed to SetParameters.
        /// </summary>
        private const string OlupModel =
            "<OlupModel Name=\"Fat\" Password=\"secret\" Offset=\"1\">" +
            "<Component Slope=\"2\" WavelengthMin=\"1150\" WavelengthMax=\"1250\"/>" +
            "<Component Slope=\"-3\" WavelengthMin=\"1400\" WavelengthMax=\"1600\"/>" +
            "</OlupModel>";

        /// <summary>
        /// 256 points from 850 to 1650 nm.
        /// </summary>
        private static readonly double[] X = Enumerable.Range(0, 256).Select(i => 850 + 800.0 * i / 255).ToArray();

        /// <summary>
        /// Gaussian lamp of 30000 counts at 1250 nm with a 500 nm width. At either end of the grid
        /// it is 30000·e^(−0.64) ≈ 15800, so reference and sample stay well above the 1000-count
        /// dark everywhere.
        /// </summary>
        private static readonly double[] Lamp = X.Select(l => 30000 * Math.Exp(-Square((l - 1250) / 500))).ToArray();

        /// <summary>
        /// A known absorbance: a base line with a band at 1200 nm.
        /// </summary>
        private static readonly double[] A = X.Select(l => 0.2 + 0.5 * Math.Exp(-Square((l - 1200) / 50)) + 0.1 * l / 1650).ToArray();

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own directory under a
        /// fresh GUID. Two tests writing "model.cpf" cannot meet.
        /// </summary>
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "PredictorTests_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Everything passed through Keep. Dispose releases it before the manager.
        /// </summary>
        private readonly List<IDisposable> m_disposables = new List<IDisposable>();

        private readonly PluginManagerWrapper m_manager = new PluginManagerWrapper();

        public PredictorTests()
        {
            Directory.CreateDirectory(m_directory);
        }

        public void Dispose()
        {
            // Wrappers go before the manager that created them. The recursive delete then removes
            // every model file written.
            m_disposables.ForEach(d => d.Dispose());
            m_manager.Dispose();
            Directory.Delete(m_directory, true);
        }

        private static double Square(double v)
        {
            return v * v;
        }

        private static double[] Fill(double value)
        {
            // A flat spectrum as long as X, whatever the value.
            return X.Select(l => value).ToArray();
        }

        private T Keep<T>(T disposable) where T : IDisposable
        {
            m_disposables.Add(disposable);
            return disposable;
        }

        private unsafe PSSSpectrumWrapper Build(double[] y)
        {
            // Every spectrum goes through Keep, so the native spectrum it wraps is released at
            // Dispose.
            return Keep(new PSSSpectrumWrapper(Spectrum.Create(X, y, XUnit.Nanometers, YUnit.Counts, 0.01, 1, DateTime.UtcNow.ToFileTimeUtc(), 25, new SpectrumInfo())));
        }

        /// <summary>
        /// Dark D, reference D_R + lamp and a sample with the light through the given transmission:
        /// D + T·lamp with dark correction, T·reference without.
        /// </summary>
        private PSSSpectrumWrapper[] Spectra(double[] transmission, bool darkCorrected, double darkForReference)
        {
            // The reference carries its own dark level. With darkForReference 800 and lamp 20000
            // it reads 20800, and subtracting the 800 dark leaves the lamp.
            double[] reference = Lamp.Select(v => v + darkForReference).ToArray();
            // Example at transmission 0.5, lamp 20000 and reference dark 1000. Dark-corrected, the
            // sample is 1000 + 10000 = 11000, and (11000−1000)/(21000−1000) = 0.5. Without
            // correction, the sample is 0.5·21000 = 10500, and 10500/21000 = 0.5.
            double[] sample = X.Select((l, i) => darkCorrected ? 1000 + transmission[i] * Lamp[i] : transmission[i] * reference[i]).ToArray();
            // The dark is a flat 1000 counts. When the reference dark equals it, the fourth slot
            // is null, so no separate dark-for-reference is passed.
            return new[] { Build(Fill(1000)), Build(reference), Build(sample), darkForReference == 1000 ? null : Build(Fill(darkForReference)) };
        }

        private PSSPredictionWrapper Predict(PredictorWrapper predictor, PSSSpectrumWrapper[] spectra)
        {
            // Arguments go by position: dark, reference, sample, then the possibly null
            // dark-for-reference.
            return Keep(predictor.Predict(spectra[0], spectra[1], spectra[2], spectra[3]));
        }

        private static double BandMean(double min, double max)
        {
            // Plain mean of A over grid points inside [min, max] inclusive. The grid steps 800/255
            // ≈ 3.14 nm, so 1150–1250 takes indices 96 to 127, which is 32 points.
            return Enumerable.Range(0, X.Length).Where(i => X[i] >= min && X[i] <= max).Average(i => A[i]);
        }

        private string Write(string name, string text)
        {
            string fileName = Path.Combine(m_directory, name);
            File.WriteAllText(fileName, text);
            return fileName;
        }

        [Theory]
        [InlineData(false, 1000)]
        [InlineData(true, 1000)]
        [InlineData(true, 800)]
        public void SlQuantPredictionIsOffsetPlusSlopeTimesTheBandMeanAbsorbance(bool darkCorrected, double darkForReference)
        {
            // Kept so the native predictor is released at Dispose.
            PredictorWrapperSlQuanPredict predictor = Keep(m_manager.CreatePredictorSlQuanPredict());
            predictor.SetParameters("Protein", Write("model.cpf", Model), darkCorrected);

            // Transmission 10^−a, so the predictor should recover absorbance a at every point for
            // all three dark setups.
            PSSPredictionWrapper prediction = Predict(predictor, Spectra(A.Select(a => Math.Pow(10, -a)).ToArray(), darkCorrected, darkForReference));

            // Compared to nine decimal places, with BandMean computed from the same A the spectra
            // were built from.
            Assert.Equal(1.5 + 4 * BandMean(1150, 1250), prediction.PredictionResult, 9);
            Assert.Equal(YUnit.Absorbance, prediction.Spectrum.YUnit);
            // The returned spectrum must equal A point by point within a relative 1e-9.
            SpectrometerControllerTests.Close(A, prediction.Spectrum.SpectrumPoints.Select(p => p.Spectrum));
        }

        [Fact]
        public void LayerThicknessFindsTheFringesWithinTheDftStepAndNaNWithoutThem()
        {
            const double index = 1.5;
            const double thickness = 20;
            PredictorWrapperLayerThickness predictor = Keep(m_manager.CreatePredictorLayerThickness());
            predictor.SetParameters(index, 10, -1, 0.4, true);

            // Fringes cos(4π·n·d·ν), d in cm and ν = 1e7/λ in 1/cm.
            double[] fringes = X.Select(l => 0.4 + 0.1 * Math.Cos(4 * Math.PI * index * thickness * 1e-4 * 1e7 / l)).ToArray();
            PSSPredictionWrapper prediction = Predict(predictor, Spectra(fringes, true, 1000));

            // One step of the Fourier search is 1/(2n·Δν), scaled from cm to µm by 1e4. Δν =
            // 1e7/850 − 1e7/1650 ≈ 5704 cm⁻¹, so the step is 1e4/(3·5704) ≈ 0.58 µm and the result
            // must lie within 20 ± 0.58.
            double step = 1e4 / (2 * index * (1e7 / 850 - 1e7 / 1650));
            Assert.InRange(prediction.PredictionResult, thickness - step, thickness + step);
            Assert.Equal(YUnit.Reflectance, prediction.Spectrum.YUnit);

            // A flat transmission has no fringes, so the thickness comes back as NaN.
            Assert.True(double.IsNaN(Predict(predictor, Spectra(Fill(0.4), true, 1000)).PredictionResult));
        }

        [Fact]
        public void OlupPredictsFromTheComponentsOfItsModel()
        {
            string model = Write("model.xml", OlupModel);

            PredictorWrapperOlupPredict predictor = Keep(m_manager.CreatePredictorOlup());
            // The wavelength range 1650 to 850 spans the whole grid. The password matches the
            // model's attribute.
            predictor.SetParameters(model, true, default(PredictorOlupResultLevel), default(PredictorOlupOutlierDetection), default(PredictorOlupPretreatments), 2, XUnit.Nanometers, YUnit.Absorbance, default(PredictorOlupSigned), 1650, 850, "secret");
            PSSPredictionWrapper prediction = Predict(predictor, Spectra(A.Select(a => Math.Pow(10, -a)).ToArray(), true, 1000));

            Assert.Equal(1 + 2 * BandMean(1150, 1250) - 3 * BandMean(1400, 1600), prediction.PredictionResult, 9);
        }

        [Fact]
        public void SimcaQRefusesPredictionsForWantOfItsLicenceFile()
        {
            string project = Write("project.usp", "<Project/>");

            PredictorWrapperSimcaQPredict predictor = Keep(m_manager.CreatePredictorSimcaQ());
            predictor.SetParameters("M1", project, true, XUnit.Nanometers, YUnit.Absorbance, 1650, 850, "password", "oem password");
            // No licence file for this predictor exists in the test setup, so Predict throws a
            // LicenseException.
            Assert.Throws<LicenseException>(() => Predict(predictor, Spectra(Fill(0.5), true, 1000)));
        }
    }
}
