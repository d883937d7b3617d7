/*
 * Holds one result of the integration-time search: the chosen time, the signal window it was found
 * for, the last measured raw peak and its pixel index, and how many measurements were taken. All
 * values are set once through the internal constructor, so only code in this assembly can create
 * instances.
 */
using PasSpectrometerLibrarySpectrometerController;

namespace PasSpectrometerLibraryAutomaticIntegrationTime
{
    public sealed class IntegrationTime
    {
         #region Private constructor
        private IntegrationTime()
        {
        }
        #endregion
        #region Internal constructor
        internal IntegrationTime(double time, double desiredSignalMax,double desiredSignalMin, double maxValue, int maxPixel, int cycles)
        {
            Time = time;
            DesiredSignalMax = desiredSignalMax;
            DesiredSignalMin = desiredSignalMin;
            MaxValue = maxValue;
            MaxPixel = maxPixel;
            Cycles = cycles;
        }
        #endregion
        #region Public Properties
        public double Time { get; private set; }
        public double MaxValue { get; private set; }
        public int MaxPixel { get; private set; }
        /// <summary>
        /// Number of spectra measured to reach Time; it is 0 on copies made by Cached.
        /// </summary>
        public int Cycles { get; private set; }
        public double DesiredSignalMax { get; private set; }
        public double DesiredSignalMin { get; private set; }
        #endregion
        #region Internal Properties
        internal IntegrationTime Cached
        {
            get
            {
                // Returns a new object instead of this one, so the Cycles reset does not change
                // the stored entry.
                return new IntegrationTime(Time, DesiredSignalMax, DesiredSignalMin, MaxValue, MaxPixel, 0);
            }
        }
        #endregion
    }
}
