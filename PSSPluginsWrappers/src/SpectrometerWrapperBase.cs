/*
 * Abstract base that exposes a native spectrometer's state to .NET: the available-spectra count,
 * the connection-lost flag, masked digital IO reads and property-change notification. All four
 * native pointers start null and only the spectrometer is set by the protected constructor, so
 * AvailableSpectra reports 0 until m_availableSpectra is assigned. Disposal goes through Release
 * to Destroy on either Dispose path.
 */
using System.ComponentModel;
using System;
using System.Runtime.CompilerServices;
using PSSPluginsWrappers;
using Garnotix.PSS.Common;

namespace PSSPluginsWrappers
{
    public abstract partial class SpectrometerWrapperBase : IDisposable
    {
        private unsafe SpectrometerBase* m_spectrometer;
        private unsafe NativeConnectionLostCallbackFunctor* m_callbackFunctor;
        private unsafe uint* m_availableSpectra;
        private unsafe void* m_lock;
        /// <summary>
        /// The Synchronized option makes adding and removing handlers lock on this instance.
        /// </summary>
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event PropertyChangedEventHandler PropertyChanged;
        protected unsafe SpectrometerWrapperBase(SpectrometerBase* spectrometer) : this()
        {
            this.m_spectrometer = spectrometer;
        }
        protected unsafe SpectrometerWrapperBase()
        {
            this.m_spectrometer = null;
            this.m_callbackFunctor = null;
            this.m_availableSpectra = null;
            this.m_lock = null;
        }
        public unsafe int AvailableSpectra
        {
            get
            {
                return m_availableSpectra == null ? 0 : (int)(*m_availableSpectra);
            }
        }
        protected unsafe SpectrometerBase* Spectrometer
        {
            get
            {
                return m_spectrometer;
            }
        }
        public unsafe bool ConnectionLost
        {
            get
            {
                // False without a spectrometer; otherwise true for any nonzero native flag.
                return (m_spectrometer == null) || m_spectrometer->connectionLost == 0 ? false : true;
            }
        }
        public void NotifyPropertyChanged()
        {
            PropertyChangedEventHandler handler;
            // A null property name tells listeners that all properties may have changed.
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(null);
            // Copying the delegate first keeps a concurrent unsubscribe from nulling it between
            // the check and the call.
            handler = PropertyChanged;
            if (handler != null)
                handler(this, args);
            return;
        }
        public int GetIOInput(int mask)
        {
            // Only the low byte of mask goes to ReadIO, and only the low byte of the result comes
            // back; mask 0x1FF is read as 0xFF.
            return (byte)ReadIO((byte)mask);
        }

        public virtual int GetIOOutput(int mask)
        {
            // Output bits sit in the high byte: mask 0x03 becomes 0x0300, and a read of 0x0200
            // shifts back to 0x02.
            return (byte)((ushort)ReadIO((ushort)((byte)mask << 8)) >> 8);
        }
        protected abstract void SetParameters(double time, bool dark, bool reference, int average);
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
        [SpecialName]
        protected void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Unlike NotifyPropertyChanged, this passes the given sender and arguments through
            // unchanged.
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(sender, e);
        }
    }
}
