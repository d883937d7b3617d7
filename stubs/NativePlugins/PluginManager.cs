// Stand-in for the maker's native plugin manager: it finds the plugin directory and creates the
// stand-in spectrometers, heads, multiplexer, file writers and predictors.
using System;

namespace Garnotix.PSS.Common
{
    public unsafe struct PSSPluginManagerSharedPtrContainer
    {
        public int mUsePSS;

        public static PSSPluginManagerSharedPtrContainer* Create() { throw new NotImplementedException(); }
        public bool Initialize(std.ch* path) { throw new NotImplementedException(); }
        public void Destroy() { throw new NotImplementedException(); }
        public static void Delete(PSSPluginManagerSharedPtrContainer* manager) { throw new NotImplementedException(); }
    }

    public static unsafe class PSSPluginManager
    {
        public static void UsePSS(int use) { throw new NotImplementedException(); }
        public static SpectrometerBase* CreateSpectrometer(SpectrometerModel model) { throw new NotImplementedException(); }
        public static SensorHeadBase* CreateHead(std.ch* name) { throw new NotImplementedException(); }
        public static MultiplexerBase* CreateMultiplexerTTL() { throw new NotImplementedException(); }
        public static SpectraFileIoBase* CreateSpectraFileIo(SpectraFileFormat format)
        {
            return SpectraFileIoBase.Create(format);
        }
    }
}
