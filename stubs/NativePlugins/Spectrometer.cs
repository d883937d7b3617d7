// Stand-in for the maker's native spectrometer plugins (PSS, PSS2, Simulation) and the device
// behind them: a simulated spectrometer (see DESIGN §3.2). It opens no connection.
using System;
using System.Runtime.InteropServices;
using PSSPluginsWrappers;

namespace Garnotix.PSS.Common
{
    public enum SpectrometerModel
    {
        PSS,
        PSS2,
        Simulation
    }

    public unsafe struct SpectrometerBase
    {
        public int connectionLost;
        public uint availableSpectra;
        public int bufferOverrun;
        /// <summary>
        /// The digital I/O heads and multiplexers write through.
        /// </summary>
        public std.eu io;
        /// <summary>
        /// GCHandle of the SimulatedDevice.
        /// </summary>
        public IntPtr device;

        internal SimulatedDevice Device => (SimulatedDevice)GCHandle.FromIntPtr(device).Target;

        public static SpectrometerBase* Create(SpectrometerModel model) { throw new NotImplementedException(); }
        public void Destroy() { throw new NotImplementedException(); }
        public static void Delete(SpectrometerBase* spectrometer) { throw new NotImplementedException(); }
    }

    internal class SimulatedDevice
    {
        public int InputPorts => throw new NotImplementedException();
        public int OutputPorts => throw new NotImplementedException();
        public double MinimalIntegrationTime => throw new NotImplementedException();
        public double MaximalIntegrationTime => throw new NotImplementedException();
        public double SensorTemperature => throw new NotImplementedException();
        public double ReadoutTime => throw new NotImplementedException();
        public SpectrometerDescription Description => throw new NotImplementedException();
        public object[] Triggers { get; set; }
        public int TransferBlocks { get; set; }
        public unsafe void Initialize(std.ch* address) { throw new NotImplementedException(); }
        public void SetParameters(double time, bool dark, bool reference, int average) { throw new NotImplementedException(); }
        public void StartAcquisition(int count, double period) { throw new NotImplementedException(); }
        public void StopAcquisition(bool clear) { throw new NotImplementedException(); }
        public unsafe Spectrum* GetSpectrum(bool newest) { throw new NotImplementedException(); }
        public double GetMinimalMeasurementPeriod(double integrationTime, int average) { throw new NotImplementedException(); }
        public void SetIOOutput(int mask, int value) { throw new NotImplementedException(); }
        public int ReadIO(int mask) { throw new NotImplementedException(); }
        public void ResetShutter() { throw new NotImplementedException(); }
    }

    public struct NativeConnectionLostCallbackFunctor
    {
    }
}
