/*
 * Represents one measured spectrum as a read-only list of points plus acquisition metadata. Two
 * constructor families fill it. One takes a point sequence with an ID, raw maximum, integration
 * time and available count; the other copies points and metadata from a plugin wrapper. The
 * shorter overloads chain into the full ones with default values. Apart from RawID, properties are
 * set only by these constructors.
 */
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Linq;
using PasSpectrometerLibraryTypes;
using PSSPluginsWrappers;

namespace PasSpectrometerLibraryTypes
{
    public class Spectrum
    {
        #region ctors
        internal Spectrum(IEnumerable<SpectrumData> points, 
            Guid id, 
            double rawMaximum, 
            double integrationTime, 
            long available)
        {
            // ToList copies the sequence, so later changes to the source do not reach Points.
            Points = new ReadOnlyCollection<SpectrumData>(points.ToList());
            ID = id;
            RawMaximum = rawMaximum;
            IntegrationTime = integrationTime;
            AvailableSpectraInSpectrometer = available;
            // Point-built spectra report NaN for the sensor temperature; other metadata such as
            // units and timestamp keep their default values.
            SensorTemperature = Double.NaN;
        }
        internal Spectrum(IEnumerable<SpectrumData> points, Guid id, double rawMaximum, double integrationTime) : this(points, id, rawMaximum, integrationTime, 0) { }

        /// <summary>
        /// With a null wrapper, only ID, RawMaximum and the available count are set: Points stays
        /// null and SensorTemperature is 0, not NaN.
        /// </summary>
        internal Spectrum(PSSSpectrumWrapper wrapper, Guid id, double rawMaximum, long availableSpectraInSpectrometer) : this()
        {
            if (wrapper != null)
            {
                // ReadOnlyCollection wraps the wrapper's list rather than copying it, so changes
                // to that list show through Points.
                Points = new ReadOnlyCollection<SpectrumData>(wrapper.SpectrumPoints);
                XUnit = wrapper.XUnit;
                YUnit = wrapper.YUnit;
                IntegrationTime = wrapper.IntegrationTime;
                Average = wrapper.Average;
                Timestamp = wrapper.Timestamp;
                Context = wrapper.SpectrumContext;
                ResamplingParameters = wrapper.SpectrumResamplingParameters;
                SpectrometerProperties = wrapper.SpectrumSpectrometerProperties;
                SpectrometerDescription = wrapper.SpectrumSpectrometerDescription;
                SpectrumOperation = wrapper.SpectrumOperation;
                SensorTemperature = wrapper.SensorTemperature;
            }

            ID = id;
            RawMaximum = rawMaximum;
            AvailableSpectraInSpectrometer = availableSpectraInSpectrometer;
        }
        /// <summary>
        /// Defaults the available count to 0.
        /// </summary>
        internal Spectrum(PSSSpectrumWrapper wrapper, Guid id, double rawMaximum) : this(wrapper, id, rawMaximum, 0) { }
        /// <summary>
        /// Uses Double.MinValue as the raw maximum, the same start value SpectrumNoise holds before
        /// any spectrum is added.
        /// </summary>
        internal Spectrum(PSSSpectrumWrapper wrapper, Guid id) : this(wrapper, id, System.Double.MinValue) { }
        #endregion

        #region properties
        public  ReadOnlyCollection<SpectrumData>    Points                          { get; private set; }
        public  Guid                                ID                  { get; private set; }
        /// <summary>
        /// RawID is the one property callers may change after construction; no constructor sets it.
        /// </summary>
        public  Guid                                RawID                { get; set; }
        public  double                              RawMaximum          { get; private set; }
        public XUnit                               XUnit               { get; private set; }
        public  YUnit                               YUnit               { get; private set; }
        public  double                              IntegrationTime     { get; private set; }
        public  int                                 Average             { get; private set; }
        public  DateTime                            Timestamp           { get; private set; }
        public  long                                AvailableSpectraInSpectrometer { get; private set; }
        public  Context                             Context             { get; private set; }
        public SuperSamplingParameters             ResamplingParameters            { get; private set; }
        public SpectrometerProperties              SpectrometerProperties          { get; private set; }
        public SpectrometerDescription             SpectrometerDescription         { get; private set; }
        public Collection<string>                  SpectrumOperation               { get; private set; }

        public double                               SensorTemperature   { get; private set; }
        #endregion
        private Spectrum() { }
    }
}
