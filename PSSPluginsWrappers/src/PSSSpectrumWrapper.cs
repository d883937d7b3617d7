/*
 * Gives managed access to a native spectrum record: validity, unit mapping, point list, timestamp,
 * maximum and sensor temperature, each read from the pointer on every call. A wrapper may hold no
 * spectrum, and the getters then return a fallback (false, null, MinValue, NaN, Nanometers,
 * Counts) without touching native memory. Disposal runs the native Destroy, deletes the record and
 * nulls the pointer, after which all getters take those fallbacks.
 */
using System.Collections.ObjectModel;
using System;
using System.Runtime.InteropServices;
using PSSPluginsWrappers;
using Garnotix.PSS.Common;

namespace PSSPluginsWrappers
{
    public partial class PSSSpectrumWrapper : IDisposable
    {
        private unsafe Spectrum* m_spectrum;

        /// <summary>
        /// Takes ownership of the native spectrum: Dispose will destroy and delete it, so it must
        /// not be freed elsewhere.
        /// </summary>
        public unsafe PSSSpectrumWrapper(Spectrum* spectrum)
        {
            this.m_spectrum = spectrum;
        }

        /// <summary>
        /// An empty wrapper; it stays invalid and every getter returns its fallback value.
        /// </summary>
        public unsafe PSSSpectrumWrapper()
        {
            this.m_spectrum = null;
        }
  
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
                Destroy();
            else
            {
                this.Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private unsafe void Release()
        {
            Destroy();
        }


        /// <summary>
        /// Exposes the native pointer itself; it is null once the wrapper is disposed, and a copy
        /// taken earlier then points at freed memory.
        /// </summary>
        public unsafe Spectrum* RawSpectrum
        {
            get
            {
                return m_spectrum;
            }
        }

        public unsafe bool IsValid
        {
            get
            {
                // Valid only with a spectrum whose wavelength and value vectors are both
                // non-empty, meaning begin differs from end.
                if(this == null || m_spectrum == null || m_spectrum->wavelengths.__begin  == m_spectrum->wavelengths.__end || m_spectrum->values.__begin == m_spectrum->values.__end)
                    return false;
                else
                    return true;
            }
        }

        public XUnit XUnit
        {
            get
            {
                return GetXUnit();
            }
        }

        public YUnit YUnit
        {
            get
            {
                return GetYUnit();
            }
        }

        public unsafe Collection<SpectrumData> SpectrumPoints
        {
            get
            {
                // Returns null rather than an empty collection for an invalid spectrum.
                if(!IsValid)
                    return null;
                Collection<SpectrumData> data = new Collection<SpectrumData>();
                uint n = 0;
                // The count comes from the wavelength vector alone; for 3 wavelengths the loop
                // pairs wavelengths[0..2] with values[0..2], so values needs at least as many
                // entries.
                while (n < m_spectrum->wavelengths.__end - m_spectrum->wavelengths.__begin)
                {
                    data.Add(new SpectrumData(m_spectrum->wavelengths.__begin[n], m_spectrum->values.__begin[n]));
                    n++;
                }
                return data;
            }
        }

        public unsafe DateTime Timestamp
        {
            get
            {
                if (m_spectrum == null)
                    return DateTime.MinValue;
                return ConvertToDateTime(m_spectrum->timestamp);
            }
        }

        public unsafe double MaximumValue
        {
            get
            {
                // NaN marks a missing spectrum, as for the sensor temperature.
                if (m_spectrum == null)
                    return double.NaN;
                // A native failure surfaces as SEHException and is rethrown as whatever
                // ConvertToException builds.
                try
                {
                    return m_spectrum->GetMaximumValue();
                }
                catch (SEHException e)
                {
                    throw ConvertToException(e);
                }
            }
        }

        public unsafe double SensorTemperature
        {
            get
            {
                // NaN when there is no spectrum, otherwise the native field as stored.
                return m_spectrum == null ? double.NaN : m_spectrum->sensorTemperature;
            }
        }

        // Destroys the native spectrum
        private unsafe void Destroy()
        {
            try
            {
                ;
            }
            finally
            {
                // Runs the native Destroy before delete, then nulls the field so a repeated
                // Dispose finds nothing to free.
                Spectrum* backing = m_spectrum;
                if (backing != null)
                {
                    backing->Destroy();
                    delete(backing);
                }
                m_spectrum = null;
            }
        }

        private unsafe XUnit GetXUnit()
        {
            // With no spectrum the unit falls back to Nanometers instead of throwing.
            if (m_spectrum == null)
                return XUnit.Nanometers;
            switch (m_spectrum->xUnit)
            {
                case PSSPluginsWrappers.XUnit.Pixel:
                    return XUnit.Pixel;
                case PSSPluginsWrappers.XUnit.Meters:
                    return XUnit.Meters;
                case PSSPluginsWrappers.XUnit.Nanometers:
                    return XUnit.Nanometers;
                case PSSPluginsWrappers.XUnit.Wavenumber:
                    return XUnit.Wavenumber;
                case PSSPluginsWrappers.XUnit.Ramanshift:
                    return XUnit.Ramanshift;
                // A native unit outside the five handled values makes the XUnit property throw
                // ArgumentException.
                default:
                    throw new ArgumentException("Unknown XUnit");
            }
        }

        private unsafe YUnit GetYUnit()
        {
            // Counts is the fallback with no spectrum; seven native units are mapped by name and
            // any other throws ArgumentException.
            if (m_spectrum == null)
                return YUnit.Counts;
            switch (m_spectrum->yUnit)
            {
                case PSSPluginsWrappers.YUnit.Counts:
                    return YUnit.Counts;
                case PSSPluginsWrappers.YUnit.CountsPerSecond:
                    return YUnit.CountsPerSecond;
                case PSSPluginsWrappers.YUnit.Transmittance:
                    return YUnit.Transmittance;
                case PSSPluginsWrappers.YUnit.Reflectance:
                    return YUnit.Reflectance;
                case PSSPluginsWrappers.YUnit.Absorbance:
                    return YUnit.Absorbance;
                case PSSPluginsWrappers.YUnit.KubelkaMunk:
                    return YUnit.KubelkaMunk;
                case PSSPluginsWrappers.YUnit.PercentOfMaximum:
                    return YUnit.PercentOfMaximum;
                default:
                    throw new ArgumentException("Unknown YUnit");
            }
        }

    }
}
