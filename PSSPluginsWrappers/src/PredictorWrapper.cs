/*
 * Abstract owner of a native predictor pointer that subclasses reach through the protected field;
 * disposal always goes through Release to Destroy.
 */
using PSSPluginsWrappers;
using Garnotix.PSS.Common;
using System;

namespace PSSPluginsWrappers
{
    public abstract partial class PredictorWrapper : IDisposable
    {   
        protected unsafe PredictorBase* m_predictor;

        /// <summary>
        /// Chains to the parameterless constructor, which nulls the pointer, then stores the given
        /// predictor.
        /// </summary>
        protected unsafe PredictorWrapper(PredictorBase* predictor) : this()
        {
            m_predictor = predictor;
        }
        protected unsafe PredictorWrapper()
        {
            m_predictor = null;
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
            this.Destroy();
        }
    }
}
