// Stand-in for the maker's native spectra file plugins (ASCII, SPC, CPF writers and readers),
// see DESIGN §3.3.
using System;
using System.Runtime.InteropServices;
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

        public static SpectraFileIoBase* Create(SpectraFileFormat format) { throw new NotImplementedException(); }
        public std.ch* Save(std.ch* p0, Spectrum* spectrum) { throw new NotImplementedException(); }
        public std.jg* Load(std.jg* p0, std.ch* path, bool* signalStop) { throw new NotImplementedException(); }
        public Spectrum* LoadRaw(std.ch* path) { throw new NotImplementedException(); }
        public void Destroy() { throw new NotImplementedException(); }
        public static void Delete(SpectraFileIoBase* fileIo) { throw new NotImplementedException(); }
    }

    internal abstract class SpectraFile
    {
    }

    internal class AsciiSpectraFile : SpectraFile
    {
        public void SetParameters(string fileName, string path, FileNameMode fileNameMode, bool append, AsciiHeaderFormat headerFormat, SpectrumFormatAscii spectrumFormat, AsciiDelimiter delimiter, long maximumFileSize) { throw new NotImplementedException(); }
    }

    internal class SpcSpectraFile : SpectraFile
    {
        public void SetParameters(string fileName, string path, FileNameMode fileNameMode, SpectrumFormatSpc spectrumFormat, bool append, long maximumFileSize) { throw new NotImplementedException(); }
    }

    internal class CpfSpectraFile : SpectraFile
    {
        public void SetParameters(string fileName, string path, FileNameMode fileNameMode, bool append, long maximumFileSize, string seriesName, string spectraName, string sampleName, bool convertAbsorbanceToReflectance) { throw new NotImplementedException(); }
    }
}
