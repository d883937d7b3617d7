// Stand-in for the maker's native spectrometer plugins (PSS, PSS2, Simulation) and the device
// behind them: a simulated spectrometer. It opens no connection.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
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
        public std.digital_io io;
        /// <summary>
        /// GCHandle of the SimulatedDevice.
        /// </summary>
        public IntPtr device;

        internal SimulatedDevice Device => (SimulatedDevice)GCHandle.FromIntPtr(device).Target;

        public static SpectrometerBase* Create(SpectrometerModel model)
        {
            SpectrometerBase* result = (SpectrometerBase*)Marshal.AllocHGlobal(sizeof(SpectrometerBase));
            *result = new SpectrometerBase();
            result->device = GCHandle.ToIntPtr(GCHandle.Alloc(new SimulatedDevice(model, result)));
            result->io.device = result->device;
            return result;
        }

        public void Destroy()
        {
            if (device != IntPtr.Zero)
            {
                Device.StopAcquisition(true);
                GCHandle.FromIntPtr(device).Free();
            }
            device = IntPtr.Zero;
            io.device = IntPtr.Zero;
        }

        /// <summary>
        /// Frees the memory of a spectrometer after Destroy.
        /// </summary>
        public static void Delete(SpectrometerBase* spectrometer)
        {
            Marshal.FreeHGlobal((IntPtr)spectrometer);
        }
    }

    /// <summary>
    /// The simulated spectrometer: spectra of a lamp and a sample with one absorption band, made
    /// by a background thread at the times a real device would deliver them.
    /// </summary>
    internal unsafe class SimulatedDevice
    {
        /// <summary>
        /// The values PSS and PSS2 use; the demo's Simulation.xml holds the same.
        /// </summary>
        private const string BuiltInSimulation = "<Simulation><Pixels>256</Pixels><WavelengthMin>850</WavelengthMin><WavelengthMax>1650</WavelengthMax><DarkCounts>1000</DarkCounts><ReferenceCountsPerSecond>2000000</ReferenceCountsPerSecond><AbsorptionCenter>1200</AbsorptionCenter><AbsorptionWidth>50</AbsorptionWidth><AbsorptionDepth>0.5</AbsorptionDepth><Noise>20</Noise><MinimalIntegrationTime>0.00001</MinimalIntegrationTime><MaximalIntegrationTime>10</MaximalIntegrationTime><ReadoutTime>0.001</ReadoutTime><SensorTemperature>25</SensorTemperature></Simulation>";
        private const double FullScale = 65535;
        private const int OverrunLimit = 100;

        private readonly SpectrometerModel m_model;
        private readonly SpectrometerBase* m_native;
        private readonly object m_lock = new object();
        private readonly Random m_random = new Random(1);
        /// <summary>
        /// Spectra ready and unread, oldest first.
        /// </summary>
        private readonly List<IntPtr> m_ready = new List<IntPtr>();
        private Thread m_thread;
        private bool m_running;
        private int m_outputs;

        private double m_time;
        private bool m_dark;
        private bool m_reference;
        private int m_average = 1;

        private int m_pixels;
        private double m_wavelengthMin;
        private double m_wavelengthMax;
        private double m_darkCounts;
        private double m_referenceCountsPerSecond;
        private double m_absorptionCenter;
        private double m_absorptionWidth;
        private double m_absorptionDepth;
        private double m_noise;
        private double m_minimalIntegrationTime;
        private double m_maximalIntegrationTime;
        private double m_readoutTime;
        private double m_sensorTemperature;

        public SimulatedDevice(SpectrometerModel model, SpectrometerBase* native)
        {
            m_model = model;
            m_native = native;
            Load(XDocument.Parse(BuiltInSimulation));
        }

        public int InputPorts => m_model == SpectrometerModel.PSS ? 6 : m_model == SpectrometerModel.PSS2 ? 10 : 4;
        public int OutputPorts => m_model == SpectrometerModel.PSS2 ? 16 : 4;
        public double MinimalIntegrationTime => m_minimalIntegrationTime;
        public double MaximalIntegrationTime => m_maximalIntegrationTime;
        public double SensorTemperature => m_sensorTemperature;
        public double ReadoutTime => m_readoutTime;
        public SpectrometerDescription Description => new SpectrometerDescription(16, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, m_model.ToString(), m_wavelengthMin, m_wavelengthMax, 0);
        public object[] Triggers { get; set; }
        public int TransferBlocks { get; set; }

        /// <summary>
        /// PSS and PSS2: checks the host:port address. Simulation: reads the simulation XML file.
        /// </summary>
        public unsafe void Initialize(std.wstring* address)
        {
            string text = address->ToString();
            if (m_model == SpectrometerModel.Simulation)
            {
                Load(XDocument.Load(text));
                return;
            }
            string[] parts = text.Split(':');
            int port;
            if (parts.Length != 2 || Uri.CheckHostName(parts[0]) == UriHostNameType.Unknown || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out port) || port < 1 || port > 65535)
            {
                throw new ArgumentException("The address must be host:port: " + text);
            }
        }

        public void SetParameters(double time, bool dark, bool reference, int average)
        {
            if (time < m_minimalIntegrationTime || time > m_maximalIntegrationTime)
            {
                throw new ArgumentOutOfRangeException(nameof(time), time, string.Format(CultureInfo.InvariantCulture, "The integration time must lie between {0} and {1} s", m_minimalIntegrationTime, m_maximalIntegrationTime));
            }
            m_time = time;
            m_dark = dark;
            m_reference = reference;
            // The controller lets an average of 0 through; the device then takes one reading.
            m_average = Math.Max(1, average);
        }

        /// <summary>
        /// Starts a block of count spectra (0 = endless); the k-th is ready at start +
        /// k·max(period, minimal measurement period). Unread spectra of an earlier block are dropped.
        /// </summary>
        public void StartAcquisition(int count, double period)
        {
            StopAcquisition(true);
            double interval = Math.Max(period, GetMinimalMeasurementPeriod(m_time, m_average));
            double time = m_time;
            bool dark = m_dark;
            bool reference = m_reference;
            int average = m_average;
            Thread thread = new Thread(() => Acquire(count, interval, time, dark, reference, average));
            thread.IsBackground = true;
            lock (m_lock)
            {
                m_running = true;
                m_native->bufferOverrun = 0;
                m_thread = thread;
                thread.Start();
            }
        }

        public void StopAcquisition(bool clear)
        {
            Thread thread;
            lock (m_lock)
            {
                m_running = false;
                Monitor.PulseAll(m_lock);
                thread = m_thread;
                m_thread = null;
            }
            if (thread != null)
            {
                thread.Join();
            }
            if (clear)
            {
                lock (m_lock)
                {
                    foreach (IntPtr spectrum in m_ready)
                    {
                        Spectrum.Free((Spectrum*)spectrum);
                    }
                    m_ready.Clear();
                    m_native->availableSpectra = 0;
                }
            }
        }

        /// <summary>
        /// Waits for the next spectrum of the block (newest: the latest ready one, dropping older
        /// unread ones); null once the block is done or stopped and nothing is left unread.
        /// </summary>
        public unsafe Spectrum* GetSpectrum(bool newest)
        {
            lock (m_lock)
            {
                while (m_ready.Count == 0 && m_running)
                {
                    Monitor.Wait(m_lock);
                }
                if (m_ready.Count == 0)
                {
                    return null;
                }
                int index = newest ? m_ready.Count - 1 : 0;
                Spectrum* result = (Spectrum*)m_ready[index];
                for (int i = 0; i < index; i++)
                {
                    Spectrum.Free((Spectrum*)m_ready[i]);
                }
                m_ready.RemoveRange(0, index + 1);
                m_native->availableSpectra = (uint)m_ready.Count;
                return result;
            }
        }

        public double GetMinimalMeasurementPeriod(double integrationTime, int average)
        {
            return integrationTime * average + m_readoutTime;
        }

        public void SetIOOutput(int mask, int value)
        {
            lock (m_lock)
            {
                m_outputs = ((m_outputs & ~mask) | (value & mask)) & ((1 << OutputPorts) - 1);
            }
        }

        /// <summary>
        /// (inputs | outputs &lt;&lt; 8) &amp; mask; a loopback plug wires every output back to the
        /// input of the same bit.
        /// </summary>
        public int ReadIO(int mask)
        {
            lock (m_lock)
            {
                int inputs = m_outputs & ((1 << InputPorts) - 1);
                return (inputs | m_outputs << 8) & mask;
            }
        }

        /// <summary>
        /// The simulated device has no shutter to reset.
        /// </summary>
        public void ResetShutter()
        {
        }

        private void Load(XDocument simulation)
        {
            XElement root = simulation.Root;
            m_pixels = (int)root.Element("Pixels");
            m_wavelengthMin = (double)root.Element("WavelengthMin");
            m_wavelengthMax = (double)root.Element("WavelengthMax");
            m_darkCounts = (double)root.Element("DarkCounts");
            m_referenceCountsPerSecond = (double)root.Element("ReferenceCountsPerSecond");
            m_absorptionCenter = (double)root.Element("AbsorptionCenter");
            m_absorptionWidth = (double)root.Element("AbsorptionWidth");
            m_absorptionDepth = (double)root.Element("AbsorptionDepth");
            m_noise = (double)root.Element("Noise");
            m_minimalIntegrationTime = (double)root.Element("MinimalIntegrationTime");
            m_maximalIntegrationTime = (double)root.Element("MaximalIntegrationTime");
            m_readoutTime = (double)root.Element("ReadoutTime");
            m_sensorTemperature = (double)root.Element("SensorTemperature");
        }

        /// <summary>
        /// The acquisition thread: makes each spectrum of the block at its ready time.
        /// </summary>
        private void Acquire(int count, double interval, double time, bool dark, bool reference, int average)
        {
            Stopwatch clock = Stopwatch.StartNew();
            for (int k = 1; count == 0 || k <= count; k++)
            {
                lock (m_lock)
                {
                    double wait;
                    while (m_running && (wait = k * interval - clock.Elapsed.TotalSeconds) > 0)
                    {
                        Monitor.Wait(m_lock, TimeSpan.FromSeconds(wait));
                    }
                    if (!m_running)
                    {
                        return;
                    }
                }
                Spectrum* spectrum = Measure(time, dark, reference, average);
                lock (m_lock)
                {
                    m_ready.Add((IntPtr)spectrum);
                    m_native->availableSpectra = (uint)m_ready.Count;
                    if (m_ready.Count > OverrunLimit)
                    {
                        m_native->bufferOverrun = 1;
                    }
                    Monitor.PulseAll(m_lock);
                }
            }
            lock (m_lock)
            {
                m_running = false;
                Monitor.PulseAll(m_lock);
            }
        }

        /// <summary>
        /// Dark counts, plus the lamp light for the integration time (through the sample unless
        /// dark or reference); the mean of average readings with noise, each clipped at full scale.
        /// </summary>
        private Spectrum* Measure(double time, bool dark, bool reference, int average)
        {
            double c1 = m_wavelengthMin;
            double c2 = (m_wavelengthMax - m_wavelengthMin) / (m_pixels - 1);
            double middle = (m_wavelengthMin + m_wavelengthMax) / 2;
            double halfRange = (m_wavelengthMax - m_wavelengthMin) / 2;
            double[] x = new double[m_pixels];
            double[] y = new double[m_pixels];
            for (int i = 0; i < m_pixels; i++)
            {
                x[i] = c1 + c2 * i;
                double light = 0;
                if (!dark)
                {
                    double lamp = Math.Exp(-Math.Pow((x[i] - middle) / halfRange, 2));
                    light = time * m_referenceCountsPerSecond * lamp;
                    if (!reference)
                    {
                        light *= 1 - m_absorptionDepth * Math.Exp(-Math.Pow((x[i] - m_absorptionCenter) / m_absorptionWidth, 2));
                    }
                }
                double sum = 0;
                for (int reading = 0; reading < average; reading++)
                {
                    sum += Math.Min(FullScale, m_darkCounts + light + (2 * m_random.NextDouble() - 1) * m_noise);
                }
                y[i] = sum / average;
            }
            DateTime now = DateTime.UtcNow;
            SpectrumInfo info = new SpectrumInfo();
            info.Context = new Context(Environment.UserName, Environment.MachineName, dark ? "Dark" : reference ? "Reference" : "Sample", now.ToLocalTime());
            info.Description = Description;
            info.Properties = new SpectrometerProperties(c1, c2, 0, null, null);
            info.Resampling = new SuperSamplingParameters();
            return Spectrum.Create(x, y, XUnit.Nanometers, YUnit.Counts, time, average, now.ToFileTimeUtc(), m_sensorTemperature, info);
        }
    }

    public struct NativeConnectionLostCallbackFunctor
    {
    }
}
