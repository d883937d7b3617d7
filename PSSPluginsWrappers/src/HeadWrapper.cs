/*
 * Holds a native sensor head pointer and frees it through the dispose pattern, going from Dispose
 * to Release to Destroy.
 */
using System;
using Garnotix.PSS.Common;

namespace PSSPluginsWrappers
{
    public partial class HeadWrapper : IDigitalIOClient, IDisposable
    {
        private unsafe SensorHeadBase* m_head;

        private HeadState m_headState;

        protected virtual void Dispose(bool disposing)
        {
            // Both branches release, so cleanup does not depend on the flag.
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
            GC.SuppressFinalize(this);
        }

        private void Release()
        {
            this.Destroy();
        }
    }
}
