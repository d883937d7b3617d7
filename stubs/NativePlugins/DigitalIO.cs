// Stand-in for the maker's native sensor-head and TTL-multiplexer plugins: they switch the
// head's reference and the multiplexer's channel through the spectrometer's digital I/O.
using System;
using System.Collections.Generic;

namespace Garnotix.PSS.Common
{
    public unsafe struct SensorHeadBase
    {
        public std.eu* io;
        public std.ch type;
        public std.ch serial;

        public void SetParameters(double waitingTime, int inPattern, int outPattern, int patternMask) { throw new NotImplementedException(); }
        public void UseInternalRef(bool use) { throw new NotImplementedException(); }
        public void Destroy() { throw new NotImplementedException(); }
        public static void Delete(SensorHeadBase* head) { throw new NotImplementedException(); }
    }

    public unsafe struct MultiplexerBase
    {
        public std.eu* io;

        public void SetParameters(double waitingTime, int patternMask, int checkInput, IList<int> patterns) { throw new NotImplementedException(); }
        public void PutCurrentChannel(int channel) { throw new NotImplementedException(); }
        public void Destroy() { throw new NotImplementedException(); }
        public static void Delete(MultiplexerBase* multiplexer) { throw new NotImplementedException(); }
    }
}
