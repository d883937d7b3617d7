// Stand-in for the native C++ standard-library types (string, vector of spectra, digital I/O
// handle) that the maker's spectrometer plugins pass across the wrapper boundary. The plugins
// themselves cannot be had; these plain unmanaged structs carry the same data.
using System;
using System.Runtime.InteropServices;
using Garnotix.PSS.Common;

namespace std
{
    /// <summary>
    /// Native string: UTF-16 characters in unmanaged memory.
    /// </summary>
    public unsafe struct wstring
    {
        public char* __data;
        public int __size;

        public static wstring From(string text)
        {
            wstring result = new wstring();
            result.Assign(text);
            return result;
        }

        public wstring* Assign(string text)
        {
            Destroy();
            text = text ?? string.Empty;
            __size = text.Length;
            __data = (char*)Marshal.AllocHGlobal((text.Length + 1) * sizeof(char));
            for (int i = 0; i < text.Length; i++)
            {
                __data[i] = text[i];
            }
            __data[text.Length] = '\0';
            fixed (wstring* self = &this)
            {
                return self;
            }
        }

        public override string ToString()
        {
            return __data == null ? string.Empty : new string(__data, 0, __size);
        }

        public void Destroy()
        {
            if (__data != null)
            {
                Marshal.FreeHGlobal((IntPtr)__data);
            }
            __data = null;
            __size = 0;
        }
    }

    /// <summary>
    /// Native vector of spectrum pointers; the spectra belong to whoever takes them out.
    /// </summary>
    public unsafe struct vector_spectrum
    {
        public Spectrum** __begin;
        public Spectrum** __end;

        public vector_spectrum* Assign(System.Collections.Generic.IList<IntPtr> spectra)
        {
            __begin = (Spectrum**)Marshal.AllocHGlobal(Math.Max(1, spectra.Count) * sizeof(Spectrum*));
            __end = __begin + spectra.Count;
            for (int i = 0; i < spectra.Count; i++)
            {
                __begin[i] = (Spectrum*)spectra[i];
            }
            fixed (vector_spectrum* self = &this)
            {
                return self;
            }
        }

        /// <summary>
        /// Frees the vector itself, not the spectra it points to.
        /// </summary>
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
    /// The spectrometer's digital I/O as heads and multiplexers see it: outputs are written under
    /// a mask, inputs and outputs are read back as (inputs | outputs &lt;&lt; 8).
    /// </summary>
    public unsafe struct digital_io
    {
        public IntPtr device;

        internal SimulatedDevice Device => (SimulatedDevice)GCHandle.FromIntPtr(device).Target;

        public void Write(int mask, int value)
        {
            Device.SetIOOutput(mask, value);
        }

        public int Read(int mask)
        {
            return Device.ReadIO(mask);
        }
    }
}
