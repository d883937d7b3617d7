// Stand-in for the spectrum arithmetic of the maker's native spectrometer plugins: each
// operation returns a new native spectrum (see DESIGN §3.1).
using System;
using System.Collections.Generic;
using PSSPluginsWrappers;

namespace Garnotix.PSS.Common
{
    public unsafe partial struct Spectrum
    {
        public bool IsCompatible(double time) { throw new NotImplementedException(); }
        public double Cosines(Spectrum* other) { throw new NotImplementedException(); }
        public Spectrum* CountsPerSecond() { throw new NotImplementedException(); }
        public Spectrum* PercentOfMaximum() { throw new NotImplementedException(); }
        public Spectrum* WithXUnit(XUnit unit, SuperSamplingParameters parameters) { throw new NotImplementedException(); }
        public Spectrum* WithY(YUnit unit, IList<double> y) { throw new NotImplementedException(); }
        public Spectrum* WithSpectrometerProperties(SpectrometerProperties properties) { throw new NotImplementedException(); }
        public Spectrum* Subtract(Spectrum* other) { throw new NotImplementedException(); }
        public Spectrum* Transmittance(Spectrum* reference) { throw new NotImplementedException(); }
        public Spectrum* Reflectance(Spectrum* reference) { throw new NotImplementedException(); }
        public Spectrum* Absorbance(Spectrum* reference) { throw new NotImplementedException(); }
        public Spectrum* KubelkaMunk(Spectrum* reference) { throw new NotImplementedException(); }
        public Spectrum* RawFromReflectance(Spectrum* reference) { throw new NotImplementedException(); }
        public Spectrum* RawFromAbsorbance(Spectrum* reference) { throw new NotImplementedException(); }
    }
}
