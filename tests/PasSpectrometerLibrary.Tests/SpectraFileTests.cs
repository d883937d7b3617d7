using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Garnotix.PSS.Common;
using PSSPluginsWrappers;
using Xunit;

namespace PasSpectrometerLibrary.Tests
{
    /// <summary>
    /// The ASCII, SPC and CPF writers and readers of the native stand-in, through the file
    /// wrappers as SpectrometerController calls them.
    /// </summary>
    public sealed class SpectraFileTests : IDisposable
    {
        private static readonly double[] X = { 900.25, 1000.5, 1100.125 };
        private static readonly DateTime Stamp = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);

        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "SpectraFileTests_" + Guid.NewGuid().ToString("N"));
        private readonly PluginManagerWrapper m_manager = new PluginManagerWrapper();

        public SpectraFileTests()
        {
            Directory.CreateDirectory(m_directory);
        }

        public void Dispose()
        {
            m_manager.Dispose();
            Directory.Delete(m_directory, true);
        }

        private static unsafe PSSSpectrumWrapper Make(double[] y, YUnit unit = YUnit.Counts, double time = 0.25, int average = 3)
        {
            return new PSSSpectrumWrapper(Spectrum.Create(X, y, XUnit.Nanometers, unit, time, average, Stamp.ToFileTimeUtc(), 25, new SpectrumInfo()));
        }

        private static double[] Xs(PSSSpectrumWrapper spectrum)
        {
            return spectrum.SpectrumPoints.Select(p => p.XPos).ToArray();
        }

        private static double[] Ys(PSSSpectrumWrapper spectrum)
        {
            return spectrum.SpectrumPoints.Select(p => p.Spectrum).ToArray();
        }

        private static void AssertKept(PSSSpectrumWrapper expected, PSSSpectrumWrapper loaded)
        {
            Assert.Equal(Xs(expected), Xs(loaded));
            Assert.Equal(Ys(expected), Ys(loaded));
            Assert.Equal(expected.XUnit, loaded.XUnit);
            Assert.Equal(expected.YUnit, loaded.YUnit);
            Assert.Equal(expected.IntegrationTime, loaded.IntegrationTime);
            Assert.Equal(expected.Average, loaded.Average);
            Assert.Equal(expected.Timestamp, loaded.Timestamp);
        }

        private SpectraFileIoAcsiiWrapper Ascii(string fileName, FileNameMode mode, bool append, long maximumFileSize)
        {
            SpectraFileIoAcsiiWrapper ascii = m_manager.CreateSpectraFileIoAscii();
            ascii.SetParameters(fileName, m_directory, mode, append, AsciiHeaderFormat.OnlyHeader, SpectrumFormatAscii.WavelengthDotValue, AsciiDelimiter.Space, maximumFileSize);
            return ascii;
        }

        [Fact]
        public void AsciiSaveAndLoadKeepPointsAndHeaderInInvariantCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            using (SpectraFileIoAcsiiWrapper ascii = Ascii("dark", FileNameMode.File, false, 0))
            using (PSSSpectrumWrapper spectrum = Make(new[] { 1000.5, 2000.25, 1500 }))
            {
                string name;
                try
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    name = ascii.Save(spectrum);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
                Assert.Equal(Path.Combine(m_directory, "dark.txt"), name);
                Assert.Contains("900.25 1000.5", File.ReadAllLines(name));

                bool stop = false;
                AssertKept(spectrum, Assert.Single(ascii.Load(name, ref stop)));
            }
        }

        [Fact]
        public void CounterModeNamesCountUpWithStampAndIgnoreTrailingBackslash()
        {
            using (SpectraFileIoAcsiiWrapper ascii = m_manager.CreateSpectraFileIoAscii())
            using (PSSSpectrumWrapper spectrum = Make(new[] { 1.0, 2, 3 }))
            {
                ascii.SetParameters("sample", m_directory + "\\", FileNameMode.CounterWithTimeDateStampAppended, false, AsciiHeaderFormat.OnlyHeader, SpectrumFormatAscii.WavelengthDotValue, AsciiDelimiter.Space, 0);
                string first = ascii.Save(spectrum);
                string second = ascii.Save(spectrum);

                Assert.Equal(m_directory, Path.GetDirectoryName(first));
                Assert.Matches(@"^sample_1_\d{8}_\d{6}\.txt$", Path.GetFileName(first));
                Assert.Matches(@"^sample_2_\d{8}_\d{6}\.txt$", Path.GetFileName(second));
                Assert.True(File.Exists(first) && File.Exists(second));
            }
        }

        [Fact]
        public void AsciiAppendGivesOneSpectrumPerBlockUntilStop()
        {
            using (SpectraFileIoAcsiiWrapper ascii = Ascii("series", FileNameMode.File, true, 0))
            using (PSSSpectrumWrapper first = Make(new[] { 1.0, 2, 3 }))
            using (PSSSpectrumWrapper second = Make(new[] { 4.0, 5, 6 }, YUnit.CountsPerSecond, 0.5, 1))
            {
                ascii.Save(first);
                string name = ascii.Save(second);

                bool stop = false;
                var loaded = ascii.Load(name, ref stop);
                Assert.Equal(2, loaded.Count);
                AssertKept(first, loaded[0]);
                AssertKept(second, loaded[1]);
                AssertKept(first, ascii.LoadRaw(name));

                stop = true;
                Assert.Empty(ascii.Load(name, ref stop));
            }
        }

        [Fact]
        public void SaveThatWouldPassTheMaximumFileSizeThrows()
        {
            using (PSSSpectrumWrapper spectrum = Make(new[] { 1.0, 2, 3 }))
            {
                using (SpectraFileIoAcsiiWrapper ascii = Ascii("small", FileNameMode.File, true, 20))
                {
                    Assert.Throws<IOException>(() => ascii.Save(spectrum));
                    Assert.False(File.Exists(Path.Combine(m_directory, "small.txt")));
                }

                using (SpectraFileIoAcsiiWrapper ascii = Ascii("limit", FileNameMode.File, true, 0))
                {
                    string name = ascii.Save(spectrum);
                    ascii.SetParameters("limit", m_directory, FileNameMode.File, true, AsciiHeaderFormat.OnlyHeader, SpectrumFormatAscii.WavelengthDotValue, AsciiDelimiter.Space, new FileInfo(name).Length + 10);
                    Assert.Throws<IOException>(() => ascii.Save(spectrum));
                    bool stop = false;
                    Assert.Single(ascii.Load(name, ref stop));
                }
            }
        }

        [Fact]
        public void SpcSaveAndLoadKeepFloatXYIntegrationTimeAndUnits()
        {
            double[] y = { 0.123456789, 1.5, 2.75 };
            using (SpectraFileIoSpcWrapper spc = m_manager.CreateSpectraFileIoSpc())
            using (PSSSpectrumWrapper spectrum = Make(y, YUnit.Absorbance, 0.1, 4))
            {
                spc.SetParameters("reference", m_directory, FileNameMode.File, SpectrumFormatSpc.Xy, false, 0);
                string name = spc.Save(spectrum);
                Assert.Equal(Path.Combine(m_directory, "reference.spc"), name);

                // Galactic new format: version 0x4B, point count, float x array after the 512-byte header.
                byte[] data = File.ReadAllBytes(name);
                Assert.Equal(0x4B, data[1]);
                Assert.Equal(3, BitConverter.ToInt32(data, 4));
                Assert.Equal(900.25f, BitConverter.ToSingle(data, 512));

                bool stop = false;
                foreach (PSSSpectrumWrapper loaded in new[] { Assert.Single(spc.Load(name, ref stop)), spc.LoadRaw(name) })
                {
                    Assert.Equal(X.Select(v => (double)(float)v), Xs(loaded));
                    Assert.Equal(y.Select(v => (double)(float)v), Ys(loaded));
                    Assert.Equal(0.1, loaded.IntegrationTime);
                    Assert.Equal(4, loaded.Average);
                    Assert.Equal(XUnit.Nanometers, loaded.XUnit);
                    Assert.Equal(YUnit.Absorbance, loaded.YUnit);
                    Assert.Equal(Stamp, loaded.Timestamp.ToUniversalTime());
                }
            }
        }

        [Fact]
        public void SpcAppendGivesTwoSpectraOverTheSameAxis()
        {
            using (SpectraFileIoSpcWrapper spc = m_manager.CreateSpectraFileIoSpc())
            using (PSSSpectrumWrapper first = Make(new[] { 1.0, 2, 3 }, YUnit.Counts, 0.25, 1))
            using (PSSSpectrumWrapper second = Make(new[] { 4.0, 5, 6 }, YUnit.Counts, 0.25, 2))
            using (PSSSpectrumWrapper otherTime = Make(new[] { 4.0, 5, 6 }, YUnit.Counts, 0.5, 2))
            {
                spc.SetParameters("series", m_directory, FileNameMode.File, SpectrumFormatSpc.Xy, true, 0);
                spc.Save(first);
                string name = spc.Save(second);
                Assert.Throws<InvalidOperationException>(() => spc.Save(otherTime));

                bool stop = false;
                var loaded = spc.Load(name, ref stop);
                Assert.Equal(2, loaded.Count);
                Assert.Equal(new[] { 1.0, 2, 3 }, Ys(loaded[0]));
                Assert.Equal(new[] { 4.0, 5, 6 }, Ys(loaded[1]));
                Assert.Equal(2, loaded[1].Average);
            }
        }

        [Fact]
        public void SpcCounterModeGivesDistinctFiles()
        {
            using (SpectraFileIoSpcWrapper spc = m_manager.CreateSpectraFileIoSpc())
            using (PSSSpectrumWrapper spectrum = Make(new[] { 1.0, 2, 3 }))
            {
                spc.SetParameters("Sample", m_directory, FileNameMode.CounterWithTimeDateStampAppended, SpectrumFormatSpc.Xy, false, (long)10e6);
                string first = spc.Save(spectrum);
                string second = spc.Save(spectrum);

                Assert.NotEqual(first, second);
                bool stop = false;
                Assert.Single(spc.Load(first, ref stop));
                Assert.Single(spc.Load(second, ref stop));
            }
        }

        [Fact]
        public void CpfSaveAndLoadKeepNamesAndMetadata()
        {
            using (SpectraFileIoCpfWrapper cpf = m_manager.CreateSpectraFileIoCpf())
            using (PSSSpectrumWrapper spectrum = Make(new[] { 10.5, 20.25, 30 }))
            {
                cpf.SetParameters("run", m_directory, FileNameMode.File, false, 0, "Series A", "Spectra B", "Sample C", false);
                string name = cpf.Save(spectrum);
                Assert.Equal(Path.Combine(m_directory, "run.cpf"), name);

                XElement element = XDocument.Load(name).Root.Element("Spectrum");
                Assert.Equal("Series A", (string)element.Attribute("SeriesName"));
                Assert.Equal("Spectra B", (string)element.Attribute("SpectraName"));
                Assert.Equal("Sample C", (string)element.Attribute("SampleName"));

                bool stop = false;
                AssertKept(spectrum, Assert.Single(cpf.Load(name, ref stop)));
                AssertKept(spectrum, cpf.LoadRaw(name));
            }
        }

        [Fact]
        public void CpfConversionStoresAbsorbanceAsReflectanceOnly()
        {
            using (SpectraFileIoCpfWrapper cpf = m_manager.CreateSpectraFileIoCpf())
            using (PSSSpectrumWrapper absorbance = Make(new[] { 0, 0.5, 2 }, YUnit.Absorbance))
            using (PSSSpectrumWrapper counts = Make(new[] { 0, 0.5, 2 }))
            {
                cpf.SetParameters("converted", m_directory, FileNameMode.File, true, 0, "S", "P", "M", true);
                cpf.Save(absorbance);
                string name = cpf.Save(counts);

                bool stop = false;
                var loaded = cpf.Load(name, ref stop);
                Assert.Equal(YUnit.Reflectance, loaded[0].YUnit);
                Assert.Equal(new[] { 1, Math.Pow(10, -0.5), 0.01 }, Ys(loaded[0]));
                Assert.Equal(YUnit.Counts, loaded[1].YUnit);
                Assert.Equal(new[] { 0, 0.5, 2 }, Ys(loaded[1]));
            }
        }

        [Fact]
        public void FilesOfAnotherFormatFailToLoadWithAnException()
        {
            string text = Path.Combine(m_directory, "text.spc");
            File.WriteAllText(text, "900 1000\n1000 2000\n");
            string otherXml = Path.Combine(m_directory, "other.cpf");
            File.WriteAllText(otherXml, "<Other><Spectrum/></Other>");
            bool stop = false;

            using (SpectraFileIoSpcWrapper spc = m_manager.CreateSpectraFileIoSpc())
            using (SpectraFileIoCpfWrapper cpf = m_manager.CreateSpectraFileIoCpf())
            {
                Assert.Throws<InvalidDataException>(() => spc.Load(text, ref stop));
                Assert.Throws<InvalidDataException>(() => spc.LoadRaw(text));
                Assert.Throws<InvalidDataException>(() => spc.Load(otherXml, ref stop));
                Assert.Throws<XmlException>(() => cpf.Load(text, ref stop));
                Assert.Throws<InvalidDataException>(() => cpf.Load(otherXml, ref stop));
                Assert.Throws<InvalidDataException>(() => cpf.LoadRaw(otherXml));
            }
        }
    }
}
