/*
 * Gives PSSSpectrumWrapper a copy constructor, read-only views of the native spectrum's
 * acquisition data, spectrum arithmetic and file I/O. Each arithmetic operation calls a method on
 * the native Spectrum and wraps the returned pointer in a new PSSSpectrumWrapper instead of
 * changing this one. Save, Load and LoadRaw go through an ISpectraFileIo and convert file names to
 * native wide strings, which finally blocks destroy whether or not the native call throws. The
 * private helpers at the end convert native file times and structured exceptions, and free a
 * native spectrum.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Garnotix.PSS.Common;

namespace PSSPluginsWrappers
{
    public partial class PSSSpectrumWrapper
    {
        /// <summary>
        /// Deep copy: the new wrapper owns a native copy of the source spectrum.
        /// </summary>
        public unsafe PSSSpectrumWrapper(PSSSpectrumWrapper source)
        {
            // A null source throws NullReferenceException here, before any native call.
            this.m_spectrum = source.m_spectrum->Copy();
        }

        #region Properties

        /// <summary>
        /// Integration time in seconds.
        /// </summary>
        public unsafe double IntegrationTime => m_spectrum->integrationTime;

        public unsafe int Average => m_spectrum->average;

        public unsafe Context SpectrumContext => m_spectrum->Info.Context;

        public unsafe SuperSamplingParameters SpectrumResamplingParameters => m_spectrum->Info.Resampling;

        public unsafe SpectrometerProperties SpectrumSpectrometerProperties => m_spectrum->Info.Properties;

        public unsafe SpectrometerDescription SpectrumSpectrometerDescription => m_spectrum->Info.Description;

        public unsafe Collection<string> SpectrumOperation => new Collection<string>(m_spectrum->Info.Operations);

        #endregion

        #region Operations

        public static unsafe bool IsCompatible(double integrationTime, PSSSpectrumWrapper spectrum)
        {
            return spectrum.m_spectrum->IsCompatible(integrationTime);
        }

        public static unsafe double Cosines(PSSSpectrumWrapper first, PSSSpectrumWrapper second)
        {
            return first.m_spectrum->Cosines(second.m_spectrum);
        }

        public unsafe PSSSpectrumWrapper CountsPerSecond()
        {
            return new PSSSpectrumWrapper(m_spectrum->CountsPerSecond());
        }

        public unsafe PSSSpectrumWrapper PercentOfMaximum()
        {
            return new PSSSpectrumWrapper(m_spectrum->PercentOfMaximum());
        }

        public unsafe PSSSpectrumWrapper WithXUnit(XUnit unit, SuperSamplingParameters superSamplingParameters)
        {
            return new PSSSpectrumWrapper(m_spectrum->WithXUnit(unit, superSamplingParameters));
        }

        public unsafe PSSSpectrumWrapper WithY(YUnit unit, Collection<double> values)
        {
            return new PSSSpectrumWrapper(m_spectrum->WithY(unit, values));
        }

        public unsafe PSSSpectrumWrapper WithSpectrometerProperties(SpectrometerProperties properties)
        {
            return new PSSSpectrumWrapper(m_spectrum->WithSpectrometerProperties(properties));
        }

        /// <summary>
        /// This operation and each one below it reads the argument's native pointer directly, so a
        /// null argument wrapper throws NullReferenceException before the native code runs.
        /// </summary>
        public unsafe PSSSpectrumWrapper Subtract(PSSSpectrumWrapper spectrum)
        {
            return new PSSSpectrumWrapper(m_spectrum->Subtract(spectrum.m_spectrum));
        }

        public unsafe PSSSpectrumWrapper Transmittance(PSSSpectrumWrapper reference)
        {
            return new PSSSpectrumWrapper(m_spectrum->Transmittance(reference.m_spectrum));
        }

        public unsafe PSSSpectrumWrapper Reflectance(PSSSpectrumWrapper reference)
        {
            return new PSSSpectrumWrapper(m_spectrum->Reflectance(reference.m_spectrum));
        }

        public unsafe PSSSpectrumWrapper Absorbance(PSSSpectrumWrapper reference)
        {
            return new PSSSpectrumWrapper(m_spectrum->Absorbance(reference.m_spectrum));
        }

        public unsafe PSSSpectrumWrapper KubelkaMunk(PSSSpectrumWrapper reference)
        {
            return new PSSSpectrumWrapper(m_spectrum->KubelkaMunk(reference.m_spectrum));
        }

        public unsafe PSSSpectrumWrapper RawFromReflectance(PSSSpectrumWrapper reference)
        {
            return new PSSSpectrumWrapper(m_spectrum->RawFromReflectance(reference.m_spectrum));
        }

        public unsafe PSSSpectrumWrapper RawFromAbsorbance(PSSSpectrumWrapper reference)
        {
            return new PSSSpectrumWrapper(m_spectrum->RawFromAbsorbance(reference.m_spectrum));
        }

        #endregion

        #region Files

        public unsafe string Save(ISpectraFileIo fileIo)
        {
            std.wstring name = new std.wstring();
            // The native Save fills the string at the address passed first and returns a pointer
            // to its result.
            std.wstring* result = fileIo.Save(&name, m_spectrum);
            try
            {
                // The text is copied into a managed string before the finally block destroys the
                // native one, so the returned value stays valid.
                return result->ToString();
            }
            finally
            {
                result->Destroy();
            }
        }

        public static unsafe Collection<PSSSpectrumWrapper> Load(string fileName, ISpectraFileIo fileIo, ref bool signalStop)
        {
            std.wstring path = std.wstring.From(fileName);
            std.vector_spectrum spectra = new std.vector_spectrum();
            try
            {
                // Pinning keeps the caller's flag at a fixed address for as long as the native
                // Load holds the pointer, so the native side can read the flag while it loads.
                fixed (bool* stop = &signalStop)
                {
                    std.vector_spectrum* result = fileIo.Load(&spectra, &path, stop);
                    Collection<PSSSpectrumWrapper> list = new Collection<PSSSpectrumWrapper>();
                    // Each element pointer from __begin up to __end becomes its own wrapper. An
                    // empty vector gives an empty collection.
                    for (Spectrum** item = result->__begin; item < result->__end; item++)
                    {
                        list.Add(new PSSSpectrumWrapper(*item));
                    }
                    // The vector is destroyed only after every element pointer has been wrapped.
                    result->Destroy();
                    return list;
                }
            }
            finally
            {
                path.Destroy();
            }
        }

        public static unsafe PSSSpectrumWrapper LoadRaw(string fileName, ISpectraFileIo fileIo)
        {
            std.wstring path = std.wstring.From(fileName);
            try
            {
                // Whatever pointer the native LoadRaw returns is wrapped as it is. The path string
                // is destroyed in finally even if the call throws.
                return new PSSSpectrumWrapper(fileIo.LoadRaw(&path));
            }
            finally
            {
                path.Destroy();
            }
        }

        #endregion

        private static DateTime ConvertToDateTime(long fileTime)
        {
            // Reads the value as a Windows file time, counted in 100-nanosecond intervals, and
            // returns it as local time. A negative value throws ArgumentOutOfRangeException.
            return DateTime.FromFileTime(fileTime);
        }

        private static Exception ConvertToException(SEHException e)
        {
            // Rethrowable as a WarningException with the same message, with the native exception
            // kept as InnerException.
            return new WarningException(e.Message, e);
        }

        private static unsafe void delete(Spectrum* spectrum)
        {
            Spectrum.Delete(spectrum);
        }
    }
}
