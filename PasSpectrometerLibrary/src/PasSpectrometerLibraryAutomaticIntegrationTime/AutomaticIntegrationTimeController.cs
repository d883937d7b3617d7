/*
 * Finds and caches an integration time for each spectrometer session (keyed by SessionId) and each
 * channel, kept in a singleton that is created on first use. GetIntegrationTime returns a copy of
 * the cached result when a fresh search is not asked for and the wanted signal window matches.
 * Otherwise it seeds a new search with the cached time, or with defaultTime if nothing is cached,
 * and sets the internal-reference flag. It then runs GetOptimalIntegrationTime and replaces the
 * cache entry, or removes it if the search failed. The search takes reference spectra, removes
 * each one from the controller, and rescales the time until the raw peak falls inside the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PasSpectrometerLibrarySpectrometerController;
using PasSpectrometerLibraryTypes;
using PSSPluginsWrappers;

namespace PasSpectrometerLibraryAutomaticIntegrationTime
{
    public class AutomaticIntegrationTimeController
    {
        #region Private constants
        /// <summary>
        /// Number of measurement passes in one search. An over-range reading resets the loop once,
        /// so it can run again from the start.
        /// </summary>
        private const int m_integrationTimeRepeats = 2;

        /// <summary>
        /// Divisor applied to the time once when the first over-range reading is seen; for example,
        /// 50 becomes 0.5.
        /// </summary>
        private const int m_wrongDefTimeDevider = 100;
        #endregion
        #region Private properties
        /// <summary>
        /// The outer key is the controller's SessionId and the inner key is the channel number.
        /// </summary>
        private Dictionary<Guid, Dictionary<int, IntegrationTime>> m_times;
        #endregion
        #region Private static properties
        private static AutomaticIntegrationTimeController m_singleton;
        #endregion
        #region Private constructor
        private AutomaticIntegrationTimeController()
        {
            m_times = new Dictionary<Guid, Dictionary<int, IntegrationTime>>();
        }
        #endregion
        #region Public static properties
        public static int IntegrationTimeSteps{get{return 3;}}
        public static AutomaticIntegrationTimeController Singleton
        {
            get
            {
                // Every static method reaches the cache through this getter, so the dictionary
                // exists before any lookup.
                m_singleton = m_singleton ?? new AutomaticIntegrationTimeController();
                return m_singleton;
            }
        }
        #endregion

        #region Public static methods
        public static IntegrationTime GetIntegrationTime(SpectrometerController spectrometerController, int channel
            , bool newest, double defaultTime, double desiredSignalMax, double desiredSignalMin)
        {
            // This overload always switches the internal reference on.
            return GetIntegrationTime(spectrometerController, channel, newest, defaultTime, desiredSignalMax, desiredSignalMin, true);
        }

        public static IntegrationTime GetIntegrationTime(SpectrometerController spectrometerController, int channel
            , bool newest, double defaultTime, double desiredSignalMax, double desiredSignalMin, bool useInternalRef)
        {
            if (spectrometerController == null)
            {
                throw new ArgumentNullException("spectrometerController", "spectrometerController is null");
            }
            if (Singleton.m_times.ContainsKey(spectrometerController.SessionId))
            {
                if (Singleton.m_times[spectrometerController.SessionId].ContainsKey(channel))
                {
                    if (!newest)
                    {
                        // Cached is a copy whose Cycles is 0, so a caller can tell that no
                        // measurement was taken.
                        IntegrationTime time = Singleton.m_times[spectrometerController.SessionId][channel].Cached;
                        // Doubles are compared exactly; any change to either bound forces a new
                        // search.
                        if ((time.DesiredSignalMax == desiredSignalMax) && (time.DesiredSignalMin == desiredSignalMin))
                        {
                             return time;
                        }
                    }
                    // When the cache can't be used, the last found time replaces the caller's
                    // defaultTime as the starting point.
                    defaultTime = Singleton.m_times[spectrometerController.SessionId][channel].Time;
                }
            }
            else
            {
                // Creates the inner dictionary so the Add below can't fail for a new session.
                Singleton.m_times.Add(spectrometerController.SessionId, new Dictionary<int, IntegrationTime>());
            }
            spectrometerController.UseInternalRef(channel, useInternalRef);
            IntegrationTime integrationTime = GetOptimalIntegrationTime(spectrometerController, channel, defaultTime
                , desiredSignalMax, desiredSignalMin);
            if (integrationTime != null)
            {
                // Dictionary.Add throws on a duplicate key, and an entry already exists whenever
                // the cache was bypassed, so it is removed first.
                Clear(spectrometerController, channel);
                Singleton.m_times[spectrometerController.SessionId].Add(channel, integrationTime);
            }
            else
            {
                // A failed search drops the old entry, so the next call starts again from
                // defaultTime.
                Clear(spectrometerController, channel);
            }
            return integrationTime;
        }

        public static void Clear(SpectrometerController spectrometerController, int channel)
        {
            // A null controller or an unknown session is ignored.
            if (spectrometerController != null && Singleton.m_times.ContainsKey(spectrometerController.SessionId))
            {
                Singleton.m_times[spectrometerController.SessionId].Remove(channel);
            }
        }

        public static void Clear(SpectrometerController spectrometerController)
        {
            if (spectrometerController != null && Singleton.m_times.ContainsKey(spectrometerController.SessionId))
            {
                Singleton.m_times.Remove(spectrometerController.SessionId);
            }
        }

        public static void ClearAll()
        {
            Singleton.m_times.Clear();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Returns null if the controller returns no spectrum, or if the signal is over the limit
        /// again after the divide-by-100 retry. Otherwise it returns the time it reached. MaxValue
        /// and MaxPixel come from the last spectrum measured, which can be one scaling step behind
        /// the returned time.
        /// </summary>
        private static IntegrationTime GetOptimalIntegrationTime(SpectrometerController spectrometerController
            , int channel, double defaultTime, double desiredSignalMax, double desiredSignalMin)
        {
            if (spectrometerController == null)
            {
                throw new ArgumentException("The spectrometerController is empty");
            }
            Spectrum spectrumData = null;
            double maxSignal = 0;
            double integrationTime = defaultTime;
            bool wrongDef = false;
            int avarage = 1;
            int cyclesCount = 0;
            for (int i = 0; i < m_integrationTimeRepeats; i++)
            {
                // Each pass is a single reading (average 1) in raw counts over pixels.
                spectrumData = spectrometerController.GetReferenceSpectrum(channel, integrationTime, avarage, false, MeasurementTypeReference.IntensityCounts, XUnit.Pixel, null);

                if (spectrumData == null)
                {
                    return null;
                }
                // The spectrum is used only for its peak, so it is removed from the controller
                // right away.
                spectrometerController.RemoveSpectrum(spectrumData.ID);
                // Counts every measurement, including those taken before a reset.
                cyclesCount++;
                maxSignal = spectrumData.RawMaximum;
                // A peak at or above the 16-bit limit (65535) is treated as saturated.
                if ((maxSignal >= UInt16.MaxValue)
                    || (maxSignal > desiredSignalMax))
                {
                    if (wrongDef)
                    {
                        return null;
                    }
                    // Setting -1 makes the loop start again at 0 with the reduced time, giving two
                    // more passes.
                    i = -1;
                    wrongDef = true;
                    integrationTime = integrationTime / m_wrongDefTimeDevider;
                }
                else if ((desiredSignalMin > 0) && (maxSignal >= desiredSignalMin) && (maxSignal <= desiredSignalMax))
                {
                    break;
                }
                else
                {
                    // Scales linearly toward the upper bound: time 10 with peak 2000 and max 40000
                    // gives 200. A peak of 0 gives infinity, which the cap below catches.
                    integrationTime = (desiredSignalMax / maxSignal) * integrationTime;
                    // Check for maximal integration time
                    if (integrationTime > spectrometerController.MaximalIntegrationTime)
                    {
                        integrationTime = spectrometerController.MaximalIntegrationTime;
                        break;
                    }
                }
            }
            // A stored reference that doesn't suit the chosen time is cleared for this channel.
            if (!spectrometerController.IsReferenceCompatible(channel, integrationTime))
            {
                spectrometerController.ClearReference(channel);
            }
            // The first point whose value exactly equals the peak is used; if none matches,
            // FindIndex gives -1.
            int maxPixel = spectrumData.Points.ToList().FindIndex(t => t.Spectrum == maxSignal);
            return new IntegrationTime(integrationTime, desiredSignalMax, desiredSignalMin, maxSignal, maxPixel, cyclesCount);
        }
        #endregion
    }
}
