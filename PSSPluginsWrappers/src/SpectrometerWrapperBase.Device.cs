/*
 * Forwards the device calls of a spectrometer wrapper to its native SpectrometerBase, mostly
 * through its Device member. Initialize sets up the device at the given address and only then
 * points m_availableSpectra at the native availableSpectra field. A measurement runs
 * StartAcquisition, then GetSpectrum repeatedly, then StopAcquisition. GetSpectrum raises a
 * property change for each spectrum it returns. Destroy deletes the native object and clears both
 * pointers, since m_availableSpectra points inside it.
 */
using System;
using Garnotix.PSS.Common;

namespace PSSPluginsWrappers
{
    public abstract partial class SpectrometerWrapperBase
    {
        #region Properties

        /// <summary>
        /// Any nonzero native value counts as an overrun.
        /// </summary>
        public unsafe bool BufferOverrun => m_spectrometer->bufferOverrun != 0;

        public unsafe double MinimalIntegrationTime => m_spectrometer->Device.MinimalIntegrationTime;

        public unsafe double MaximalIntegrationTime => m_spectrometer->Device.MaximalIntegrationTime;

        public unsafe double SensorTemperature => m_spectrometer->Device.SensorTemperature;

        public unsafe SpectrometerDescription Description => m_spectrometer->Device.Description;

        #endregion

        #region Methods

        public unsafe void Initialize(string address)
        {
            std.wstring native = std.wstring.From(address);
            try
            {
                m_spectrometer->Device.Initialize(&native);
                // Set only after the native Initialize returns, so if that call throws, the field
                // keeps its earlier value.
                m_availableSpectra = &m_spectrometer->availableSpectra;
            }
            finally
            {
                native.Destroy();
            }
        }

        /// <summary>
        /// Virtual, unlike GetIOOutputConfig, so a derived wrapper can report its inputs
        /// differently.
        /// </summary>
        public virtual unsafe int GetIOInputConfig()
        {
            return m_spectrometer->Device.InputPorts;
        }

        public unsafe int GetIOOutputConfig()
        {
            return m_spectrometer->Device.OutputPorts;
        }

        public unsafe void SetDigitalIO(IDigitalIOClient client)
        {
            // Hands the client the address of this spectrometer's io field. HeadWrapper and
            // MultiplexerWrapper store that address, so it is valid only until Destroy deletes the
            // native spectrometer.
            client.SetIo(&m_spectrometer->io);
        }

        /// <summary>
        /// Sets the measurement parameters of the model, then starts a block of count spectra
        /// (0 = endless), one every period seconds at the least.
        /// </summary>
        public unsafe void StartAcquisition(double time, bool dark, bool reference, int average, int count, double period)
        {
            // The parameters are set before the native start call, so the block is measured with
            // them.
            SetParameters(time, dark, reference, average);
            m_spectrometer->Device.StartAcquisition(count, period);
        }

        public unsafe void StopAcquisition(bool clear)
        {
            m_spectrometer->Device.StopAcquisition(clear);
        }

        /// <summary>
        /// Waits for the next spectrum of the block (newest: the latest ready one); null once the
        /// block is done or stopped.
        /// </summary>
        public unsafe PSSSpectrumWrapper GetSpectrum(bool newest)
        {
            Spectrum* spectrum = m_spectrometer->Device.GetSpectrum(newest);
            if (spectrum == null)
            {
                return null;
            }
            // Raised only when a spectrum arrived, before its wrapper is returned.
            NotifyPropertyChanged();
            return new PSSSpectrumWrapper(spectrum);
        }

        public unsafe double GetMinimalMeasurementPeriod(double integrationTime, int average)
        {
            return m_spectrometer->Device.GetMinimalMeasurementPeriod(integrationTime, average);
        }

        public unsafe double GetSensorReadoutTime()
        {
            return m_spectrometer->Device.ReadoutTime;
        }

        public unsafe void SetIOOutput(int mask, int value)
        {
            m_spectrometer->Device.SetIOOutput(mask, value);
        }

        public unsafe void ResetShutter()
        {
            m_spectrometer->Device.ResetShutter();
        }

        protected unsafe int ReadIO(int mask)
        {
            return m_spectrometer->Device.ReadIO(mask);
        }

        private unsafe void Destroy()
        {
            SpectrometerBase* backing = m_spectrometer;
            if (backing != null)
            {
                backing->Destroy();
                SpectrometerBase.Delete(backing);
            }
            m_spectrometer = null;
            // Cleared together with m_spectrometer because it pointed into the deleted native
            // object.
            m_availableSpectra = null;
        }

        #endregion
    }
}
