/*
 * Holds the fixed settings of a measuring head, and pairs such settings with a channel number.
 * HeadParameters stores the head type, a waiting time and three integer patterns, all set only
 * through the public constructor. Its HeadName is looked up in PasCollections.Heads by head type
 * on each read.
 */
using System.Linq;
using PasSpectrometerLibraryTypes;

namespace PasSpectrometerLibraryTypes
{
    public class HeadParameters
    {
        public HeadType HeadType { get; private set; }
        public string HeadName
        { 
            get
            {
                // First throws InvalidOperationException if no entry in PasCollections.Heads has
                // this head type.
                return PasCollections.Heads.First((el) => el.HeadType == HeadType).InternalName;
            }
        }
        public double WaitingTime { get; private set; }
        public int HeadInPattern { get; private set; }
        public int HeadOutPattern { get; private set; }
        public int HeadPatternMask { get; private set; }
        private HeadParameters() { }
        public HeadParameters(HeadType type, double waitingTime, int headInPattern, int headOutPattern, int headPatternMask)
        {
            HeadType = type;
            WaitingTime = waitingTime;
            HeadInPattern = headInPattern;
            HeadOutPattern = headOutPattern;
            HeadPatternMask = headPatternMask;
        }
    }

    public class HeadParametersChannel
    {
        #region properties
        public HeadParameters   HeadParameters { get; private set; }
        public int              Channel        { get; private set; }
        #endregion

        #region ctors
        private HeadParametersChannel() { }
        public HeadParametersChannel(HeadParameters headParameters, int channel)
        {
            HeadParameters  = headParameters;
            Channel         = channel;
        }
        #endregion
    }
}
