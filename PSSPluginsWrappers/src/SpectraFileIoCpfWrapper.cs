/*
 * Fulfils ISpectraFileIo over a native SpectraFileIoBase pointer. Save, Load and LoadRaw each pass
 * this instance to the matching PSSSpectrumWrapper method, and Dispose reaches Destroy through
 * Release.
 */
using System;
using System.Collections.ObjectModel;
using Garnotix.PSS.Common;

namespace PSSPluginsWrappers
{
    public partial class SpectraFileIoCpfWrapper : ISpectraFileIo, IDisposable
    {
        private unsafe SpectraFileIoBase* m_spectraFileIo;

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
            this.Destroy();
        }

        public string Save(PSSSpectrumWrapper spectrumWrapper)
        {
            return spectrumWrapper.Save(this);
        }

        /// <summary>
        /// The stop flag is passed on by reference, so the caller sees any change Load makes to it.
        /// </summary>
        public Collection<PSSSpectrumWrapper> Load(string fileName, ref bool signalStop)
        {
            return PSSSpectrumWrapper.Load(fileName, this, ref signalStop);
        }

        public PSSSpectrumWrapper LoadRaw(string fileName)
        {
            return PSSSpectrumWrapper.LoadRaw(fileName, this);
        }
    }
}
