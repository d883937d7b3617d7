using Garnotix.PSS.Common;

namespace PSSPluginsWrappers
{
    public abstract partial class PredictorWrapper
    {
        public PSSPredictionWrapper Predict(PSSSpectrumWrapper dark, PSSSpectrumWrapper reference, PSSSpectrumWrapper sample, PSSSpectrumWrapper darkForReference)
        {
            throw new System.NotImplementedException();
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
