/*
 * Wraps a native multiplexer pointer and hands its cleanup to Destroy via Release when disposed.
 */
using System;
using Garnotix.PSS.Common;

namespace PSSPluginsWrappers
{
    public partial class MultiplexerWrapper : IDigitalIOClient, IDisposable
    {
        private unsafe MultiplexerBase* m_multiplexer;
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
                this.Release();
            else
            {
                this.Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Called after Dispose(true) has released, so the runtime will not run a finalizer on
            // an object already cleaned up.
            GC.SuppressFinalize(this);
        }

        private void Release()
        {
            this.Destroy();
        }
    }
}
