// Stand-in for the maker's native SPC file plugin: writes and reads the published Galactic SPC
// layout (new format 0x4B) with float x values and float y sub-files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using PSSPluginsWrappers;

namespace Garnotix.PSS.Common
{
    /// <summary>
    /// One spectrum is a single sub-file with its x array (XY); appending makes a multifile of
    /// sub-files over the same x. The memo text keeps integration time and units; each sub-file
    /// keeps its average in subscan and its seconds after the header's date in subtime.
    /// </summary>
    internal class SpcSpectraFile : SpectraFile
    {
        private const int HeaderSize = 512;
        private const int SubheaderSize = 32;
        private const byte NewFormat = 0x4B;
        private const byte FloatValues = 0x80;
        private const byte FlagMultifile = 0x04;
        private const byte FlagXyxys = 0x40;
        private const byte FlagXValues = 0x80;
        private const int MemoOffset = 88;
        private const int MemoSize = 130;

        /// <summary>
        /// fxtype codes: diode number, meters, nanometers, wavenumber (1/cm), Raman shift (1/cm).
        /// </summary>
        private static readonly Dictionary<XUnit, byte> s_xTypes = new Dictionary<XUnit, byte>
        {
            { XUnit.Pixel, 16 }, { XUnit.Meters, 28 }, { XUnit.Nanometers, 3 }, { XUnit.Wavenumber, 1 }, { XUnit.Ramanshift, 13 }
        };

        /// <summary>
        /// fytype codes: counts, intensity, transmission, reflectance, absorbance, Kubelka-Munk,
        /// percent.
        /// </summary>
        private static readonly Dictionary<YUnit, byte> s_yTypes = new Dictionary<YUnit, byte>
        {
            { YUnit.Counts, 4 }, { YUnit.CountsPerSecond, 12 }, { YUnit.Transmittance, 128 }, { YUnit.Reflectance, 129 },
            { YUnit.Absorbance, 2 }, { YUnit.KubelkaMunk, 3 }, { YUnit.PercentOfMaximum, 11 }
        };

        protected override string Extension => ".spc";

        public void SetParameters(string fileName, string path, FileNameMode fileNameMode, SpectrumFormatSpc spectrumFormat, bool append, long maximumFileSize)
        {
            SetFileParameters(fileName, path, fileNameMode, append, maximumFileSize);
        }

        protected override byte[] Compose(FileSpectrum spectrum, string existingFile)
        {
            List<FileSpectrum> spectra = existingFile == null ? new List<FileSpectrum>() : Read(existingFile).ToList();
            FileSpectrum first = spectra.FirstOrDefault() ?? spectrum;
            if (spectrum.X.Length != first.X.Length || spectrum.X.Where((x, i) => (float)x != (float)first.X[i]).Any()
                || spectrum.XUnit != first.XUnit || spectrum.YUnit != first.YUnit || spectrum.IntegrationTime != first.IntegrationTime)
            {
                throw new InvalidOperationException(string.Format("The spectrum differs from those in {0} in x values, units or integration time", existingFile));
            }
            spectra.Add(spectrum);

            DateTime date = DateTime.FromFileTime(first.Timestamp);
            date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, DateTimeKind.Local);
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write((byte)(spectra.Count > 1 ? FlagXValues | FlagMultifile : FlagXValues));
                writer.Write(NewFormat);
                writer.Write((byte)0);
                writer.Write(FloatValues);
                writer.Write(first.X.Length);
                writer.Write(first.X[0]);
                writer.Write(first.X[first.X.Length - 1]);
                writer.Write(spectra.Count);
                writer.Write(s_xTypes[first.XUnit]);
                writer.Write(s_yTypes[first.YUnit]);
                // fztype seconds (the sub-files' subtime), fpost
                writer.Write((byte)4);
                writer.Write((byte)0);
                writer.Write(date.Year << 20 | date.Month << 16 | date.Day << 11 | date.Hour << 6 | date.Minute);
                writer.Write(new byte[MemoOffset - 36]);
                string memo = string.Format("IntegrationTime={0} XUnit={1} YUnit={2}", Format(first.IntegrationTime), first.XUnit, first.YUnit);
                writer.Write(Encoding.ASCII.GetBytes(memo.PadRight(MemoSize, '\0')));
                writer.Write(new byte[HeaderSize - MemoOffset - MemoSize]);
                foreach (double x in first.X)
                {
                    writer.Write((float)x);
                }
                for (int i = 0; i < spectra.Count; i++)
                {
                    writer.Write((byte)0);
                    writer.Write(FloatValues);
                    writer.Write((short)i);
                    writer.Write((float)(DateTime.FromFileTime(spectra[i].Timestamp) - date).TotalSeconds);
                    writer.Write(new byte[12]);
                    writer.Write(spectra[i].Average);
                    writer.Write(new byte[8]);
                    foreach (double y in spectra[i].Y)
                    {
                        writer.Write((float)y);
                    }
                }
            }
            return stream.ToArray();
        }

        protected override IEnumerable<FileSpectrum> Read(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            if (data.Length < HeaderSize || data[1] != NewFormat)
            {
                throw new InvalidDataException(string.Format("{0} is not an SPC file of the new format", fileName));
            }
            if ((data[0] & FlagXValues) == 0 || (data[0] & FlagXyxys) != 0 || data[3] != FloatValues)
            {
                throw new InvalidDataException(string.Format("{0} is not an SPC file of float y values over one x array", fileName));
            }
            int points = BitConverter.ToInt32(data, 4);
            int count = (data[0] & FlagMultifile) != 0 ? BitConverter.ToInt32(data, 24) : 1;
            if (points <= 0 || count <= 0 || data.Length < HeaderSize + 4L * points + count * (SubheaderSize + 4L * points))
            {
                throw new InvalidDataException(string.Format("{0} is shorter than its SPC header says", fileName));
            }
            Dictionary<string, string> memo = Encoding.ASCII.GetString(data, MemoOffset, MemoSize).TrimEnd('\0')
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(item => item.Split('='))
                .Where(item => item.Length == 2)
                .ToDictionary(item => item[0], item => item[1]);
            string text;
            XUnit xUnit = memo.TryGetValue("XUnit", out text) ? (XUnit)Enum.Parse(typeof(XUnit), text) : s_xTypes.First(item => item.Value == data[28]).Key;
            YUnit yUnit = memo.TryGetValue("YUnit", out text) ? (YUnit)Enum.Parse(typeof(YUnit), text) : s_yTypes.First(item => item.Value == data[29]).Key;
            double integrationTime = memo.TryGetValue("IntegrationTime", out text) ? ParseDouble(text) : 0;
            int date = BitConverter.ToInt32(data, 32);
            DateTime? dateTime = date == 0 ? (DateTime?)null : new DateTime(date >> 20, date >> 16 & 0xF, date >> 11 & 0x1F, date >> 6 & 0x1F, date & 0x3F, 0, DateTimeKind.Local);

            double[] x = ReadFloats(data, HeaderSize, points);
            int offset = HeaderSize + 4 * points;
            for (int i = 0; i < count; i++)
            {
                if (data[offset + 1] != FloatValues)
                {
                    throw new InvalidDataException(string.Format("Sub-file {0} of {1} does not hold float values", i, fileName));
                }
                yield return new FileSpectrum
                {
                    X = x.ToArray(),
                    Y = ReadFloats(data, offset + SubheaderSize, points),
                    XUnit = xUnit,
                    YUnit = yUnit,
                    IntegrationTime = integrationTime,
                    Average = BitConverter.ToInt32(data, offset + 20),
                    Timestamp = dateTime.HasValue ? dateTime.Value.AddSeconds(BitConverter.ToSingle(data, offset + 4)).ToFileTime() : 0
                };
                offset += SubheaderSize + 4 * points;
            }
        }

        private static double[] ReadFloats(byte[] data, int offset, int count)
        {
            double[] result = new double[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = BitConverter.ToSingle(data, offset + 4 * i);
            }
            return result;
        }
    }
}
