/*
 * Accumulates spectra of equal length point by point and derives their mean, their standard
 * deviation, and their minimum and maximum envelopes. AddSpectrum folds each spectrum into
 * per-point running sums of the signal and of its square, plus running extremes, and counts the
 * spectra added. The Points properties divide by that count when read, and AverageSpectrum and
 * NoiseSpectrum wrap the mean and deviation points in new Spectrum objects. At least one non-null
 * spectrum must be added before any Points property is read, since the point list starts out null.
 */
using System.Collections.Generic;
using System.Linq;
using PSSPluginsWrappers;
using System;
using System.Collections.ObjectModel;

namespace PasSpectrometerLibraryTypes
{
    public class SpectrumNoise
    {
        /// <summary>
        /// Immutable per-point accumulator: despite its name, AvarageValue holds the running sum of
        /// signals and NoiseValue the running sum of their squares; the readers do the division by
        /// the count.
        /// </summary>
        internal sealed class NoiseData
        {
            public double XPos { get; private set; }
            public double AvarageValue { get; private set; }
            public double NoiseValue { get; private set; }
            public double MinValue { get; private set; }
            public double MaxValue { get; private set; }

            public NoiseData(double x, double signal)
            {
                XPos = x;
                AvarageValue = signal;
                NoiseValue = signal * signal;
                MinValue = signal;
                MaxValue = signal;
            }

            /// <summary>
            /// Builds the next accumulator from the previous one instead of changing it in place.
            /// </summary>
            public NoiseData(NoiseData noiseData,double signal)
            {
                XPos = noiseData.XPos;
                AvarageValue = noiseData.AvarageValue + signal;
                NoiseValue = noiseData.NoiseValue + signal * signal;
                MinValue = Math.Min(noiseData.MinValue,signal);
                MaxValue = Math.Max(noiseData.MaxValue, signal);
            }
        }

        public SpectrumNoise()
        {
            // Double.MinValue lets the first Math.Max take the spectrum's own value.
            RawMaximum = Double.MinValue;
            IntegrationTime = -1;
        }

        public ReadOnlyCollection<SpectrumData> PointsAverage
        {
            get
            {
                return new ReadOnlyCollection<SpectrumData>(
                                m_points.Select(el => 
                                    new SpectrumData(el.XPos,el.AvarageValue/m_counter)).ToList());
            }
        }

        public ReadOnlyCollection<SpectrumData> PointsNoise
        {
            get
            {
                // Standard deviation as sqrt(E[x^2] - (E[x])^2): for signals 2 and 4 the sums are
                // 6 and 20 and the count is 2, so the result is sqrt(10 - 9) = 1.
                return new ReadOnlyCollection<SpectrumData>(
                                        m_points.Select(el =>
                                             new SpectrumData(el.XPos,
                                                 Math.Sqrt(el.NoiseValue / m_counter - (el.AvarageValue / m_counter) * (el.AvarageValue / m_counter)))).ToList());//Ex^2 -(Ex)^2
                                                                                                                                                                //in our case we have avarage signal = (signal1+...+signaln)/n. and for noise we 
                                                                                                                                                                //have signal1*signal1+...+signaln*signaln. so we need to devide noisevalue by n
            }
        }

        public ReadOnlyCollection<SpectrumData> PointsMinEnvelope
        {
            get 
            {
                return new ReadOnlyCollection<SpectrumData>(
                                        m_points.Select(el =>
                                             new SpectrumData(el.XPos, el.MinValue)).ToList());
            }
        }

        public ReadOnlyCollection<SpectrumData> PointsMaxEnvelope
        {
            get
            {
                return new ReadOnlyCollection<SpectrumData>(
                                        m_points.Select(el =>
                                             new SpectrumData(el.XPos,el.MaxValue)).ToList());
            }
        }

        public Spectrum AverageSpectrum
        {
            get
            {
                return new Spectrum(PointsAverage, ID, RawMaximum, IntegrationTime);
            }
        }

        public Spectrum NoiseSpectrum
        {
            get 
            {
                return new Spectrum(PointsNoise, ID, RawMaximum, IntegrationTime);
            }
        }

        public static Guid ID{get{return Guid.Empty;}}
        public double RawMaximum {get; private set;}
        public double IntegrationTime { get; private set; }

        public void AddSpectrum(Spectrum s)
        {
            if (s == null)
            {
                return;
            }


            RawMaximum = Math.Max(RawMaximum,s.RawMaximum);
            // An integration time of -1 is skipped, so the last spectrum with another value wins;
            // -1 is also the constructor's starting value.
            if (-1 != s.IntegrationTime)
            {
                IntegrationTime = s.IntegrationTime;
            }

            if (m_points == null)
            {
                m_points = s.Points.Select(el => new NoiseData(el.XPos,el.Spectrum)).ToList();
            }
            else
            {
                // A spectrum with a different point count is dropped and not counted, although
                // RawMaximum and IntegrationTime were already updated from it above.
                if (m_points.Count != s.Points.Count)
                {
                    return;
                }
                m_points = m_points.Zip(s.Points,(el,p) => new NoiseData(el,p.Spectrum)).ToList();
            }
            m_counter++;
        }

        private List<NoiseData> m_points;
        private int m_counter;
    }
}
