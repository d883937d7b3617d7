// Stand-in for the third-party chemometric engines behind the maker's predictor plugins
// (see DESIGN §4).
using System;

namespace Garnotix.PSS.Common
{
    public unsafe struct PredictorBase
    {
        public IntPtr engine;

        public void Destroy() { throw new NotImplementedException(); }
        public static void Delete(PredictorBase* predictor) { throw new NotImplementedException(); }
    }
}
