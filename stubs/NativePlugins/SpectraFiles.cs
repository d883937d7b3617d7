// Stand-in for the maker's native spectra file plugins (ASCII, SPC, CPF writers and readers).
// This file holds the native object, the file naming shared by the formats and
// the ASCII format; SPC and CPF are in SpcFile.cs and CpfFile.cs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PSSPluginsWrappers;

namespace Garnotix.PSS.Common
{
    public enum SpectraFileFormat
    {
        Ascii,
        Spc,
        Cpf
    }

    public unsafe struct SpectraFileIoBase
    {
        /// <summary>
        /// GCHandle of the SpectraFile that reads and writes the format.
        /// </summary>
        public IntPtr file;

        internal SpectraFile File => (SpectraFile)GCHandle.FromIntPtr(file).Target;

        public static SpectraFileIoBase* Create(SpectraFileFormat format)
        {
            SpectraFile spectraFile;
            switch (format)
            {
                case SpectraFileFormat.Spc:
                    spectraFile = new SpcSpectraFile();
                    break;
                case SpectraFileFormat.Cpf:
                    spectraFile = new CpfSpectraFile();
                    break;
                default:
                    spectraFile = new AsciiSpectraFile();
                    break;
            }
            SpectraFileIoBase* result = (SpectraFileIoBase*)Marshal.AllocHGlobal(sizeof(SpectraFileIoBase));
            result->file = GCHandle.ToIntPtr(GCHandle.Alloc(spectraFile));
            return result;
        }

        public std.wstring* Save(std.wstring* result, Spectrum* spectrum)
        {
            return result->Assign(File.Save(FileSpectrum.From(spectrum)));
        }

        public std.vector_spectrum* Load(std.vector_spectrum* result, std.wstring* path, bool* signalStop)
        {
            Collection<FileSpectrum> spectra = File.Load(path->ToString(), () => *signalStop);
            return result->Assign(spectra.Select(spectrum => (IntPtr)spectrum.ToNative()).ToList());
        }

        public Spectrum* LoadRaw(std.wstring* path)
        {
            FileSpectrum first = File.Load(path->ToString(), () => false).FirstOrDefault();
            if (first == null)
            {
                throw new InvalidDataException(string.Format("The file {0} holds no spectrum", path->ToString()));
            }
            return first.ToNative();
        }

        public void Destroy()
        {
            if (file != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(file).Free();
            }
            file = IntPtr.Zero;
        }

        public static void Delete(SpectraFileIoBase* fileIo)
        {
            Marshal.FreeHGlobal((IntPtr)fileIo);
        }
    }

    /// <summary>
    /// What a spectra file keeps of a spectrum.
    /// </summary>
    internal class FileSpectrum
    {
        public double[] X;
        public double[] Y;
        public XUnit XUnit;
        public YUnit YUnit;
        /// <summary>
        /// Integration time in seconds.
        /// </summary>
        public double IntegrationTime;
        public int Average;
        /// <summary>
        /// UTC FILETIME.
        /// </summary>
        public long Timestamp;

        public static unsafe FileSpectrum From(Spectrum* spectrum)
        {
            return new FileSpectrum
            {
                X = spectrum->wavelengths.ToArray(),
                Y = spectrum->values.ToArray(),
                XUnit = spectrum->xUnit,
                YUnit = spectrum->yUnit,
                IntegrationTime = spectrum->integrationTime,
                Average = spectrum->average,
                Timestamp = spectrum->timestamp
            };
        }

        /// <summary>
        /// A new native spectrum; the file keeps no sensor temperature, so it reads NaN.
        /// </summary>
        public unsafe Spectrum* ToNative()
        {
            return Spectrum.Create(X, Y, XUnit, YUnit, IntegrationTime, Average, Timestamp, double.NaN, new SpectrumInfo());
        }
    }

    /// <summary>
    /// A writer and reader of one format: names the files and keeps them within the maximum size.
    /// </summary>
    internal abstract class SpectraFile
    {
        private string m_fileName;
        private string m_path;
        private FileNameMode m_fileNameMode;
        private bool m_append;
        private long m_maximumFileSize;
        /// <summary>
        /// Counter of the CounterWithTimeDateStampAppended names; it runs for the writer's life.
        /// </summary>
        private int m_counter;

        protected abstract string Extension { get; }

        /// <summary>
        /// The whole content of the file after the save; existingFile is null unless the spectrum
        /// is appended to that file.
        /// </summary>
        protected abstract byte[] Compose(FileSpectrum spectrum, string existingFile);

        protected abstract IEnumerable<FileSpectrum> Read(string fileName);

        protected void SetFileParameters(string fileName, string path, FileNameMode fileNameMode, bool append, long maximumFileSize)
        {
            m_fileName = fileName;
            m_path = path;
            m_fileNameMode = fileNameMode;
            m_append = append;
            m_maximumFileSize = maximumFileSize;
        }

        public string Save(FileSpectrum spectrum)
        {
            string name = m_fileNameMode == FileNameMode.CounterWithTimeDateStampAppended
                ? string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2:yyyyMMdd_HHmmss}", m_fileName, ++m_counter, DateTime.Now)
                : m_fileName;
            // A path may come with a Windows trailing backslash.
            string fileName = Path.Combine(m_path.TrimEnd('\\'), name + Extension);
            byte[] content = Compose(spectrum, m_append && System.IO.File.Exists(fileName) ? fileName : null);
            if (m_maximumFileSize > 0 && content.Length > m_maximumFileSize)
            {
                throw new IOException(string.Format("Saving would make {0} {1} bytes long, over the maximum file size of {2} bytes", fileName, content.Length, m_maximumFileSize));
            }
            System.IO.File.WriteAllBytes(fileName, content);
            return fileName;
        }

        /// <summary>
        /// The spectra of the file in order, read until stop turns true.
        /// </summary>
        public Collection<FileSpectrum> Load(string fileName, Func<bool> stop)
        {
            Collection<FileSpectrum> result = new Collection<FileSpectrum>();
            using (IEnumerator<FileSpectrum> spectra = Read(fileName).GetEnumerator())
            {
                while (!stop() && spectra.MoveNext())
                {
                    result.Add(spectra.Current);
                }
            }
            return result;
        }

        protected static string Format(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        protected static double ParseDouble(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        protected static string FormatTimestamp(long timestamp)
        {
            return DateTime.FromFileTimeUtc(timestamp).ToString("o", CultureInfo.InvariantCulture);
        }

        protected static long ParseTimestamp(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToFileTimeUtc();
        }
    }

    /// <summary>
    /// Text file: per spectrum a header of Key=Value lines (IntegrationTime, Average, XUnit, YUnit,
    /// Timestamp), then one "x delimiter y" line per point.
    /// </summary>
    internal class AsciiSpectraFile : SpectraFile
    {
        private static readonly Dictionary<AsciiDelimiter, char> s_delimiters = new Dictionary<AsciiDelimiter, char>
        {
            { AsciiDelimiter.Space, ' ' }
        };

        private AsciiHeaderFormat m_headerFormat;
        private char m_delimiter;

        protected override string Extension => ".txt";

        public void SetParameters(string fileName, string path, FileNameMode fileNameMode, bool append, AsciiHeaderFormat headerFormat, SpectrumFormatAscii spectrumFormat, AsciiDelimiter delimiter, long maximumFileSize)
        {
            SetFileParameters(fileName, path, fileNameMode, append, maximumFileSize);
            m_headerFormat = headerFormat;
            m_delimiter = s_delimiters[delimiter];
        }

        protected override byte[] Compose(FileSpectrum spectrum, string existingFile)
        {
            StringBuilder text = new StringBuilder();
            if (m_headerFormat == AsciiHeaderFormat.OnlyHeader)
            {
                text.AppendLine("IntegrationTime=" + Format(spectrum.IntegrationTime));
                text.AppendLine("Average=" + spectrum.Average.ToString(CultureInfo.InvariantCulture));
                text.AppendLine("XUnit=" + spectrum.XUnit);
                text.AppendLine("YUnit=" + spectrum.YUnit);
                text.AppendLine("Timestamp=" + FormatTimestamp(spectrum.Timestamp));
            }
            for (int i = 0; i < spectrum.X.Length; i++)
            {
                text.Append(Format(spectrum.X[i])).Append(m_delimiter).AppendLine(Format(spectrum.Y[i]));
            }
            byte[] block = Encoding.ASCII.GetBytes(text.ToString());
            return existingFile == null ? block : System.IO.File.ReadAllBytes(existingFile).Concat(block).ToArray();
        }

        /// <summary>
        /// A header line after points begins the next spectrum.
        /// </summary>
        protected override IEnumerable<FileSpectrum> Read(string fileName)
        {
            FileSpectrum spectrum = NewSpectrum();
            List<double> x = new List<double>();
            List<double> y = new List<double>();
            foreach (string line in System.IO.File.ReadLines(fileName))
            {
                string[] parts = line.Split(new[] { m_delimiter }, StringSplitOptions.RemoveEmptyEntries);
                int separator = line.IndexOf('=');
                if (separator >= 0)
                {
                    if (x.Count > 0)
                    {
                        yield return Complete(spectrum, x, y);
                        spectrum = NewSpectrum();
                        x.Clear();
                        y.Clear();
                    }
                    SetHeaderValue(spectrum, line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim());
                }
                else if (parts.Length > 0)
                {
                    if (parts.Length != 2)
                    {
                        throw new InvalidDataException(string.Format("The line \"{0}\" of {1} is not an x and y pair", line, fileName));
                    }
                    x.Add(ParseDouble(parts[0]));
                    y.Add(ParseDouble(parts[1]));
                }
            }
            if (x.Count > 0)
            {
                yield return Complete(spectrum, x, y);
            }
        }

        private static FileSpectrum NewSpectrum()
        {
            return new FileSpectrum { XUnit = XUnit.Nanometers, YUnit = YUnit.Counts, Average = 1 };
        }

        private static FileSpectrum Complete(FileSpectrum spectrum, List<double> x, List<double> y)
        {
            spectrum.X = x.ToArray();
            spectrum.Y = y.ToArray();
            return spectrum;
        }

        private static void SetHeaderValue(FileSpectrum spectrum, string key, string value)
        {
            switch (key)
            {
                case "IntegrationTime":
                    spectrum.IntegrationTime = ParseDouble(value);
                    break;
                case "Average":
                    spectrum.Average = int.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case "XUnit":
                    spectrum.XUnit = (XUnit)Enum.Parse(typeof(XUnit), value);
                    break;
                case "YUnit":
                    spectrum.YUnit = (YUnit)Enum.Parse(typeof(YUnit), value);
                    break;
                case "Timestamp":
                    spectrum.Timestamp = ParseTimestamp(value);
                    break;
            }
        }
    }
}
