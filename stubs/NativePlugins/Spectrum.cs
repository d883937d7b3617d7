// Stand-in for the native spectrum of the maker's spectrometer plugins (namespace
// Garnotix.PSS.Common). The plugins cannot be had; this unmanaged struct holds the same data and
// does the spectrum arithmetic that the managed PSSSpectrumWrapper forwards to it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using PSSPluginsWrappers;

namespace Garnotix.PSS.Common
{
    /// <summary>
    /// Native vector of doubles.
    /// </summary>
    public unsafe struct vector_double
    {
        public double* __begin;
        public double* __end;

        public int Count => (int)(__end - __begin);

        public static vector_double From(IList<double> values)
        {
            vector_double result = new vector_double();
            result.__begin = (double*)Marshal.AllocHGlobal(Math.Max(1, values.Count) * sizeof(double));
            result.__end = result.__begin + values.Count;
            for (int i = 0; i < values.Count; i++)
            {
                result.__begin[i] = values[i];
            }
            return result;
        }

        public double[] ToArray()
        {
            double[] result = new double[Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = __begin[i];
            }
            return result;
        }

        public void Destroy()
        {
            if (__begin != null)
            {
                Marshal.FreeHGlobal((IntPtr)__begin);
            }
            __begin = null;
            __end = null;
        }
    }

    /// <summary>
    /// The managed part of a native spectrum: its context, spectrometer, resampling and the
    /// operations applied to it.
    /// </summary>
    internal class SpectrumInfo
    {
        public Context Context;
        public SpectrometerDescription Description;
        public SpectrometerProperties Properties;
        public SuperSamplingParameters Resampling;
        public Collection<string> Operations = new Collection<string>();

        /// <summary>
        /// A copy for a spectrum derived from this one, with the operation appended.
        /// </summary>
        public SpectrumInfo Derive(string operation)
        {
            SpectrumInfo result = (SpectrumInfo)MemberwiseClone();
            result.Operations = new Collection<string>(Operations.ToList());
            if (operation != null)
            {
                result.Operations.Add(operation);
            }
            return result;
        }
    }

    public unsafe partial struct Spectrum
    {
        public vector_double wavelengths;
        public vector_double values;
        public XUnit xUnit;
        public YUnit yUnit;
        /// <summary>
        /// UTC FILETIME of the acquisition.
        /// </summary>
        public long timestamp;
        public double sensorTemperature;
        /// <summary>
        /// Integration time in seconds.
        /// </summary>
        public double integrationTime;
        public int average;
        /// <summary>
        /// GCHandle of the SpectrumInfo.
        /// </summary>
        public IntPtr info;

        internal SpectrumInfo Info => (SpectrumInfo)GCHandle.FromIntPtr(info).Target;

        internal static Spectrum* Create(IList<double> x, IList<double> y, XUnit xUnit, YUnit yUnit, double integrationTime, int average, long timestamp, double sensorTemperature, SpectrumInfo info)
        {
            Spectrum* result = (Spectrum*)Marshal.AllocHGlobal(sizeof(Spectrum));
            result->wavelengths = vector_double.From(x);
            result->values = vector_double.From(y);
            result->xUnit = xUnit;
            result->yUnit = yUnit;
            result->integrationTime = integrationTime;
            result->average = average;
            result->timestamp = timestamp;
            result->sensorTemperature = sensorTemperature;
            result->info = GCHandle.ToIntPtr(GCHandle.Alloc(info));
            return result;
        }

        /// <summary>
        /// A new spectrum like this one with other x and y values and units.
        /// </summary>
        internal Spectrum* With(IList<double> x, IList<double> y, XUnit newXUnit, YUnit newYUnit, SpectrumInfo newInfo)
        {
            return Create(x, y, newXUnit, newYUnit, integrationTime, average, timestamp, sensorTemperature, newInfo);
        }

        public Spectrum* Copy()
        {
            return With(wavelengths.ToArray(), values.ToArray(), xUnit, yUnit, Info.Derive(null));
        }

        public double GetMaximumValue()
        {
            return values.ToArray().Max();
        }

        public void Destroy()
        {
            wavelengths.Destroy();
            values.Destroy();
            if (info != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(info).Free();
            }
            info = IntPtr.Zero;
        }

        /// <summary>
        /// Frees the memory of a spectrum after Destroy.
        /// </summary>
        public static void Delete(Spectrum* spectrum)
        {
            Marshal.FreeHGlobal((IntPtr)spectrum);
        }

        /// <summary>
        /// Destroys and deletes a spectrum the stand-in made and no wrapper owns; null is ignored.
        /// </summary>
        internal static void Free(Spectrum* spectrum)
        {
            if (spectrum != null)
            {
                spectrum->Destroy();
                Delete(spectrum);
            }
        }
    }
}
