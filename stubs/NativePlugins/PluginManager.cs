// Stand-in for the maker's native plugin manager: it finds the plugin directory and creates the
// stand-in spectrometers, heads, multiplexer and file writers.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Garnotix.PSS.Common
{
    public unsafe struct PSSPluginManagerSharedPtrContainer
    {
        public int mUsePSS;

        public static PSSPluginManagerSharedPtrContainer* Create()
        {
            PSSPluginManagerSharedPtrContainer* result = (PSSPluginManagerSharedPtrContainer*)Marshal.AllocHGlobal(sizeof(PSSPluginManagerSharedPtrContainer));
            *result = new PSSPluginManagerSharedPtrContainer();
            return result;
        }

        /// <summary>
        /// True when the plugin directory exists (a trailing \ or / is ignored); the manager then
        /// uses the PSS layer until it is destroyed.
        /// </summary>
        public bool Initialize(std.wstring* path)
        {
            if (!Directory.Exists(path->ToString().TrimEnd('\\', '/')))
            {
                return false;
            }
            mUsePSS = 1;
            PSSPluginManager.UsePSS(1);
            return true;
        }

        public void Destroy()
        {
        }

        /// <summary>
        /// Frees the memory of a manager after Destroy.
        /// </summary>
        public static void Delete(PSSPluginManagerSharedPtrContainer* manager)
        {
            Marshal.FreeHGlobal((IntPtr)manager);
        }
    }

    public static unsafe class PSSPluginManager
    {
        /// <summary>
        /// Switches the PSS network layer on or off; the stand-in opens no connection, so there is
        /// nothing to switch.
        /// </summary>
        public static void UsePSS(int use)
        {
        }

        public static SpectrometerBase* CreateSpectrometer(SpectrometerModel model)
        {
            return SpectrometerBase.Create(model);
        }

        /// <summary>
        /// Null for a head name no plugin knows.
        /// </summary>
        public static SensorHeadBase* CreateHead(std.wstring* name)
        {
            return SensorHeadBase.Create(name->ToString());
        }

        public static MultiplexerBase* CreateMultiplexerTTL()
        {
            return MultiplexerBase.Create();
        }

        public static SpectraFileIoBase* CreateSpectraFileIo(SpectraFileFormat format)
        {
            return SpectraFileIoBase.Create(format);
        }
    }
}
