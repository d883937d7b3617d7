/*
 * Three wrappers, for the ASCII, SPC and CPF spectra file formats, each holding a native
 * SpectraFileIoBase pointer. Save, Load and LoadRaw override the abstract file operations with the
 * pointer signatures that PSSSpectrumWrapper's Save, Load and LoadRaw call, and forward them
 * unchanged to the native object. The caller therefore creates and destroys the path and result
 * strings. Only SetParameters differs per format: it casts the native File member to that format's
 * file type and passes the settings on. Destroy deletes the native object and clears the pointer.
 */
using Garnotix.PSS.Common;

namespace PSSPluginsWrappers
{
    public partial class SpectraFileIoAcsiiWrapper
    {
        public unsafe SpectraFileIoAcsiiWrapper(SpectraFileIoBase* spectraFileIo)
        {
            m_spectraFileIo = spectraFileIo;
        }

        /// <summary>
        /// The settings reach the native file only through the cast to AsciiSpectraFile, so this
        /// wrapper must be built around a file io of the ASCII format, as CreateSpectraFileIoAscii
        /// does.
        /// </summary>
        public unsafe void SetParameters(string fileName, string path, FileNameMode fileNameMode, bool append, AsciiHeaderFormat headerFormat, SpectrumFormatAscii spectrumFormat, AsciiDelimiter delimiter, long maximumFileSize)
        {
            ((AsciiSpectraFile)m_spectraFileIo->File).SetParameters(fileName, path, fileNameMode, append, headerFormat, spectrumFormat, delimiter, maximumFileSize);
        }

        /// <summary>
        /// result is the caller's string slot. PSSSpectrumWrapper.Save reads the returned pointer
        /// and then destroys it.
        /// </summary>
        public override unsafe std.wstring* Save(std.wstring* result, Spectrum* spectrum)
        {
            return m_spectraFileIo->Save(result, spectrum);
        }

        /// <summary>
        /// signalStop is passed on as a pointer, so the caller must keep the flag pinned for the
        /// whole call, as PSSSpectrumWrapper.Load does with fixed.
        /// </summary>
        public override unsafe std.vector_spectrum* Load(std.vector_spectrum* result, std.wstring* path, bool* signalStop)
        {
            return m_spectraFileIo->Load(result, path, signalStop);
        }

        public override unsafe Spectrum* LoadRaw(std.wstring* path)
        {
            return m_spectraFileIo->LoadRaw(path);
        }

        /// <summary>
        /// The native Destroy runs before Delete. Clearing the field makes a second call skip both.
        /// </summary>
        private unsafe void Destroy()
        {
            SpectraFileIoBase* backing = m_spectraFileIo;
            if (backing != null)
            {
                backing->Destroy();
                SpectraFileIoBase.Delete(backing);
            }
            m_spectraFileIo = null;
        }
    }

    public partial class SpectraFileIoSpcWrapper
    {
        public unsafe SpectraFileIoSpcWrapper(SpectraFileIoBase* spectraFileIo)
        {
            m_spectraFileIo = spectraFileIo;
        }

        /// <summary>
        /// The cast to SpcSpectraFile requires a file io made for the SPC format, as
        /// CreateSpectraFileIoSpc makes it.
        /// </summary>
        public unsafe void SetParameters(string fileName, string path, FileNameMode fileNameMode, SpectrumFormatSpc spectrumFormat, bool append, long maximumFileSize)
        {
            ((SpcSpectraFile)m_spectraFileIo->File).SetParameters(fileName, path, fileNameMode, spectrumFormat, append, maximumFileSize);
        }

        public override unsafe std.wstring* Save(std.wstring* result, Spectrum* spectrum)
        {
            return m_spectraFileIo->Save(result, spectrum);
        }

        /// <summary>
        /// Same pass-through as the ASCII wrapper: the pinned stop flag and the path belong to the
        /// caller.
        /// </summary>
        public override unsafe std.vector_spectrum* Load(std.vector_spectrum* result, std.wstring* path, bool* signalStop)
        {
            return m_spectraFileIo->Load(result, path, signalStop);
        }

        public override unsafe Spectrum* LoadRaw(std.wstring* path)
        {
            return m_spectraFileIo->LoadRaw(path);
        }

        private unsafe void Destroy()
        {
            SpectraFileIoBase* backing = m_spectraFileIo;
            if (backing != null)
            {
                backing->Destroy();
                SpectraFileIoBase.Delete(backing);
            }
            m_spectraFileIo = null;
        }
    }

    public partial class SpectraFileIoCpfWrapper
    {
        public unsafe SpectraFileIoCpfWrapper(SpectraFileIoBase* spectraFileIo)
        {
            m_spectraFileIo = spectraFileIo;
        }

        /// <summary>
        /// The cast to CpfSpectraFile requires a file io made for the CPF format, as
        /// CreateSpectraFileIoCpf makes it.
        /// </summary>
        public unsafe void SetParameters(string fileName, string path, FileNameMode fileNameMode, bool append, long maximumFileSize, string seriesName, string spectraName, string sampleName, bool convertAbsorbanceToReflectance)
        {
            ((CpfSpectraFile)m_spectraFileIo->File).SetParameters(fileName, path, fileNameMode, append, maximumFileSize, seriesName, spectraName, sampleName, convertAbsorbanceToReflectance);
        }

        public override unsafe std.wstring* Save(std.wstring* result, Spectrum* spectrum)
        {
            return m_spectraFileIo->Save(result, spectrum);
        }

        public override unsafe std.vector_spectrum* Load(std.vector_spectrum* result, std.wstring* path, bool* signalStop)
        {
            return m_spectraFileIo->Load(result, path, signalStop);
        }

        public override unsafe Spectrum* LoadRaw(std.wstring* path)
        {
            return m_spectraFileIo->LoadRaw(path);
        }

        /// <summary>
        /// Same teardown order as the other two wrappers.
        /// </summary>
        private unsafe void Destroy()
        {
            SpectraFileIoBase* backing = m_spectraFileIo;
            if (backing != null)
            {
                backing->Destroy();
                SpectraFileIoBase.Delete(backing);
            }
            m_spectraFileIo = null;
        }
    }
}
