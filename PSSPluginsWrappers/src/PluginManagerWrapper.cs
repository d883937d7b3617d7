/*
 * Owns a native plug-in manager container; disposing it calls PSSPluginManager.UsePSS(0) when the
 * container's mUsePSS flag is nonzero, then deletes the container and nulls the field.
 */
using System;
using PSSPluginsWrappers;
using Garnotix.PSS.Common;

namespace PSSPluginsWrappers
{
    public partial class PluginManagerWrapper : IDisposable
    {
        private unsafe PSSPluginManagerSharedPtrContainer* m_pm;

        public unsafe PluginManagerWrapper()
        {
            // Starts with no container, so disposing a fresh instance does nothing.
            m_pm = null;
        }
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
            GC.SuppressFinalize(this);
        }

        private void Release()
        {
            Destroy();
        }

        private unsafe void Destroy()
        {
            PSSPluginManagerSharedPtrContainer* manager = m_pm;
            if (manager != null)
            {
                // The flag lives in the container, so it is read before delete frees it.
                if (manager->mUsePSS != 0)
                    PSSPluginManager.UsePSS(0);
                delete(manager);
            }
            m_pm = null;
        }
    }
}
