// Stand-in for the maker's native sensor-head and TTL-multiplexer plugins: they switch the
// head's reference and the multiplexer's channel through the spectrometer's digital I/O.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Garnotix.PSS.Common
{
    public unsafe struct SensorHeadBase
    {
        /// <summary>
        /// Waiting time of a head set up with 0 s.
        /// </summary>
        private const double DefaultWaitingTime = 0.1;

        public std.digital_io* io;
        public std.wstring type;
        public std.wstring serial;
        public double waitingTime;
        public int inPattern;
        public int outPattern;
        public int patternMask;

        /// <summary>
        /// A head of the given type (HA03, HB01, HCRX); null for another name.
        /// </summary>
        public static SensorHeadBase* Create(string name)
        {
            if (name != "HA03" && name != "HB01" && name != "HCRX")
            {
                return null;
            }
            SensorHeadBase* result = (SensorHeadBase*)Marshal.AllocHGlobal(sizeof(SensorHeadBase));
            *result = new SensorHeadBase();
            result->type.Assign(name);
            result->serial.Assign("SIM-" + name);
            return result;
        }

        public void SetParameters(double waitingTime, int inPattern, int outPattern, int patternMask)
        {
            this.waitingTime = waitingTime;
            this.inPattern = inPattern;
            this.outPattern = outPattern;
            this.patternMask = patternMask;
        }

        /// <summary>
        /// Writes the in pattern (internal reference) or the out pattern under the mask, then
        /// waits for the head to switch.
        /// </summary>
        public void UseInternalRef(bool use)
        {
            io->Write(patternMask, use ? inPattern : outPattern);
            Thread.Sleep(TimeSpan.FromSeconds(waitingTime > 0 ? waitingTime : DefaultWaitingTime));
        }

        public void Destroy()
        {
            type.Destroy();
            serial.Destroy();
        }

        /// <summary>
        /// Frees the memory of a head after Destroy.
        /// </summary>
        public static void Delete(SensorHeadBase* head)
        {
            Marshal.FreeHGlobal((IntPtr)head);
        }
    }

    public unsafe struct MultiplexerBase
    {
        public std.digital_io* io;
        public double waitingTime;
        public int patternMask;
        public int checkInput;
        public int* patterns;
        public int patternCount;

        public static MultiplexerBase* Create()
        {
            MultiplexerBase* result = (MultiplexerBase*)Marshal.AllocHGlobal(sizeof(MultiplexerBase));
            *result = new MultiplexerBase();
            return result;
        }

        public void SetParameters(double waitingTime, int patternMask, int checkInput, IList<int> patterns)
        {
            FreePatterns();
            this.waitingTime = waitingTime;
            this.patternMask = patternMask;
            this.checkInput = checkInput;
            this.patterns = (int*)Marshal.AllocHGlobal(Math.Max(1, patterns.Count) * sizeof(int));
            patternCount = patterns.Count;
            for (int i = 0; i < patterns.Count; i++)
            {
                this.patterns[i] = patterns[i];
            }
        }

        /// <summary>
        /// Writes the channel's pattern under the mask and waits; a non-zero check input must then
        /// read back set.
        /// </summary>
        public void PutCurrentChannel(int channel)
        {
            if (channel < 0 || channel >= patternCount)
            {
                throw new ArgumentOutOfRangeException(nameof(channel), channel, "The multiplexer has no pattern for this channel");
            }
            io->Write(patternMask, patterns[channel]);
            Thread.Sleep(TimeSpan.FromSeconds(waitingTime));
            if (checkInput != 0 && io->Read(checkInput) == 0)
            {
                throw new InvalidOperationException("The multiplexer did not confirm the switch to channel " + channel);
            }
        }

        public void Destroy()
        {
            FreePatterns();
        }

        /// <summary>
        /// Frees the memory of a multiplexer after Destroy.
        /// </summary>
        public static void Delete(MultiplexerBase* multiplexer)
        {
            Marshal.FreeHGlobal((IntPtr)multiplexer);
        }

        private void FreePatterns()
        {
            if (patterns != null)
            {
                Marshal.FreeHGlobal((IntPtr)patterns);
            }
            patterns = null;
            patternCount = 0;
        }
    }
}
