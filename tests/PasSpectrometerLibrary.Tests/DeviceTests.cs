using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PSSPluginsWrappers;
using Xunit;

namespace PasSpectrometerLibrary.Tests
{
    /// <summary>
    /// The simulated spectrometers, heads and multiplexer through the wrappers, called as
    /// SpectrometerController calls them.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        private static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        private static readonly string SimulationFile = Path.Combine(BaseDirectory, "Simulation.xml");

        private readonly PluginManagerWrapper m_pm = new PluginManagerWrapper();

        public DeviceTests()
        {
            // The controller appends a backslash, also on Linux.
            Assert.True(m_pm.Initialize(BaseDirectory + "\\"));
        }

        public void Dispose()
        {
            m_pm.Dispose();
        }

        [Theory]
        [InlineData("Simulation", null)]
        [InlineData("PSS", "127.0.0.1:5000")]
        [InlineData("PSS2", "pss2:5001")]
        public void EachDeviceKindMeasuresDarkReferenceAndSample(string kind, string address)
        {
            using (SpectrometerWrapperBase spectrometer = Open(kind, address ?? SimulationFile))
            using (PSSSpectrumWrapper dark = Measure(spectrometer, 0.01, true, false, 1))
            using (PSSSpectrumWrapper reference = Measure(spectrometer, 0.01, false, true, 1))
            using (PSSSpectrumWrapper sample = Measure(spectrometer, 0.01, false, false, 1))
            using (PSSSpectrumWrapper averaged = Measure(spectrometer, 0.0001, true, false, 64))
            {
                Assert.Equal(XUnit.Nanometers, sample.XUnit);
                Assert.Equal(YUnit.Counts, sample.YUnit);
                Assert.Equal(0.01, sample.IntegrationTime);
                double[] x = sample.SpectrumPoints.Select(p => p.XPos).ToArray();
                Assert.Equal(256, x.Length);
                Assert.Equal(850, x.First(), 6);
                Assert.Equal(1650, x.Last(), 6);

                double[] d = Values(dark);
                double[] r = Values(reference);
                double[] s = Values(sample);
                Assert.All(Enumerable.Range(0, x.Length), i => Assert.True(d[i] < r[i]));

                // The sample absorbs half the light at the band centre and nothing far from it.
                Func<double, double> transmission = wavelength =>
                {
                    int i = Array.FindIndex(x, v => Math.Abs(v - wavelength) <= 2);
                    return (s[i] - d[i]) / (r[i] - d[i]);
                };
                Assert.InRange(transmission(1200), 0.45, 0.55);
                Assert.InRange(transmission(1500), 0.95, 1.05);

                // Noise of ±20 counts: the mean of 64 readings stays far closer to the dark level.
                Assert.Equal(64, averaged.Average);
                Assert.True(d.Max(v => Math.Abs(v - 1000)) > 10);
                Assert.True(Values(averaged).Max(v => Math.Abs(v - 1000)) < 8);
            }
        }

        [Fact]
        public void MalformedAddressMissingFileAndIntegrationTimeOutsideRangeThrow()
        {
            using (SpectrometerWrapperBase pss = m_pm.CreateSpectrometerPSS())
            {
                Assert.Throws<ArgumentException>(() => pss.Initialize("127.0.0.1"));
                Assert.Throws<ArgumentException>(() => pss.Initialize("127.0.0.1:port"));
            }
            using (SpectrometerWrapperBase simulation = m_pm.CreateSpectrometerSimulation())
            {
                Assert.ThrowsAny<IOException>(() => simulation.Initialize(Path.Combine(BaseDirectory, "missing.xml")));
                simulation.Initialize(SimulationFile);
                Assert.ThrowsAny<ArgumentException>(() => simulation.StartAcquisition(20, false, false, 1, 1, 0));
                Assert.ThrowsAny<ArgumentException>(() => simulation.StartAcquisition(0.000001, false, false, 1, 1, 0));
            }
        }

        [Fact]
        public void BlockDeliversCountSpectraAtTheirTimesThenNull()
        {
            using (SpectrometerWrapperBase spectrometer = Open("Simulation", SimulationFile))
            {
                Assert.Equal(0.041, spectrometer.GetMinimalMeasurementPeriod(0.01, 4), 9);

                Stopwatch clock = Stopwatch.StartNew();
                spectrometer.StartAcquisition(0.001, false, false, 1, 3, 0.02);
                WaitFor(() => spectrometer.AvailableSpectra == 3);
                Assert.True(clock.Elapsed.TotalSeconds >= 0.06);
                for (int left = 2; left >= 0; left--)
                {
                    using (PSSSpectrumWrapper spectrum = spectrometer.GetSpectrum(false))
                    {
                        Assert.NotNull(spectrum);
                    }
                    Assert.Equal(left, spectrometer.AvailableSpectra);
                }
                Assert.Null(spectrometer.GetSpectrum(false));

                // newest skips the older unread spectra.
                spectrometer.StartAcquisition(0.001, false, false, 1, 3, 0.01);
                WaitFor(() => spectrometer.AvailableSpectra == 3);
                using (PSSSpectrumWrapper spectrum = spectrometer.GetSpectrum(true))
                {
                    Assert.NotNull(spectrum);
                }
                Assert.Equal(0, spectrometer.AvailableSpectra);
                Assert.Null(spectrometer.GetSpectrum(true));
                Assert.False(spectrometer.BufferOverrun);
            }
        }

        [Fact]
        public void EndlessBlockRunsUntilStopped()
        {
            using (SpectrometerWrapperBase spectrometer = Open("Simulation", SimulationFile))
            {
                // One spectrum a millisecond: more than 100 unread overrun the buffer.
                spectrometer.StartAcquisition(0.00001, true, false, 1, 0, 0);
                WaitFor(() => spectrometer.AvailableSpectra > 100);
                Assert.True(spectrometer.BufferOverrun);

                // Stopping without clear leaves the unread spectra to be read.
                spectrometer.StopAcquisition(false);
                int unread = spectrometer.AvailableSpectra;
                for (int i = 0; i < unread; i++)
                {
                    spectrometer.GetSpectrum(false).Dispose();
                }
                Assert.Null(spectrometer.GetSpectrum(false));

                // A stop from another thread ends a wait for a spectrum not due for 10 s.
                spectrometer.StartAcquisition(0.001, false, false, 1, 0, 10);
                Assert.False(spectrometer.BufferOverrun);
                Thread stopper = new Thread(() =>
                {
                    Thread.Sleep(50);
                    spectrometer.StopAcquisition(true);
                });
                Stopwatch clock = Stopwatch.StartNew();
                stopper.Start();
                Assert.Null(spectrometer.GetSpectrum(false));
                Assert.True(clock.Elapsed.TotalSeconds < 5);
                stopper.Join();

                // Stopping with clear drops the unread spectra.
                spectrometer.StartAcquisition(0.001, false, false, 1, 0, 0);
                WaitFor(() => spectrometer.AvailableSpectra >= 2);
                spectrometer.StopAcquisition(true);
                Assert.Equal(0, spectrometer.AvailableSpectra);
                Assert.Null(spectrometer.GetSpectrum(true));
            }
        }

        [Fact]
        public void OutputsWrittenUnderMaskAreReadBackAndSeenOnTheInputs()
        {
            using (SpectrometerWrapperBase simulation = Open("Simulation", SimulationFile))
            {
                Assert.Equal(4, simulation.GetIOInputConfig());
                Assert.Equal(4, simulation.GetIOOutputConfig());
                simulation.SetIOOutput(0xF, 0x5);
                simulation.SetIOOutput(0x3, 0x2);
                Assert.Equal(0x6, simulation.GetIOOutput(0xF));
                Assert.Equal(0x6, simulation.GetIOInput(0xF));
                Assert.Equal(0x2, simulation.GetIOInput(0x3));
            }
            using (SpectrometerWrapperBase pss = Open("PSS", "127.0.0.1:5000"))
            {
                Assert.Equal(4, pss.GetIOInputConfig());
                Assert.Equal(4, pss.GetIOOutputConfig());
            }
            using (SpectrometerWrapperBase pss2 = Open("PSS2", "127.0.0.1:5000"))
            {
                Assert.Equal(8, pss2.GetIOInputConfig());
                Assert.Equal(16, pss2.GetIOOutputConfig());
                pss2.SetIOOutput(0xFFFF, 0x8101);
                Assert.Equal(0x8101, pss2.GetIOOutput(0xFFFF));
                Assert.Equal(0x01, pss2.GetIOInput(0xFF));
            }
        }

        [Fact]
        public void HeadInternalReferenceWritesItsInAndOutPatterns()
        {
            Assert.Null(m_pm.CreateHead("HX99"));
            using (SpectrometerWrapperBase spectrometer = Open("PSS", "127.0.0.1:5000"))
            using (HeadWrapper head = m_pm.CreateHead("HA03"))
            {
                Assert.Equal("HA03", head.Description.HeadType);
                spectrometer.SetDigitalIO(head);
                head.SetParameters(0.001, 0x4, 0x2, 0x6);
                spectrometer.SetIOOutput(0x1, 0x1);
                head.UseInternalRef(true);
                Assert.Equal(0x5, spectrometer.GetIOOutput(0xF));
                head.UseInternalRef(false);
                Assert.Equal(0x3, spectrometer.GetIOOutput(0xF));

                // A waiting time of 0 waits the head's default of 0.1 s.
                head.SetParameters(0, 0x4, 0x2, 0x6);
                Stopwatch clock = Stopwatch.StartNew();
                head.UseInternalRef(true);
                Assert.True(clock.Elapsed.TotalSeconds >= 0.09);
            }
        }

        [Fact]
        public void MultiplexerWritesTheChannelPatternAndRejectsOtherChannels()
        {
            using (SpectrometerWrapperBase spectrometer = Open("PSS2", "127.0.0.1:5000"))
            using (MultiplexerWrapper multiplexer = m_pm.CreateMultiplexerTTL())
            {
                spectrometer.SetDigitalIO(multiplexer);
                Collection<int> patterns = new Collection<int> { 1, 2, 4, 7 };
                multiplexer.SetParameters(0.001, 0x7, 0, patterns);
                multiplexer.PutCurrentChannel(2);
                Assert.Equal(0x4, spectrometer.GetIOOutput(0xF));
                Assert.Throws<ArgumentOutOfRangeException>(() => multiplexer.PutCurrentChannel(4));
                Assert.Throws<ArgumentOutOfRangeException>(() => multiplexer.PutCurrentChannel(-1));

                // The check input must read back set after the switch.
                multiplexer.SetParameters(0.001, 0x7, 0x4, patterns);
                multiplexer.PutCurrentChannel(3);
                Assert.Throws<InvalidOperationException>(() => multiplexer.PutCurrentChannel(1));
            }
        }

        [Fact]
        public void PluginManagerNeedsAnExistingDirectory()
        {
            using (PluginManagerWrapper pm = new PluginManagerWrapper())
            {
                Assert.True(pm.Initialize(BaseDirectory + "/"));
                Assert.False(pm.Initialize(Path.Combine(BaseDirectory, "missing") + "\\"));
            }
        }

        private SpectrometerWrapperBase Open(string kind, string address)
        {
            SpectrometerWrapperBase spectrometer = kind == "PSS" ? m_pm.CreateSpectrometerPSS() : kind == "PSS2" ? (SpectrometerWrapperBase)m_pm.CreateSpectrometerPSS2() : m_pm.CreateSpectrometerSimulation();
            spectrometer.Initialize(address);
            return spectrometer;
        }

        /// <summary>
        /// One spectrum, as the controller takes it.
        /// </summary>
        private static PSSSpectrumWrapper Measure(SpectrometerWrapperBase spectrometer, double time, bool dark, bool reference, int average)
        {
            spectrometer.StartAcquisition(time, dark, reference, average, 1, 0);
            PSSSpectrumWrapper result = spectrometer.GetSpectrum(true);
            spectrometer.StopAcquisition(true);
            Assert.NotNull(result);
            return result;
        }

        private static double[] Values(PSSSpectrumWrapper spectrum)
        {
            return spectrum.SpectrumPoints.Select(p => p.Spectrum).ToArray();
        }

        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
                Thread.Sleep(1);
            }
        }
    }
}
