// Stand-in for the maker's native CPF file plugin. The CPF format of the third-party engine has
// no public description, so this writes and reads a plain XML layout of its own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PSSPluginsWrappers;

namespace Garnotix.PSS.Common
{
    /// <summary>
    /// Root element Cpf with one Spectrum element per saved spectrum:
    /// &lt;Spectrum SeriesName SpectraName SampleName XUnit YUnit IntegrationTime Average
    /// Timestamp&gt;&lt;X&gt;x values&lt;/X&gt;&lt;Y&gt;y values&lt;/Y&gt;&lt;/Spectrum&gt;,
    /// the values separated by spaces. Other elements (a model file's Calibration elements) are
    /// left to their readers.
    /// </summary>
    internal class CpfSpectraFile : SpectraFile
    {
        private const string RootName = "Cpf";
        private const string SpectrumName = "Spectrum";

        private string m_seriesName;
        private string m_spectraName;
        private string m_sampleName;
        private bool m_convertAbsorbanceToReflectance;

        protected override string Extension => ".cpf";

        public void SetParameters(string fileName, string path, FileNameMode fileNameMode, bool append, long maximumFileSize, string seriesName, string spectraName, string sampleName, bool convertAbsorbanceToReflectance)
        {
            SetFileParameters(fileName, path, fileNameMode, append, maximumFileSize);
            m_seriesName = seriesName;
            m_spectraName = spectraName;
            m_sampleName = sampleName;
            m_convertAbsorbanceToReflectance = convertAbsorbanceToReflectance;
        }

        protected override byte[] Compose(FileSpectrum spectrum, string existingFile)
        {
            XDocument document = existingFile == null ? new XDocument(new XElement(RootName)) : Open(existingFile);
            if (m_convertAbsorbanceToReflectance && spectrum.YUnit == YUnit.Absorbance)
            {
                spectrum.Y = spectrum.Y.Select(a => Math.Pow(10, -a)).ToArray();
                spectrum.YUnit = YUnit.Reflectance;
            }
            document.Root.Add(new XElement(SpectrumName,
                new XAttribute("SeriesName", m_seriesName ?? string.Empty),
                new XAttribute("SpectraName", m_spectraName ?? string.Empty),
                new XAttribute("SampleName", m_sampleName ?? string.Empty),
                new XAttribute("XUnit", spectrum.XUnit),
                new XAttribute("YUnit", spectrum.YUnit),
                new XAttribute("IntegrationTime", Format(spectrum.IntegrationTime)),
                new XAttribute("Average", spectrum.Average),
                new XAttribute("Timestamp", FormatTimestamp(spectrum.Timestamp)),
                new XElement("X", string.Join(" ", spectrum.X.Select(Format))),
                new XElement("Y", string.Join(" ", spectrum.Y.Select(Format)))));
            using (MemoryStream stream = new MemoryStream())
            {
                document.Save(stream);
                return stream.ToArray();
            }
        }

        protected override IEnumerable<FileSpectrum> Read(string fileName)
        {
            foreach (XElement element in Open(fileName).Root.Elements(SpectrumName))
            {
                yield return new FileSpectrum
                {
                    X = ParseValues((string)element.Element("X")),
                    Y = ParseValues((string)element.Element("Y")),
                    XUnit = (XUnit)Enum.Parse(typeof(XUnit), (string)element.Attribute("XUnit")),
                    YUnit = (YUnit)Enum.Parse(typeof(YUnit), (string)element.Attribute("YUnit")),
                    IntegrationTime = ParseDouble((string)element.Attribute("IntegrationTime")),
                    Average = int.Parse((string)element.Attribute("Average"), CultureInfo.InvariantCulture),
                    Timestamp = ParseTimestamp((string)element.Attribute("Timestamp"))
                };
            }
        }

        private static XDocument Open(string fileName)
        {
            XDocument document = XDocument.Load(fileName);
            if (document.Root.Name != RootName)
            {
                throw new InvalidDataException(string.Format("{0} is not a CPF file: its root element is {1}", fileName, document.Root.Name));
            }
            return document;
        }

        private static double[] ParseValues(string text)
        {
            return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(ParseDouble).ToArray();
        }
    }
}
