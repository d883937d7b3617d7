/*
 * Forwards calls from managed code to a native sensor head and a native multiplexer, each held by
 * a raw pointer passed to the constructor. SetIo stores a digital I/O pointer inside the native
 * object. When the pointer comes from a spectrometer's SetDigitalIO, it is the address of that
 * spectrometer's own io field, so it is usable only while that spectrometer's native object
 * exists. Destroy deletes the native object and clears the pointer.
 */
using System.Collections.ObjectModel;
using Garnotix.PSS.Common;

namespace PSSPluginsWrappers
{
    public partial class HeadWrapper
    {
        public unsafe HeadWrapper(SensorHeadBase* head)
        {
            m_head = head;
        }

        /// <summary>
        /// The native serial and type are converted to strings again on every read.
        /// </summary>
        public unsafe HeadDescription Description => new HeadDescription(m_head->serial.ToString(), m_head->type.ToString());

        public override unsafe void SetIo(std.digital_io* io)
        {
            m_head->io = io;
        }

        public unsafe void SetParameters(double waitingTime, int headInPattern, int headOutPattern, int headPatternMask)
        {
            m_head->SetParameters(waitingTime, headInPattern, headOutPattern, headPatternMask);
        }

        public unsafe void UseInternalRef(bool use)
        {
            m_head->UseInternalRef(use);
        }

        private unsafe void Destroy()
        {
            // The native Destroy runs before Delete frees the memory. Clearing the field
            // afterwards makes a second call skip both native calls.
            SensorHeadBase* backing = m_head;
            if (backing != null)
            {
                backing->Destroy();
                SensorHeadBase.Delete(backing);
            }
            m_head = null;
        }
    }

    public partial class MultiplexerWrapper
    {
        public unsafe MultiplexerWrapper(MultiplexerBase* multiplexer)
        {
            m_multiplexer = multiplexer;
        }

        public override unsafe void SetIo(std.digital_io* io)
        {
            m_multiplexer->io = io;
        }

        public unsafe void SetParameters(double waitingTime, int switchingPatternMask, int switchingOperationCheckInput, Collection<int> switchingPatterns)
        {
            m_multiplexer->SetParameters(waitingTime, switchingPatternMask, switchingOperationCheckInput, switchingPatterns);
        }

        public unsafe void PutCurrentChannel(int channel)
        {
            m_multiplexer->PutCurrentChannel(channel);
        }

        private unsafe void Destroy()
        {
            // Same order as for the head: native Destroy, then Delete, then null, so repeated
            // calls do nothing.
            MultiplexerBase* backing = m_multiplexer;
            if (backing != null)
            {
                backing->Destroy();
                MultiplexerBase.Delete(backing);
            }
            m_multiplexer = null;
        }
    }
}
