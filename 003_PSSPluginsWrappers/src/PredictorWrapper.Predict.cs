using Garnotix.PSS.Common;

namespace PSSPluginsWrappers
{
    public abstract partial class PredictorWrapper
    {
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
