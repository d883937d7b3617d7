/*
 * Runs a prediction on the native predictor from dark, reference and sample spectra, and wraps the
 * result's values and spectrum. Destroy deletes the native predictor.
 */
using Garnotix.PSS.Common;

namespace PSSPluginsWrappers
{
    public abstract partial class PredictorWrapper
    {
        public unsafe PSSPredictionWrapper Predict(PSSSpectrumWrapper dark, PSSSpectrumWrapper reference, PSSSpectrumWrapper sample, PSSSpectrumWrapper darkForReference)
        {
            // Only darkForReference may be null; it is passed on as a null native spectrum. A null
            // dark, reference or sample throws NullReferenceException.
            PredictorResult prediction = m_predictor->Predict(dark.RawSpectrum, reference.RawSpectrum, sample.RawSpectrum, darkForReference == null ? null : darkForReference.RawSpectrum);
            return new PSSPredictionWrapper(prediction.result, prediction.leverage, prediction.reconstruction, new PSSSpectrumWrapper(prediction.spectrum));
        }

        private unsafe void Destroy()
        {
            PredictorBase* backing = m_predictor;
            if (backing != null)
            {
                backing->Destroy();
                PredictorBase.Delete(backing);
            }
            m_predictor = null;
        }
    }
}
