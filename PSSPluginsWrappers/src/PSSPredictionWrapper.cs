/*
 * Holds one prediction outcome, three numbers plus the spectrum it came from, and owns that
 * spectrum. Disposing the prediction disposes the spectrum and clears the field, whichever Dispose
 * path runs.
 */
using System;
using PSSPluginsWrappers;

namespace PSSPluginsWrappers
{
    public class PSSPredictionWrapper : IDisposable
    {
        private double m_predictionResult;

        private double m_leverage;

        private double m_spectrumReconstruction;

        private PSSSpectrumWrapper m_spectrum;

        /// <summary>
        /// Takes ownership of spectrum, which may be null; Destroy disposes it together with this
        /// object.
        /// </summary>
        public PSSPredictionWrapper(double result, double leverage, double reconstruction, PSSSpectrumWrapper spectrum)
        {
            m_predictionResult = result;
            m_leverage = leverage;
            m_spectrumReconstruction = reconstruction;
            m_spectrum = spectrum;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Dispose(true) calls Destroy directly while the other path reaches it through
            // Release, so both end the same way.
            if (disposing == true)
            {
                this.Destroy();
            }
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

        public double PredictionResult
        {
            get
            {
                return m_predictionResult;
            }
            set
            {
                m_predictionResult = value;
            }
        }

        public double Leverage
        {
            get
            {
                return m_leverage;
            }
            set
            {
                m_leverage = value;
            }
        }

        public double SpectrumReconstruction
        {
            get
            {
                return m_spectrumReconstruction;
            }
            set
            {
                m_spectrumReconstruction = value;
            }
        }

        /// <summary>
        /// Read-only, and null after Dispose because Destroy clears the field.
        /// </summary>
        public PSSSpectrumWrapper Spectrum
        {
            get
            {
                return m_spectrum;
            }
        }

        private void Destroy()
        {
            // The null check makes a second Dispose a no-op once the field has been cleared.
            if(m_spectrum != null)
                m_spectrum.Dispose();
            m_spectrum = null;
        }
    }
}
