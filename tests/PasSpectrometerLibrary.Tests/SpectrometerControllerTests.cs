using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PasSpectrometerLibraryAutomaticIntegrationTime;
using PasSpectrometerLibrarySpectrometerController;
using PasSpectrometerLibraryTypes;
using PSSPluginsWrappers;
using Xunit;

namespace PasSpectrometerLibrary.Tests
{
    /// <summary>
    /// The controller singleton is static: tests that use it run in this collection, alone.
    /// </summary>
    [CollectionDefinition("SpectrometerController", DisableParallelization = true)]
    public class SpectrometerControllerCollection
    {
    }

    [Collection("SpectrometerController")]
    public sealed class SpectrometerControllerTests : IDisposable
    {
        /// <summary>
        /// Plugins and Simulation.xml are loaded from the test output directory.
        /// </summary>
        private static readonly string m_directory = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// 10 ms, the integration time most measurements use. Several checks use twice it for a
        /// second, incompatible time.
        /// </summary>
        private const double m_time = 0.01;

        public void Dispose()
        {
            // Replaces the singleton: the test of initialization shows a new instance after this
            // call.
            SpectrometerController.Deinitialize();
        }

        #region Helpers

        private static SpectrometerController Open(SpectrometerPluginType type, params HeadParametersChannel[] heads)
        {
            SpectrometerController controller = SpectrometerController.SpectrometerControllerSingleton;
            controller.PluginsDirectory = m_directory;
            // The simulation takes its configuration file where the other types take an address,
            // with port 5000.
            controller.Initialize(type == SpectrometerPluginType.Simulation ? Path.Combine(m_directory, "Simulation.xml") : "127.0.0.1", 5000, type, heads);
            return controller;
        }

        private static double[] Values(Spectrum spectrum)
        {
            return spectrum.Points.Select(el => el.Spectrum).ToArray();
        }

        private static double[] Values(SpectrometerController controller, Guid id)
        {
            return Values(controller.GetSpectrum(id));
        }

        private static double[] Minus(double[] x, double[] y)
        {
            return x.Zip(y, (a, b) => a - b).ToArray();
        }

        /// <summary>
        /// The tolerance is relative to max(1, |expected|), so values below 1 get an absolute
        /// tolerance. At relative 1e-9, an expected 50000 allows 5e-5 and an expected 0.3 allows
        /// 1e-9. NaN matches only NaN, and the lengths must agree.
        /// </summary>
        internal static void Close(IEnumerable<double> expected, IEnumerable<double> actual, double relative = 1e-9)
        {
            double[] e = expected.ToArray();
            double[] a = actual.ToArray();
            Assert.Equal(e.Length, a.Length);
            for (int i = 0; i < e.Length; i++)
            {
                bool close = (double.IsNaN(e[i]) && double.IsNaN(a[i])) || Math.Abs(e[i] - a[i]) <= relative * Math.Max(1, Math.Abs(e[i]));
                Assert.True(close, string.Format("point {0}: expected {1}, got {2}", i, e[i], a[i]));
            }
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // Polls up to 500 times at 10 ms, about five seconds, then asserts once more so a
            // condition that never holds fails the test.
            for (int i = 0; i < 500 && !condition(); i++)
            {
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Matches the getter of the non-public Spectrometer property, so it can be bound as an
        /// open delegate that returns the native pointer directly.
        /// </summary>
        private unsafe delegate Garnotix.PSS.Common.SpectrometerBase* NativeSpectrometer(SpectrometerWrapperBase wrapper);

        /// <summary>
        /// The simulated device behind the controller's spectrometer, to see what reached it.
        /// </summary>
        private static unsafe Garnotix.PSS.Common.SimulatedDevice Device(SpectrometerController controller)
        {
            // Reads the private field m_spectrometer by name. A rename of that field breaks every
            // test that uses Device.
            object wrapper = typeof(SpectrometerController).GetField("m_spectrometer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
            MethodInfo getter = typeof(SpectrometerWrapperBase).GetProperty("Spectrometer", BindingFlags.NonPublic | BindingFlags.Instance).GetGetMethod(true);
            // With no target, CreateDelegate binds the instance getter openly, taking the wrapper
            // as its first argument.
            return ((NativeSpectrometer)Delegate.CreateDelegate(typeof(NativeSpectrometer), getter))((SpectrometerWrapperBase)wrapper)->Device;
        }

        /// <summary>
        /// Expected values from dark-corrected sample and reference counts. Absorbance of s = 5000
        /// over r = 50000 is 1. Kubelka-Munk at s/r = 0.5 is 0.25/1 = 0.25. Percent of maximum
        /// takes 65535 as full scale. Any other type, Transmission among them, is the plain ratio
        /// s/r.
        /// </summary>
        private static IEnumerable<double> Expected(MeasurementTypeSample type, double[] sample, double[] reference, double time)
        {
            switch (type)
            {
                case MeasurementTypeSample.IntensityCounts:
                    return sample;
                case MeasurementTypeSample.IntensityCountsPerSecond:
                    return sample.Select(el => el / time);
                case MeasurementTypeSample.PercentOfMaximum:
                    return sample.Select(el => 100 * el / 65535);
                case MeasurementTypeSample.Absorbance:
                    return sample.Zip(reference, (s, r) => -Math.Log10(s / r));
                case MeasurementTypeSample.KubelkaMunk:
                    return sample.Zip(reference, (s, r) => (1 - s / r) * (1 - s / r) / (2 * s / r));
                default:
                    return sample.Zip(reference, (s, r) => s / r);
            }
        }

        #endregion

        [Fact]
        public void InitializeByArrayOrDictionaryDeinitializeAndAFailedInitialization()
        {
            SpectrometerController controller = SpectrometerController.SpectrometerControllerSingleton;
            controller.PluginsDirectory = m_directory;
            HeadParameters head = new HeadParameters(HeadType.HB01, 0.01, 1, 0, 1);

            // Two heads on channel 0 are refused with ArgumentException, and the controller stays
            // not ready.
            Assert.Throws<ArgumentException>(() => controller.Initialize("127.0.0.1", 5000, SpectrometerPluginType.PSS, new[] { new HeadParametersChannel(head, 0), new HeadParametersChannel(head, 0) }));
            Assert.False(controller.IsReady);

            controller.Initialize("127.0.0.1", 5000, SpectrometerPluginType.PSS, new[] { new HeadParametersChannel(head, 0) });
            Assert.True(controller.IsReady);
            Guid session = controller.SessionId;
            Assert.NotEqual(Guid.Empty, session);

            // Initialising again without deinitialising switches to PSS2 and starts a new session.
            // The dictionary form is keyed by channel, so the head sits on channel 2.
            controller.Initialize("127.0.0.1", 5000, SpectrometerPluginType.PSS2, new Dictionary<int, HeadParameters> { { 2, head } });
            Assert.True(controller.IsReady);
            Assert.Equal(SpectrometerPluginType.PSS2, controller.SpectrometerPluginType);
            Assert.NotEqual(session, controller.SessionId);
            Assert.NotNull(controller.GetHeadDescription(2));

            // Resets this instance but keeps it; only the static Deinitialize swaps the singleton.
            controller.DeinitializeController();
            Assert.False(controller.IsReady);
            Assert.Equal(Guid.Empty, controller.SessionId);

            SpectrometerController.Deinitialize();
            SpectrometerController fresh = SpectrometerController.SpectrometerControllerSingleton;
            Assert.NotSame(controller, fresh);
            Assert.False(fresh.IsReady);

            fresh.PluginsDirectory = m_directory;
            // A missing simulation file raises an IOException or a subclass, and the failed call
            // leaves no session and no ready state.
            Assert.ThrowsAny<IOException>(() => fresh.Initialize(Path.Combine(m_directory, "missing.xml"), 0, SpectrometerPluginType.Simulation, new HeadParametersChannel[0]));
            Assert.False(fresh.IsReady);
            Assert.Equal(Guid.Empty, fresh.SessionId);
        }

        [Fact]
        public void BackgroundTaskStopsAtItsNextCheckOnASecondCallOrKillTaskAndRunsTheStopDelegateOnce()
        {
            SpectrometerController controller = Open(SpectrometerPluginType.Simulation);
            int stops = 0;
            int checks = 0;
            // The loop has no exit of its own, so the thread ends only when CheckStopRequest stops
            // it.
            ThreadStart loop = () =>
            {
                while (true)
                {
                    Interlocked.Increment(ref checks);
                    controller.CheckStopRequest(TimeSpan.FromMilliseconds(5));
                }
            };

            controller.InvokeInSeparateThread(loop, () => stops++);
            Assert.True(controller.IsBusy);
            WaitUntil(() => checks > 0);

            // A call while busy stops the running task and does not start its own: the count ends
            // at 1, not 101, so only the first stop delegate ran.
            controller.InvokeInSeparateThread(() => { }, () => stops += 100);
            WaitUntil(() => !controller.IsBusy);
            Assert.Equal(1, stops);

            // With nothing running, KillTask runs no stop delegate again.
            controller.KillTask();
            Assert.Equal(1, stops);

            controller.InvokeInSeparateThread(loop, () => stops++);
            Assert.True(controller.IsBusy);
            // KillTask stops the running loop. The second KillTask after it is idle leaves the
            // count at 2.
            controller.KillTask();
            WaitUntil(() => !controller.IsBusy);
            controller.KillTask();
            Assert.Equal(2, stops);
        }

        [Fact]
        public void DarkReferenceAndSampleSpectraForEveryMeasurementType()
        {
            SpectrometerController controller = Open(SpectrometerPluginType.Simulation);

            Spectrum dark = controller.GetDarkSpectrum(0, m_time, 2, MeasurementTypeDark.IntensityCounts, XUnit.Nanometers, null);
            Assert.True(controller.IsDarkReady(0) && controller.IsDarkCompatible(0, m_time));
            // Readiness and compatibility are kept per channel and per integration time. Channel 1
            // has no dark, and no reference has been taken yet.
            Assert.False(controller.IsDarkCompatible(0, 2 * m_time) || controller.IsDarkReady(1) || controller.IsReferenceReady(0));
            double[] d = Values(controller, controller.GetRawDark(0));
            Assert.Equal(d, Values(dark));
            Assert.Equal(d.Max(), dark.RawMaximum);

            Spectrum reference = controller.GetReferenceSpectrum(0, m_time, 1, true, MeasurementTypeReference.IntensityCounts, XUnit.Nanometers, null);
            Assert.True(controller.IsReferenceReady(0) && controller.IsReferenceCompatible(0, m_time));
            double[] r = Values(controller, reference.RawID);
            Assert.Equal(r, Values(controller, controller.GetRawReference(0)));
            // The processed reference is the raw reference minus the raw dark of the same channel.
            Close(Minus(r, d), Values(reference));
            Assert.Equal(m_time, controller.GetSpectrumIntegrationTime(reference.RawID));

            // Every sample type is checked against the raw sample and raw reference, each minus
            // the same dark.
            foreach (MeasurementTypeSample type in Enum.GetValues(typeof(MeasurementTypeSample)))
            {
                Spectrum sample = controller.GetSampleSpectrum(0, m_time, 1, true, type, XUnit.Nanometers, null, null);
                Close(Expected(type, Minus(Values(controller, sample.RawID), d), Minus(r, d), m_time), Values(sample));

                if (type == MeasurementTypeSample.Transmission)
                {
                    // The simulated sample absorbs half the light at 1200 nm.
                    SpectrumData centre = sample.Points.OrderBy(el => Math.Abs(el.XPos - 1200)).First();
                    // A band of 0.45–0.55 around half absorption allows for the simulated noise.
                    Assert.InRange(centre.Spectrum, 0.45, 0.55);
                }
            }

            // With the dark flag false, the returned reference equals its raw spectrum.
            Spectrum auto = controller.GetReferenceSpectrumAuto(0, m_time, 1, false, MeasurementTypeReference.IntensityCounts, XUnit.Nanometers, null);
            Assert.Equal(Values(controller, auto.RawID), Values(auto));
            r = Values(controller, controller.GetRawReference(0));

            // The extra true stores this 20 ms dark as the dark-for-reference. The 10 ms ordinary
            // dark remains compatible alongside it.
            Spectrum darkForReference = controller.GetDarkSpectrum(0, 2 * m_time, 1, MeasurementTypeDark.IntensityCounts, XUnit.Nanometers, null, true);
            Assert.True(controller.IsDarkForReferenceReady(0) && controller.IsDarkForReferenceCompatible(0, 2 * m_time));
            Assert.True(controller.IsDarkCompatible(0, m_time));
            double[] dr = Values(controller, controller.GetRawDarkForReference(0));
            Assert.Equal(dr, Values(darkForReference));

            Spectrum longReference = controller.GetReferenceSpectrum(0, 2 * m_time, 1, true, MeasurementTypeReference.IntensityCounts, XUnit.Nanometers, null, true);
            double[] lr = Values(controller, longReference.RawID);
            // The long reference is corrected with the dark-for-reference, not the ordinary dark.
            Close(Minus(lr, dr), Values(longReference));
            Assert.Equal(2 * m_time, controller.GetSpectrumIntegrationTime(longReference.RawID));

            Spectrum various = controller.GetSampleSpectrum(0, m_time, 1, true, MeasurementTypeSample.Transmission, XUnit.Nanometers, null, null, true);
            // A 10 ms sample against the 20 ms reference: the reference is halved to the sample's
            // time. For example, 40000 counts over 20 ms become 20000 for 10 ms.
            Close(Expected(MeasurementTypeSample.Transmission, Minus(Values(controller, various.RawID), d), Minus(lr, dr).Select(el => el / 2).ToArray(), m_time), Values(various));

            controller.ClearReference(0);
            Assert.False(controller.IsReferenceReady(0));
            Assert.Equal(Guid.Empty, controller.GetRawReference(0));

            // Removing a spectrum makes its ID unknown, so GetSpectrum returns null for it.
            Assert.True(controller.HasSpectrum(various.ID));
            controller.RemoveSpectrum(various.ID);
            Assert.False(controller.HasSpectrum(various.ID));
            Assert.Null(controller.GetSpectrum(various.ID));
        }

        [Fact]
        public void ABlockOfSpectraIsReadFromTheBufferUntilNullAndTheDeviceReportsItsLimits()
        {
            SpectrometerController controller = SpectrometerController.SpectrometerControllerSingleton;
            // Before initialization, the period is null and the temperature NaN.
            Assert.Null(controller.GetMinimalMeasurementPeriod(m_time, 1));
            Assert.True(double.IsNaN(controller.SensorTemperature));

            controller = Open(SpectrometerPluginType.Simulation);
            controller.GetDarkSpectrum(0, m_time, 1, MeasurementTypeDark.IntensityCounts, XUnit.Pixel, null);

            // Starts acquisition of a block of three spectra. The loop reads until GetSpectrum
            // returns null.
            controller.StartAcquisition(m_time, false, false, 1, 3, 0);
            List<Spectrum> block = new List<Spectrum>();
            Spectrum spectrum;
            while ((spectrum = controller.GetSpectrum(0, true, false, MeasurementTypeSample.IntensityCounts, XUnit.Pixel, null, null)) != null)
            {
                block.Add(spectrum);
            }
            controller.StopAcquisition(true);

            Assert.Equal(3, block.Count);
            // With XUnit.Pixel the x positions are the pixel indices 0 to 255.
            Assert.Equal(Enumerable.Range(0, 256).Select(el => (double)el), block[0].Points.Select(el => el.XPos));
            // The last spectrum of the block reports none left in the device.
            Assert.Equal(0, block[2].AvailableSpectraInSpectrometer);
            Assert.True(block[0].Timestamp < block[2].Timestamp);

            // The minimal period is the integration time plus the 1 ms readout.
            Assert.Equal(m_time + 0.001, controller.GetMinimalMeasurementPeriod(m_time, 1).Value, 9);
            Assert.Equal(0.001, controller.SensorReadoutTime.Value, 9);
            Assert.Equal(0.00001, controller.MinimalIntegrationTime, 9);
            Assert.Equal(10, controller.MaximalIntegrationTime, 9);
            Assert.Equal(25, controller.SensorTemperature, 9);
            Assert.Equal(850, controller.SpectrometerDescription.WavelengthMin, 9);
            Assert.Equal(1650, controller.SpectrometerDescription.WavelengthMax, 9);
        }

        [Fact]
        public void StoredSpectrumOperations()
        {
            SpectrometerController controller = Open(SpectrometerPluginType.Simulation);
            Spectrum dark = controller.GetDarkSpectrum(0, m_time, 1, MeasurementTypeDark.IntensityCounts, XUnit.Nanometers, null);
            Spectrum reference = controller.GetReferenceSpectrum(0, m_time, 1, false, MeasurementTypeReference.IntensityCounts, XUnit.Nanometers, null);
            Spectrum sample = controller.GetSampleSpectrum(0, m_time, 1, false, MeasurementTypeSample.IntensityCounts, XUnit.Nanometers, null, null);
            double[] d = Values(dark);
            double[] r = Values(reference);
            double[] s = Values(sample);

            foreach (MeasurementTypeSample type in new[] { MeasurementTypeSample.Absorbance, MeasurementTypeSample.Reflectance })
            {
                // Each transform followed by a restore against the same reference must give back
                // the raw counts within 1e-6.
                Guid transformed = controller.TransformSpectrum(sample.ID, reference.ID, type);
                Close(Expected(type, s, r, m_time), Values(controller, transformed));
                Close(s, Values(controller, controller.RestoreRawSpectrum(transformed, reference.ID, type)), 1e-6);
            }
            Guid perSecond = controller.TransformSpectrum(sample.ID, reference.ID, MeasurementTypeSample.IntensityCountsPerSecond);
            Close(s.Select(el => el / m_time), Values(controller, perSecond));
            // A restore from the per-second spectrum as Transmission is refused with
            // WarningException.
            Assert.Throws<WarningException>(() => controller.RestoreRawSpectrum(perSecond, reference.ID, MeasurementTypeSample.Transmission));

            Close(Minus(s, d), Values(controller, controller.SubtractSpectrum(sample.ID, dark.ID)));

            // SpectrumWithY keeps the source's x positions and y unit and takes the given values.
            Spectrum doubled = controller.GetSpectrum(controller.SpectrumWithY(sample.ID, s.Select(el => 2 * el)));
            Close(s.Select(el => 2 * el), Values(doubled));
            Assert.Equal(sample.YUnit, doubled.YUnit);
            Assert.Equal(sample.Points.Select(el => el.XPos), doubled.Points.Select(el => el.XPos));

            // Scaling does not change the angle between spectra, so a spectrum and its double have
            // cosine 1.
            Assert.Equal(1, controller.Cosines(sample.ID, doubled.ID), 9);
            double cosine = controller.Cosines(sample.ID, dark.ID);
            // The cosine is the dot product over the product of the two norms.
            Assert.Equal(s.Zip(d, (a, b) => a * b).Sum() / Math.Sqrt(s.Sum(el => el * el) * d.Sum(el => el * el)), cosine, 9);
            Assert.True(cosine < 1);

            // Properties starting at 900 with step 2 relabel x as 900 + 2i and leave the values as
            // they were.
            SpectrometerProperties shifted = new SpectrometerProperties(900, 2, 0, new Collection<double>(), new Collection<double>());
            Spectrum moved = controller.GetSpectrum(controller.SpectrumSuperSampling(sample.ID, XUnit.Nanometers, null, shifted));
            Close(sample.Points.Select((el, i) => 900 + 2.0 * i), moved.Points.Select(el => el.XPos));
            Assert.Equal(s, Values(moved));

            SuperSamplingParameters parameters = new SuperSamplingParameters(0, 101, 0, 0, false, 1.6e-6, 0.9e-6, XUnit.Nanometers);
            Spectrum resampled = controller.GetSpectrum(controller.SpectrumSuperSampling(sample.ID, XUnit.Nanometers, parameters, sample.SpectrometerProperties));
            // Resampled to 101 points, 7 nm apart, from 900 to 1600 nm.
            Close(Enumerable.Range(0, 101).Select(el => 900 + 7.0 * el), resampled.Points.Select(el => el.XPos));

            // A GUID no spectrum has. Every operation given it throws WarningException.
            Guid unknown = Guid.NewGuid();
            Assert.Throws<WarningException>(() => controller.TransformSpectrum(unknown, reference.ID, MeasurementTypeSample.Absorbance));
            Assert.Throws<WarningException>(() => controller.SubtractSpectrum(sample.ID, unknown));
            Assert.Throws<WarningException>(() => controller.SpectrumWithY(unknown, s));
            Assert.Throws<WarningException>(() => controller.Cosines(unknown, sample.ID));
            Assert.Throws<WarningException>(() => controller.RestoreRawSpectrum(sample.ID, unknown, MeasurementTypeSample.Absorbance));
            Assert.Throws<WarningException>(() => controller.SpectrumSuperSampling(unknown, XUnit.Nanometers, null, shifted));
            Assert.Throws<WarningException>(() => controller.GetSpectrumIntegrationTime(unknown));
            // A wrapper with no spectrum reports NaN as its maximum.
            Assert.True(double.IsNaN(new PSSSpectrumWrapper().MaximumValue));
        }

        [Fact]
        public void SpectraSavedAsAsciiSpcAndCpfLoadBackAndPreloadDarkAndReference()
        {
            // Own temporary directory, removed in the finally block together with the singleton.
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                SpectrometerController controller = Open(SpectrometerPluginType.Simulation);
                Spectrum dark = controller.GetDarkSpectrum(0, m_time, 1, MeasurementTypeDark.IntensityCounts, XUnit.Nanometers, null);
                Spectrum longDark = controller.GetDarkSpectrum(0, 2 * m_time, 1, MeasurementTypeDark.IntensityCounts, XUnit.Nanometers, null, true);
                Spectrum reference = controller.GetReferenceSpectrum(0, m_time, 1, false, MeasurementTypeReference.IntensityCounts, XUnit.Nanometers, null);

                string darkFile = controller.SaveSpectrumAsAscii("dark", directory, dark.ID, FileNameMode.File, false, AsciiHeaderFormat.OnlyHeader, SpectrumFormatAscii.WavelengthDotValue, AsciiDelimiter.Space, 0);
                string longDarkFile = controller.SaveSpectrumAsCpf("longDark", directory, longDark.ID, FileNameMode.File, false, 0, "series", "spectra", "sample");
                // This naming mode appends a counter and an 8-digit plus 6-digit stamp, as the
                // pattern below expects.
                string referenceFile = controller.SaveSpectrumAsSpc("reference", directory, reference.ID, FileNameMode.CounterWithTimeDateStampAppended, false, SpectrumFormatSpc.Xy, 0);
                Assert.Equal(Path.Combine(directory, "dark.txt"), darkFile);
                Assert.Equal(Path.Combine(directory, "longDark.cpf"), longDarkFile);
                Assert.Matches(@"reference_1_\d{8}_\d{6}\.spc$", referenceFile);

                // Passed by reference to LoadSpectra. Left false, so loading runs to the end.
                bool stop = false;
                foreach (Tuple<string, Spectrum> saved in new[] { Tuple.Create(darkFile, dark), Tuple.Create(longDarkFile, longDark), Tuple.Create(referenceFile, reference) })
                {
                    // Each file holds one spectrum. Values and x positions come back within 1e-6
                    // rather than 1e-9.
                    Spectrum loaded = Assert.Single(controller.LoadSpectra(saved.Item1, ref stop, AsciiDelimiter.Space));
                    Assert.Equal(saved.Item2.IntegrationTime, loaded.IntegrationTime, 9);
                    Close(saved.Item2.Points.Select(el => el.XPos), loaded.Points.Select(el => el.XPos), 1e-6);
                    Close(Values(saved.Item2), Values(loaded), 1e-6);
                }

                PreloadedDarkAndReference preload = controller.PreloadDarkAndReference(darkFile, referenceFile);
                Assert.Equal(m_time, preload.IntegrationTime, 9);
                Close(Values(dark), Values(controller, preload.DarkID), 1e-6);
                // A 20 ms dark does not match the 10 ms reference, so this preload is refused.
                Assert.Throws<WarningException>(() => controller.PreloadDarkAndReference(longDarkFile, referenceFile));
                // Without a dark file the reference still loads, and DarkID is empty.
                Assert.Equal(Guid.Empty, controller.PreloadDarkAndReference(null, referenceFile).DarkID);

                // The three-file form: a 20 ms dark for samples, plus the reference with its own
                // 10 ms dark. Swapping the two dark files is refused.
                PreloadedDarkAndReferenceVariousIntegrationTime various = controller.PreloadDarkAndReference(longDarkFile, referenceFile, darkFile);
                Assert.Equal(2 * m_time, various.IntegrationTime, 9);
                Assert.Equal(m_time, various.IntegrationTimeForReference, 9);
                Assert.Throws<WarningException>(() => controller.PreloadDarkAndReference(darkFile, referenceFile, longDarkFile));

                // Clears the stored reference, so the sample below can only use the preload.
                controller.ClearReference(0);
                Spectrum sample = controller.GetSampleSpectrum(0, m_time, 1, true, MeasurementTypeSample.Transmission, XUnit.Nanometers, null, preload);
                double[] pd = Values(controller, preload.DarkID);
                Close(Expected(MeasurementTypeSample.Transmission, Minus(Values(controller, sample.RawID), pd), Minus(Values(controller, preload.ReferenceID), pd), m_time), Values(sample));

                // The reference comes from the file, and the dark is measured now at the
                // reference's 10 ms.
                PreloadedDarkAndReference measured = controller.PreloadReferenceAndGetDarkSpectrum(referenceFile, 0, 1);
                Assert.Equal(m_time, measured.IntegrationTime, 9);
                Assert.Equal(Values(controller, controller.GetRawDark(0)), Values(controller, measured.DarkID));

                PreloadedDarkAndReferenceVariousIntegrationTime measuredVarious = controller.PreloadReferenceAndGetDarkSpectrum(referenceFile, 0, 1, 2 * m_time);
                Assert.Equal(2 * m_time, measuredVarious.IntegrationTime, 9);
                Assert.Equal(m_time, measuredVarious.IntegrationTimeForReference, 9);
                Assert.True(controller.IsDarkCompatible(0, 2 * m_time));
                sample = controller.GetSampleSpectrum(0, 2 * m_time, 1, true, MeasurementTypeSample.Absorbance, XUnit.Nanometers, null, measuredVarious);
                // The 10 ms reference, minus its dark, is doubled to the sample's 20 ms. For
                // example, 15000 net counts become 30000.
                double[] reflectanceReference = Minus(Values(controller, measuredVarious.ReferenceID), Values(controller, measuredVarious.DarkForReferenceID)).Select(el => 2 * el).ToArray();
                Close(Expected(MeasurementTypeSample.Absorbance, Minus(Values(controller, sample.RawID), Values(controller, measuredVarious.DarkID)), reflectanceReference, 2 * m_time), Values(sample));

                // A device that reads no pixels measures no dark: both preloads say so.
                string noPixels = Path.Combine(directory, "noPixels.xml");
                // Relies on the exact text "<Pixels>256</Pixels>" in Simulation.xml. Without it,
                // the copy is unchanged.
                File.WriteAllText(noPixels, File.ReadAllText(Path.Combine(m_directory, "Simulation.xml")).Replace("<Pixels>256</Pixels>", "<Pixels>0</Pixels>"));
                // Reinitialises the same controller on the copied file.
                controller.Initialize(noPixels, 0, SpectrometerPluginType.Simulation, new HeadParametersChannel[0]);
                Assert.Throws<WarningException>(() => controller.PreloadReferenceAndGetDarkSpectrum(referenceFile, 0, 1));
                Assert.Throws<WarningException>(() => controller.PreloadReferenceAndGetDarkSpectrum(referenceFile, 0, 1, 2 * m_time));
            }
            finally
            {
                SpectrometerController.Deinitialize();
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void HeadAndMultiplexerOnPssSwitchTheOutputs()
        {
            HeadParameters head = new HeadParameters(HeadType.HB01, 0.01, 1, 0, 1);
            // Channel 1 gets a head of type None, which has no description.
            SpectrometerController controller = Open(SpectrometerPluginType.PSS, new HeadParametersChannel(head, 0), new HeadParametersChannel(new HeadParameters(HeadType.None, 0, 0, 0, 0), 1));
            Assert.True(controller.HasMultiplexer);
            Assert.Equal("HB01", controller.GetHeadDescription(0).HeadType);
            Assert.Null(controller.GetHeadDescription(1));

            // The internal reference shows as output bit 0 under the four-bit mask 0xF.
            controller.UseInternalRef(0, true);
            Assert.Equal(1, controller.GetIOOutput(0xF));
            controller.UseInternalRef(0, false);
            Assert.Equal(0, controller.GetIOOutput(0xF));

            controller.SetMultiplexerParameters(0.01, 0x6, 0x4, new Collection<int> { 0, 2, 4, 6 });
            controller.PutMultiplexerChannel(2);
            // Channels index the collection {0, 2, 4, 6}, so channel 2 writes 4 and channel 3
            // writes 6.
            Assert.Equal(4, controller.GetIOOutput(0xF));
            controller.PutMultiplexerChannel(3);
            Assert.Equal(6, controller.GetIOOutput(0xF));
            // Channel 1 is refused with InvalidOperationException. Channel 4 is past the four
            // entries and is out of range.
            Assert.Throws<InvalidOperationException>(() => controller.PutMultiplexerChannel(1));
            Assert.Throws<ArgumentOutOfRangeException>(() => controller.PutMultiplexerChannel(4));

            controller = Open(SpectrometerPluginType.Simulation, new HeadParametersChannel(head, 0));
            Assert.False(controller.HasMultiplexer);
            Assert.Null(controller.GetHeadDescription(0));
        }

        [Fact]
        public void DigitalIOInputsFollowTheOutputsAndChannelsOutOfRangeAreRefused()
        {
            SpectrometerController controller = Open(SpectrometerPluginType.PSS);
            Assert.Equal(4, controller.IOInputConfig);
            Assert.Equal(4, controller.IOOutputConfig);

            // Writes 0x5 under mask 0xF. The inputs read back what the outputs hold.
            controller.SetIOOutput(0xF, 0x5);
            Assert.Equal(0x5, controller.GetIOOutput(0xF));
            // Reading with mask 0x4 keeps only bit 2 of 0x5.
            Assert.Equal(0x4, controller.GetIOOutput(0x4));
            Assert.Equal(0x5, controller.GetIOInput(0xF));

            // Channels address single bits: setting bit 1 and clearing bit 0 turns 0101 into 0111
            // and then 0110, which is 0x6.
            controller.SetIOChannelOutput(1, true);
            controller.SetIOChannelOutput(0, false);
            Assert.True(controller.GetIOChannelOutput(1) && controller.GetIOChannelInput(1));
            Assert.False(controller.GetIOChannelOutput(0) || controller.GetIOChannelInput(0));
            Assert.Equal(0x6, controller.GetIOOutput(0xF));

            // With four channels configured, only 0 to 3 are valid. Anything else throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => controller.GetIOChannelInput(4));
            Assert.Throws<ArgumentException>(() => controller.GetIOChannelOutput(-1));
            Assert.Throws<ArgumentException>(() => controller.SetIOChannelOutput(4, true));

            // PSS2 has 8 inputs and 16 outputs, so channel 7 is valid and input 8 is refused.
            controller = Open(SpectrometerPluginType.PSS2);
            Assert.Equal(8, controller.IOInputConfig);
            Assert.Equal(16, controller.IOOutputConfig);
            controller.SetIOChannelOutput(7, true);
            Assert.True(controller.GetIOChannelOutput(7) && controller.GetIOChannelInput(7));
            Assert.Throws<ArgumentException>(() => controller.GetIOChannelInput(8));

            controller = Open(SpectrometerPluginType.Simulation);
            Assert.Equal(4, controller.IOInputConfig);
            Assert.Equal(4, controller.IOOutputConfig);
        }

        [Fact]
        public void DeviceSettingsReachTheDeviceOfTheirModelOnly()
        {
            SpectrometerController controller = SpectrometerController.SpectrometerControllerSingleton;
            Action pss = () => controller.SetTriggersParametersPSS(true, default(TriggerModePSS), 0.1, default(TriggerModePSS), 0.2, 3);
            Action pss2 = () => controller.SetTriggersParametersPSS2(default(TriggerModePSS2), default(TriggerModePSS2), default(TriggerSignalModePSS2), 1, 2);
            // Sends both models' trigger settings and the transfer block count. The first call,
            // before initialization, must not throw.
            Action<Action, Action> apply = (first, second) =>
            {
                controller.ResetShutter();
                first();
                second();
                controller.SetAdditionalParameters(4);
            };
            apply(pss, pss2);

            controller = Open(SpectrometerPluginType.PSS);
            apply(pss, pss2);
            // Only the settings of the device's own model are stored. The integer 3 arrives as a
            // double.
            Assert.Equal(new object[] { true, default(TriggerModePSS), 0.1, default(TriggerModePSS), 0.2, 3.0 }, Device(controller).Triggers);
            Assert.Equal(0, Device(controller).TransferBlocks);

            controller = Open(SpectrometerPluginType.PSS2);
            apply(pss2, pss);
            // On PSS2 the PSS2 triggers and the four transfer blocks are stored.
            Assert.Equal(new object[] { default(TriggerModePSS2), default(TriggerModePSS2), default(TriggerSignalModePSS2), 1, 2 }, Device(controller).Triggers);
            Assert.Equal(4, Device(controller).TransferBlocks);

            controller = Open(SpectrometerPluginType.Simulation);
            apply(pss, pss2);
            // The simulation stores neither triggers nor blocks.
            Assert.Null(Device(controller).Triggers);
            Assert.Equal(0, Device(controller).TransferBlocks);
        }

        [Fact]
        public void PredictionsEndInTheLicenceRefusalWithoutADongle()
        {
            SpectrometerController controller = Open(SpectrometerPluginType.Simulation);
            Assert.True(controller.CanPredictSlQuanPredict && controller.CanPredictLayerThickness && controller.CanPredictSimcaQ && controller.CanPredictOlup);
            // The capability flags do not depend on a licence: four report true and the NovaMath
            // one false.
            Assert.False(controller.CanPredictNovaMath);

            Guid dark = controller.GetDarkSpectrum(0, m_time, 1, MeasurementTypeDark.IntensityCounts, XUnit.Nanometers, null).ID;
            Guid reference = controller.GetReferenceSpectrum(0, m_time, 1, false, MeasurementTypeReference.IntensityCounts, XUnit.Nanometers, null).ID;
            Guid sample = controller.GetSampleSpectrum(0, m_time, 1, false, MeasurementTypeSample.IntensityCounts, XUnit.Nanometers, null, null).ID;
            string model = Path.Combine(m_directory, "model.cpf");

            // Without a licence dongle, each prediction throws a WarningException with these exact
            // messages.
            Assert.Equal("You don't have a license for the prediction", Assert.Throws<WarningException>(() => controller.PredictSlQuanPredict("Protein", model, true, dark, reference, sample)).Message);
            Assert.Equal("You don't have a license for the layer thickness prediction", Assert.Throws<WarningException>(() => controller.PredictLayerThickness(1.5, 1e-6, 1e-4, 0.1, true, dark, reference, sample)).Message);
        }

        [Fact]
        public void AutomaticIntegrationTimeLandsThePeakBetweenTheBoundsAndCachesIt()
        {
            SpectrometerController controller = Open(SpectrometerPluginType.Simulation);

            // Searches from 10 ms for a peak between 30000 and 40000 counts. Here it takes two
            // cycles to land between 10 and 20 ms, and the time it finds stays compatible with the
            // reference.
            IntegrationTime found = AutomaticIntegrationTimeController.GetIntegrationTime(controller, 0, false, m_time, 40000, 30000);
            Assert.InRange(found.MaxValue, 30000, 40000);
            Assert.InRange(found.Time, m_time, 2 * m_time);
            Assert.Equal(2, found.Cycles);
            Assert.InRange(found.MaxPixel, 0, 255);
            Assert.True(controller.IsReferenceCompatible(0, found.Time));

            // A second call returns the cached result with zero cycles, even though it starts from
            // 1 s.
            IntegrationTime cached = AutomaticIntegrationTimeController.GetIntegrationTime(controller, 0, false, 1, 40000, 30000);
            Assert.Equal(0, cached.Cycles);
            Assert.Equal(found.Time, cached.Time);
            Assert.Equal(found.MaxValue, cached.MaxValue);

            // With the flag true it measures once more and confirms the same time.
            IntegrationTime newest = AutomaticIntegrationTimeController.GetIntegrationTime(controller, 0, true, 1, 40000, 30000);
            Assert.Equal(1, newest.Cycles);
            Assert.Equal(found.Time, newest.Time);

            // Clearing the cache makes the search start from 1 s. It then needs three cycles to
            // reach the same range.
            AutomaticIntegrationTimeController.Clear(controller, 0);
            IntegrationTime saturated = AutomaticIntegrationTimeController.GetIntegrationTime(controller, 0, false, 1, 40000, 30000);
            Assert.Equal(3, saturated.Cycles);
            Assert.InRange(saturated.MaxValue, 30000, 40000);
            Assert.InRange(saturated.Time, m_time, 2 * m_time);
        }

        [Fact]
        public void MultiSpectrometersControllerKeepsControllersByIndex()
        {
            MultiSpectrometersController multi = MultiSpectrometersController.MultiSpectrometeresControllerSingleton;
            try
            {
                // Controllers are kept by the index given; an index never created returns null.
                SpectrometerController first = multi.CreateSpectrometerController(1);
                SpectrometerController second = multi.CreateSpectrometerController(2);
                Assert.Same(second, multi.GetSpectrometerController(2));
                Assert.Null(multi.GetSpectrometerController(3));
                Assert.False(multi.IsReadyAll);

                foreach (SpectrometerController el in new[] { first, second })
                {
                    el.PluginsDirectory = m_directory;
                    el.Initialize(Path.Combine(m_directory, "Simulation.xml"), 0, SpectrometerPluginType.Simulation, new HeadParametersChannel[0]);
                }
                Assert.True(multi.IsReadyAll);
                Assert.NotEqual(first.SessionId, second.SessionId);

                ManualResetEvent release = new ManualResetEvent(false);
                Assert.False(multi.IsBusyAny);
                // Blocks until released, so the check below sees one controller busy.
                second.InvokeInSeparateThread(() => release.WaitOne());
                Assert.True(multi.IsBusyAny);
                release.Set();
                WaitUntil(() => !multi.IsBusyAny);

                // Creating index 1 again returns a new controller and leaves the old one not
                // ready.
                Assert.NotSame(first, multi.CreateSpectrometerController(1));
                Assert.False(first.IsReady);
                Assert.False(multi.IsReadyAll);

                // Removes only index 1. Index 2 remains, so the count is 1.
                multi.Deinitialize(1);
                Assert.Equal(1, multi.Count);
                Assert.Null(multi.GetSpectrometerController(1));

                multi.DeinitializeAll();
                Assert.Equal(0, multi.Count);
                Assert.False(second.IsReady);
                Assert.False(multi.IsReadyAll);
            }
            finally
            {
                // Runs even when an assertion fails, so no controller outlives the test.
                multi.DeinitializeAll();
            }
        }

        [Fact]
        public void SpectrumNoiseAveragesSpectraOfOneLengthPointByPoint()
        {
            SpectrometerController controller = Open(SpectrometerPluginType.Simulation);
            Spectrum sample = controller.GetSampleSpectrum(0, m_time, 1, false, MeasurementTypeSample.IntensityCounts, XUnit.Nanometers, null, null);
            int count = sample.Points.Count;
            SpectrumNoise noise = new SpectrumNoise();

            // Offsets 0, 2 and 4 give a mean of +2, a minimum of +0 and a maximum of +4. The
            // population spread is √((4 + 0 + 4)/3) = √(8/3) ≈ 1.63 at every point.
            foreach (double offset in new[] { 0.0, 2.0, 4.0 })
            {
                noise.AddSpectrum(controller.GetSpectrum(controller.SpectrumWithY(sample.ID, Enumerable.Range(0, count).Select(el => el + offset))));
            }
            SuperSamplingParameters shorter = new SuperSamplingParameters(0, 11, 0, 0, false, 1.6e-6, 0.9e-6, XUnit.Nanometers);
            // The 11-point spectrum and the null below leave the results equal to those of the
            // three full-length spectra.
            noise.AddSpectrum(controller.GetSpectrum(controller.SpectrumSuperSampling(sample.ID, XUnit.Nanometers, shorter, sample.SpectrometerProperties)));
            noise.AddSpectrum(null);

            Assert.Equal(sample.Points.Select(el => el.XPos), noise.PointsAverage.Select(el => el.XPos));
            Close(Enumerable.Range(0, count).Select(el => el + 2.0), noise.PointsAverage.Select(el => el.Spectrum));
            Close(Enumerable.Repeat(Math.Sqrt(8.0 / 3), count), noise.PointsNoise.Select(el => el.Spectrum), 1e-6);
            Close(Enumerable.Range(0, count).Select(el => (double)el), noise.PointsMinEnvelope.Select(el => el.Spectrum));
            Close(Enumerable.Range(0, count).Select(el => el + 4.0), noise.PointsMaxEnvelope.Select(el => el.Spectrum));
            Assert.Equal(m_time, noise.AverageSpectrum.IntegrationTime, 9);
            Assert.Equal(count, noise.NoiseSpectrum.Points.Count);
        }
    }
}
