/*
 * Drives one spectrometer through plugin wrappers and keeps the spectra it produces in a
 * Guid-keyed store, so callers refer to spectra by ID and never own the wrappers themselves.
 * Initialize builds the plugin manager, the spectrometer, optional heads and multiplexer,
 * predictors and file readers and writers, then marks the controller ready; Destroy disposes all
 * of them and runs before each new initialization and on disposal. Measurement methods run single
 * acquisitions, keep raw dark, dark-for-reference and reference spectra per channel, and process
 * samples against them or against preloaded spectra. Work can run on one background thread at a
 * time, with a busy event, a stop event and an optional stop delegate coordinating cancellation
 * through CheckStopRequest.
 */
using PasSpectrometerLibrarySpectrometerController;
using PasSpectrometerLibraryTypes;

using PSSPluginsWrappers;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace PasSpectrometerLibrarySpectrometerController
{
    /// <summary>
    /// Spectrometer Controller
    /// </summary>
    public class SpectrometerController : INotifyPropertyChanged, IDisposable
    {
        #region Fields

        /// <summary>
        /// Active spectrometer wrapper. It stays null until Initialize succeeds and becomes null
        /// again after Destroy. While it is null, the null-guarded members fall back to defaults
        /// such as false, 0, NaN or a null result.
        /// </summary>
        private SpectrometerWrapperBase m_spectrometer;
        /// <summary>
        /// Keyed by channel. It holds only channels whose head type is not None and whose head
        /// could be created.
        /// </summary>
        private Dictionary<int, HeadWrapper> m_heads;
        /// <summary>
        /// Multiplexer wrapper. Initialize creates it for the PSS and PSS2 plugin types but not for
        /// Simulation. While it is null, HasMultiplexer is false and SetMultiplexerParameters and
        /// PutMultiplexerChannel do nothing.
        /// </summary>
        private MultiplexerWrapper m_multiplexer;

        /// <summary>
        /// Each predictor field stays null until the plugin manager creates it. While it is null,
        /// the matching CanPredict property returns false and the matching Predict method throws a
        /// WarningException.
        /// </summary>
        private PredictorWrapper m_predictorSlQuanPredict;
        private PredictorWrapper m_predictorLayerThickness;
        private PredictorWrapper m_predictorSimcaQ;
        private PredictorWrapper m_predictorOlup;
        private PredictorWrapper m_predictorNovaMath;

        /// <summary>
        /// Readers and writers for SPC, ASCII and CPF files. Initialize creates them, and each save
        /// or load method recreates a null one through the plugin manager before using it.
        /// </summary>
        private SpectraFileIoSpcWrapper m_spc;
        private SpectraFileIoAcsiiWrapper m_ascii;
        private SpectraFileIoCpfWrapper m_cpf;

        /// <summary>
        /// Plugin manager that creates every other wrapper. CreatePluginManagerWrapper creates it
        /// lazily, and Destroy disposes it last, after all the wrappers it produced.
        /// </summary>
        private PluginManagerWrapper m_pm;

        /// <summary>
        /// Worker thread started by InvokeInSeparateThread. It stays referenced after its action
        /// ends until DeinitializeController joins it and clears the field, so CheckStopRequest
        /// still sees a non-null thread between runs.
        /// </summary>
        private Thread m_thread;
        /// <summary>
        /// Manual-reset event that is signalled while a background action is pending or running.
        /// IsBusy polls it, and InvokeInSeparateThread uses it to decide whether a call starts work
        /// or requests a stop.
        /// </summary>
        private ManualResetEvent m_busy;
        /// <summary>
        /// Optional callback that KillTask runs once before it signals the stop event. KillTask
        /// then clears it, so a later stop request does not run it again.
        /// </summary>
        private ThreadStop m_stopDelegate;

        /// <summary>
        /// Lazily created singleton behind SpectrometerControllerSingleton. Deinitialize disposes
        /// it and sets it back to null, so the next access builds a fresh controller.
        /// </summary>
        private static SpectrometerController m_spectrometerController;
        /// <summary>
        /// True only between a successful Initialize and the next Destroy. The multiplexer and head
        /// methods check it before touching their wrappers.
        /// </summary>
        private bool m_ready;
        /// <summary>
        /// Raw dark spectrum for each channel, filled by GetDarkSpectrum when forReference is
        /// false. The controller owns these wrappers and disposes them when a channel's dark is
        /// replaced or when Destroy runs.
        /// </summary>
        private Dictionary<int, PSSSpectrumWrapper> m_darkRaws;
        /// <summary>
        /// Raw dark spectrum for each channel that is used to correct references measured at a
        /// different integration time. GetDarkSpectrum fills it when forReference is true.
        /// </summary>
        private Dictionary<int, PSSSpectrumWrapper> m_darkForReferenceRaws;
        /// <summary>
        /// Raw reference spectrum for each channel, kept without dark subtraction so that
        /// ResampleSpectrum can subtract whichever dark applies at sample time.
        /// </summary>
        private Dictionary<int, PSSSpectrumWrapper> m_referenceRaws;
        /// <summary>
        /// Store of every spectrum handed out by ID. CreatePluginManagerWrapper creates it, and
        /// DestroySpectra disposes the entries and empties it without setting the field to null.
        /// </summary>
        private Dictionary<Guid, PSSSpectrumWrapper> m_spectra;
        /// <summary>
        /// Auto-reset stop signal. KillTask sets it, and CheckStopRequest consumes it on the
        /// worker, so a single successful wait clears it again.
        /// </summary>
        private AutoResetEvent m_stop;

        #endregion

        #region Constructors

        /// <summary>
        /// Internal constructor, so code outside this assembly obtains instances through
        /// SpectrometerControllerSingleton. Only the two synchronization events are created here;
        /// all hardware and plugin objects come later from Initialize.
        /// </summary>
        internal SpectrometerController()
        {
            try
            {
                m_pm = null;

                // Busy starts unsignalled, so IsBusy is false until a background action is
                // started.
                m_busy = new ManualResetEvent(false);
                m_stop = new AutoResetEvent(false);
            }
            catch
            {
                // If creating an event fails, FreeUnmanagedObjects disposes whichever event
                // already exists. Its call to Destroy finds every other field null and skips it.
                FreeUnmanagedObjects();

                throw;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the instance of the Spectrometer Controller.
        /// </summary>
        public static SpectrometerController SpectrometerControllerSingleton
        {
            get
            {
                // The ?? constructs a controller only on the first access, or on the first access
                // after Deinitialize has nulled the field. Every other access returns the same
                // instance.
                m_spectrometerController = m_spectrometerController ?? new SpectrometerController();

                return m_spectrometerController;
            }
        }

        /// <summary>
        /// Gets or sets plugins directory name.
        /// </summary>
        public string PluginsDirectory { get; set; }

        /// <summary>
        /// Gets true, if spectrometer controller is ready for working.
        /// </summary>
        public bool IsReady => m_ready;

        /// <summary>
        /// Gets true, if spectrometer controller is busy.  
        /// </summary>
        public bool IsBusy => m_busy.WaitOne(0);

        /// <summary>
        /// Gets true, if spectrometer controller is ready and the multiplexer is connected.
        /// </summary>
        public bool HasMultiplexer => m_ready && m_multiplexer != null;

        /// <summary>
        /// Gets true, if spectrometer supports SlQuanPredict prediction method.
        /// </summary>
        public bool CanPredictSlQuanPredict => m_predictorSlQuanPredict != null;

        /// <summary>
        /// Gets true, if spectrometer supports LayerThickness prediction method.
        /// </summary>
        public bool CanPredictLayerThickness => m_predictorLayerThickness != null;

        /// <summary>
        /// Gets true, if spectrometer supports SIMCAQ prediction method.
        /// </summary>
        public bool CanPredictSimcaQ => m_predictorSimcaQ != null;

        /// <summary>
        /// Gets true, if spectrometer supports OLUP prediction method.
        /// </summary>
        public bool CanPredictOlup => m_predictorOlup != null;

        /// <summary>
        /// Gets true, if spectrometer supports NovaMath prediction method.
        /// </summary>
        public bool CanPredictNovaMath => m_predictorNovaMath != null;

        /// <summary>
        /// Gets true, if a communication with the spectrometer is lost.
        /// </summary>
        public bool IsConnectionLost => m_spectrometer == null ? false : m_spectrometer.ConnectionLost;

        /// <summary>
        /// Gets true, if internal spectra buffer has been overrun.
        /// </summary>
        public bool IsBufferOverrun => m_spectrometer == null ? false : m_spectrometer.BufferOverrun;

        /// <summary>
        /// Gets Session ID, which is unique.
        /// </summary>
        public Guid SessionId { get; private set; }

        /// <summary>
        /// Gets spectrometer plugin type: PSS or PSS2.
        /// </summary>
        public SpectrometerPluginType SpectrometerPluginType { get; private set; }

        /// <summary>
        /// Gets input configuration.
        /// </summary>
        public int IOInputConfig => m_spectrometer.GetIOInputConfig();

        /// <summary>
        /// Gets output configuration.
        /// </summary>
        public int IOOutputConfig => m_spectrometer.GetIOOutputConfig();

        #endregion

        #region Methods

        /// <summary>
        /// Deinitialize and release a spectrometer controller singleton instance.
        /// </summary>
        public static void Deinitialize()
        {
            // Stops any worker and disposes the singleton, if one exists, before clearing the
            // reference.
            if (m_spectrometerController != null)
            {
                m_spectrometerController.DeinitializeController();
            }

            m_spectrometerController = null;
        }

        /// <summary>
        /// Deinitialize and release a spectrometer controller.
        /// </summary>
        public void DeinitializeController()
        {
            // A worker thread is stopped through KillTask first, and Join then blocks until it has
            // ended. Without the join, Dispose could free the busy and stop events while the
            // worker still resets or waits on them.
            if (m_thread != null)
            {
                KillTask();

                m_thread.Join();
                m_thread = null;
            }

            // Dispose frees both events and calls Destroy, which releases the spectrometer, the
            // plugins and every stored spectrum.
            Dispose();
        }

        /// <summary>
        /// Invokes an action in a separate thread.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="stopDelegate"></param>
        public void InvokeInSeparateThread(ThreadStart action, ThreadStop stopDelegate)
        {
            // WaitOne(0) polls the busy event without blocking. When the controller is idle, this
            // call starts the action. When it is busy, the same call becomes a stop request
            // through KillTask, so calling it twice in a row starts a task and then stops it.
            if (!m_busy.WaitOne(0))
            {
                // Busy is set before the thread starts, so IsBusy is already true on return and a
                // second call meanwhile takes the stop branch.
                m_busy.Set();

                // Clears any stop signal left unconsumed by an earlier run, so the new action is
                // not aborted at its first CheckStopRequest.
                m_stop.Reset();

                // The worker runs the caller's action. Busy is cleared in finally, so it is
                // released whether the action returns, throws or is aborted.
                m_thread = new Thread(() =>
                {
                    try
                    {
                        action.Invoke();
                    }
                    finally
                    {
                        // After busy is cleared, PropertyChanged is raised with a null property
                        // name, which INotifyPropertyChanged subscribers treat as a change of all
                        // properties. This notification comes from the worker thread.
                        m_busy.Reset();

                        if (PropertyChanged != null)
                        {
                            PropertyChanged(this, new PropertyChangedEventArgs(null));
                        }
                    }
                });

                // The stop delegate is stored before Start, so a KillTask issued right after this
                // method returns can already run it.
                m_stopDelegate = stopDelegate;

                m_thread.Start();

                if (PropertyChanged != null)
                {
                    // This notification is raised on the calling thread, while the one in the
                    // worker's finally block is raised on the worker thread. Subscribers therefore
                    // receive events from both threads.
                    PropertyChanged(this, new PropertyChangedEventArgs(null));
                }
            }
            else
            {
                // A call made while busy requests a stop instead of queueing the new action, and
                // the action passed in is discarded.
                KillTask();
            }
        }

        /// <summary>
        /// Invokes an action in a separate thread.
        /// </summary>
        /// <param name="action"></param>
        public void InvokeInSeparateThread(ThreadStart action)
        {
            // Same as the two-argument overload, but with no stop delegate, so a stop request only
            // signals the stop event.
            InvokeInSeparateThread(action, null);
        }

        /// <summary>
        /// Stops a separate thread.
        /// </summary>
        public void KillTask()
        {
            // The lock serializes concurrent KillTask calls around running the stop delegate,
            // clearing it and setting the stop event.
            lock (this)
            {
                if (m_thread != null)
                {
                    // The thread state is read before the stop delegate runs. A thread that was
                    // never started will never reach its finally block, so KillTask must clear the
                    // busy flag for it below.
                    ThreadState ts = m_thread.ThreadState;

                    if (m_stopDelegate != null)
                    {
                        // The caller's stop delegate runs under the lock on the thread that
                        // requested the stop, before the stop event is set.
                        m_stopDelegate();
                    }

                    m_stopDelegate = null;

                    // The worker notices this signal only at its next CheckStopRequest. Until then
                    // the action keeps running.
                    m_stop.Set();

                    if (ThreadState.Unstarted == ts)
                    {
                        m_busy.Reset();
                    }
                }
            }

            // The notification is raised outside the lock, and even when no thread existed, so
            // bound views refresh IsBusy in every case.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }

        /// <summary>
        /// Called by background thread to check stop request
        /// </summary>
        public void CheckStopRequest()
        {
            // WaitOne(0) consumes the auto-reset stop signal without blocking. When it is set,
            // m_thread is aborted; called from the worker itself, this raises ThreadAbortException
            // there, and the worker's finally block still clears busy. With no thread ever
            // started, stop requests are ignored.
            if (m_thread != null && m_stop.WaitOne(0))
            {
                m_thread.Abort();
            }
        }

        /// <summary>
        /// Called by background thread to check stop request
        /// </summary>
        /// <param name="timeout"></param>
        public void CheckStopRequest(TimeSpan timeout)
        {
            // This overload doubles as an interruptible sleep. For example, two seconds blocks for
            // up to 2 s and aborts early if KillTask signals in that time. A zero or negative
            // timeout skips the wait entirely and never aborts.
            if (m_thread != null && TimeSpan.Zero < timeout && m_stop.WaitOne(timeout))
            {
                m_thread.Abort();
            }
        }

        /// <summary>
        /// Initializes controller.
        /// </summary>
        /// <param name="spectrometerIP"></param>
        /// <param name="spectrometerPort"></param>
        /// <param name="spectrometerType"></param>
        /// <param name="headForChannels"></param>
        public void Initialize(string spectrometerIP, int spectrometerPort, SpectrometerPluginType spectrometerType, HeadParametersChannel[] headForChannels)
        {
            // A null array throws before any state changes. An empty array is allowed and means no
            // heads.
            if (headForChannels == null)
            {
                throw new ArgumentNullException("headForChannels");
            }

            Dictionary<int, HeadParameters> heads = new Dictionary<int, HeadParameters>(1);

            foreach (HeadParametersChannel el in headForChannels)
            {
                // Dictionary.Add throws ArgumentException on a repeated channel number, so
                // duplicate channels fail before any hardware work.
                heads.Add(el.Channel, el.HeadParameters);
            }

            // The dictionary overload below performs the license check, teardown and plugin
            // creation.
            Initialize(spectrometerIP, spectrometerPort, spectrometerType, heads);
        }

        /// <summary>
        /// Initializes controller.
        /// </summary>
        /// <param name="spectrometerIP"></param>
        /// <param name="spectrometerPort"></param>
        /// <param name="spectrometerType"></param>
        /// <param name="heads"></param>
        public void Initialize(string spectrometerIP, int spectrometerPort, SpectrometerPluginType spectrometerType, Dictionary<int, HeadParameters> heads)
        {
            // The license is checked before Destroy, so an unlicensed call leaves an existing
            // session intact.
            if (!LicenseChecker.Check())
            {
                throw new WarningException("You don't have a license");
            }

            // Destroy ends any previous session first. This disposes every stored spectrum, so IDs
            // from the earlier session stop resolving.
            Destroy();

            // Fresh per-channel dictionaries are needed because Destroy set all three to null.
            m_referenceRaws = new Dictionary<int, PSSSpectrumWrapper>();
            m_darkRaws = new Dictionary<int, PSSSpectrumWrapper>();
            m_darkForReferenceRaws = new Dictionary<int, PSSSpectrumWrapper>();

            SpectrometerWrapperBase spectrometer = null;

            try
            {
                // This creates the plugin manager, which Destroy just disposed, and the spectra
                // store if it does not exist yet.
                CreatePluginManagerWrapper();

                // Hardware plugins receive host and port joined by a colon; for example, "host"
                // and 5000 give "host:5000". The Simulation case below replaces this with the host
                // alone.
                string ip = string.Format("{0}:{1}", spectrometerIP, spectrometerPort);
                // heads must not be null. Entries of type None count as channels without a
                // head.
                bool usesHeads = heads.Any(el => HeadType.None != el.Value.HeadType);
                // Both hardware plugin types assume a TTL multiplexer. Only Simulation turns it
                // off.
                bool usesMultiplexer = true;
                SpectrometerPluginType = spectrometerType;

                switch (spectrometerType)
                {
                    case SpectrometerPluginType.PSS:
                    // PSS and any unrecognized enum value both create a PSS spectrometer.
                    default:
                        spectrometer = m_pm.CreateSpectrometerPSS();
                        break;

                    case SpectrometerPluginType.PSS2:
                        spectrometer = m_pm.CreateSpectrometerPSS2();
                        break;

                    // Simulation ignores any requested heads and the multiplexer, so neither the
                    // head creation nor the head count check below runs for it.
                    case SpectrometerPluginType.Simulation:
                        spectrometer = m_pm.CreateSpectrometerSimulation();
                        usesHeads = false;
                        usesMultiplexer = false;
                        ip = spectrometerIP;
                        break;
                }

                if (usesHeads)
                {
                    m_heads = new Dictionary<int, HeadWrapper>();

                    // Channels whose head type is None are skipped. A head whose creation returns
                    // null is left out here, and the count check further down turns that into a
                    // failure.
                    heads.ToList().ForEach(el =>
                    {
                        if (HeadType.None == el.Value.HeadType)
                        {
                            return;
                        }

                        HeadWrapper head = m_pm.CreateHead(el.Value.HeadName);

                        if (head != null)
                        {
                            m_heads.Add(el.Key, head);
                        }
                    });
                }

                if (usesMultiplexer)
                {
                    // The multiplexer is created but not attached to the spectrometer until after
                    // spectrometer.Initialize.
                    m_multiplexer = m_pm.CreateMultiplexerTTL();
                }

                // Predictors are created whatever the plugin type. A null result only makes the
                // matching CanPredict property false; it does not fail initialization.
                m_predictorSlQuanPredict = m_pm.CreatePredictorSlQuanPredict();
                m_predictorLayerThickness = m_pm.CreatePredictorLayerThickness();
                m_predictorSimcaQ = m_pm.CreatePredictorSimcaQ();
                m_predictorOlup = m_pm.CreatePredictorOlup();

                // The file readers and writers are created up front. The save and load methods
                // recreate any of them that comes back null.
                m_spc = m_pm.CreateSpectraFileIoSpc();
                m_ascii = m_pm.CreateSpectraFileIoAscii();
                m_cpf = m_pm.CreateSpectraFileIoCpf();

                // The spectrometer is checked only after all other wrappers exist. The catch
                // block's Destroy then disposes those wrappers when this throws.
                if (spectrometer == null)
                {
                    throw new WarningException("Can't create spectrometer");
                }

                if (usesHeads)
                {
                    // Compares requested heads against created ones. For example, three heads of a
                    // type other than None with only two created gives 3 against 2, and the
                    // initialization fails.
                    if (heads.Count(el => HeadType.None != el.Value.HeadType) != m_heads.Count)
                    {
                        throw new WarningException("Can't create head(s)");
                    }
                }

                // The spectrometer connects before heads and multiplexer are bound to its digital
                // I/O, because that binding goes through the spectrometer wrapper.
                spectrometer.Initialize(ip);

                if (usesHeads)
                {
                    m_heads.ToList().ForEach(el =>
                    {
                        // Each created head is bound to the spectrometer's digital I/O first. It
                        // then receives the waiting time and in, out and mask patterns requested
                        // for the same channel.
                        spectrometer.SetDigitalIO(el.Value);
                        el.Value.SetParameters(heads[el.Key].WaitingTime, heads[el.Key].HeadInPattern, heads[el.Key].HeadOutPattern, heads[el.Key].HeadPatternMask);
                    });
                }

                if (m_multiplexer != null)
                {
                    // The multiplexer is bound after the heads, and only when one was created.
                    spectrometer.SetDigitalIO(m_multiplexer);
                }

                // Ownership passes to the field, and the local is set to null, so the catch block
                // will not dispose the spectrometer while Destroy also holds it.
                m_spectrometer = spectrometer;
                spectrometer = null;

                // The spectrometer's notifications are forwarded as SpectrometerPropertyChanged.
                // Destroy removes this handler before disposing the spectrometer.
                m_spectrometer.PropertyChanged += OnSpectrometerPropertyChanged;

                // Each successful initialization gets a new session ID. Destroy resets it to
                // Guid.Empty.
                SessionId = Guid.NewGuid();
                m_ready = true;
            }
            catch (Exception)
            {
                // Only a spectrometer not yet moved into the field is disposed here. Destroy then
                // releases everything already assigned to fields, and the original exception is
                // rethrown.
                if (spectrometer != null)
                {
                    spectrometer.Dispose();
                }

                Destroy();

                throw;
            }
        }

        /// <summary>
        /// Sets multiplexer parameters.
        /// </summary>
        /// <param name="waitingTime"></param>
        /// <param name="switchingPatternMask"></param>
        /// <param name="switchingOperationCheckInput"></param>
        /// <param name="switchingPatterns"></param>
        public void SetMultiplexerParameters(double waitingTime, int switchingPatternMask, int switchingOperationCheckInput, Collection<int> switchingPatterns)
        {
            // Silently does nothing when the controller is not ready or has no multiplexer, for
            // example with the Simulation plugin.
            if (m_ready && m_multiplexer != null)
            {
                m_multiplexer.SetParameters(waitingTime, switchingPatternMask, switchingOperationCheckInput, switchingPatterns);
            }
        }

        // Private event to invoke by spectrometer's PropertyChanged.
        private void OnSpectrometerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Relays the spectrometer's change notification with the plugin as sender and null
            // event arguments, so handlers cannot tell which property changed.
            if (SpectrometerPropertyChanged != null)
            {
                SpectrometerPropertyChanged(sender, null);
            }
        }

        /// <summary>
        /// Determines whether spectra storage has an instance of the desired spectrum or not.
        /// </summary>
        /// <param name="spectrumId"></param>
        /// <returns></returns>
        public bool HasSpectrum(Guid spectrumId)
        {
            // Returns false, rather than throwing, before the spectra store exists.
            return m_spectra == null ? false : m_spectra.ContainsKey(spectrumId);
        }

        /// <summary>
        /// Removes an instance of the desired spectrum from the spectra storage.
        /// </summary>
        /// <param name="spectrumId"></param>
        public void RemoveSpectrum(Guid spectrumId)
        {
            // Unknown IDs and a missing store are both ignored. A found wrapper is disposed before
            // its entry is removed.
            if (m_spectra == null)
            {
                return;
            }

            PSSSpectrumWrapper spectrumWrapper;

            if (m_spectra.TryGetValue(spectrumId, out spectrumWrapper))
            {
                spectrumWrapper.Dispose();
                m_spectra.Remove(spectrumId);
            }
        }

        /// <summary>
        /// Gets an instance of the desired spectrum from the spectra storage.
        /// </summary>
        /// <param name="spectrumId"></param>
        /// <returns></returns>
        public Spectrum GetSpectrum(Guid spectrumId)
        {
            // Returns null for an unknown ID. The result is built around the stored wrapper, which
            // stays in the store under the same ID.
            if (!HasSpectrum(spectrumId))
            {
                return null;
            }

            PSSSpectrumWrapper spectrumWrapper;

            if (!m_spectra.TryGetValue(spectrumId, out spectrumWrapper))
            {
                return null;
            }

            return new Spectrum(spectrumWrapper, spectrumId);
        }

        /// <summary>
        /// Determines whether specified dark spectrum was measured with the same integration time or not.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="integrationTime"></param>
        /// <returns></returns>
        public bool IsDarkCompatible(int channel, double integrationTime)
        {
            // A channel with no dark returns false, so callers can use this single test for both
            // presence and compatibility.
            if (!IsDarkReady(channel))
            {
                return false;
            }

            // Compares the requested integration time with the stored raw dark's through
            // PSSSpectrumWrapper.IsCompatible.
            return PSSSpectrumWrapper.IsCompatible(integrationTime, m_darkRaws[channel]);
        }

        /// <summary>
        /// Determines whether any instance of the specified dark spectrum is being stored or not.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public bool IsDarkReady(int channel)
        {
            // Returns false before the first Initialize, and after Destroy has nulled the
            // dictionary.
            return m_darkRaws == null ? false : m_darkRaws.ContainsKey(channel);
        }

        /// <summary>
        /// Determines whether specified dark spectrum for reference was measured with the same integration time or not.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="integrationTime"></param>
        /// <returns></returns>
        public bool IsDarkForReferenceCompatible(int channel, double integrationTime)
        {
            // Same test as IsDarkCompatible, but against the dark kept for reference correction.
            if (!IsDarkForReferenceReady(channel))
            {
                return false;
            }

            return PSSSpectrumWrapper.IsCompatible(integrationTime, m_darkForReferenceRaws[channel]);
        }

        /// <summary>
        /// Determines whether any instance of the specified dark spectrum for reference is being stored or not.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public bool IsDarkForReferenceReady(int channel)
        {
            return m_darkForReferenceRaws == null ? false : m_darkForReferenceRaws.ContainsKey(channel);
        }

        /// <summary>
        /// Gets ID of returned instance of the specified dark spectrum.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public Guid GetRawDark(int channel)
        {
            // Returns Guid.Empty when the channel has no dark. Otherwise a new wrapper built from
            // the per-channel dark is stored under a new ID, so removing that ID does not dispose
            // the controller's own dark.
            if (!IsDarkReady(channel))
            {
                return Guid.Empty;
            }

            PSSSpectrumWrapper spectrum = new PSSSpectrumWrapper(m_darkRaws[channel]);
            Guid id = Guid.NewGuid();

            AddSpectrum(id, spectrum);

            return id;
        }

        /// <summary>
        /// Gets ID of returned instance of the specified dark for reference spectrum.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public Guid GetRawDarkForReference(int channel)
        {
            // Same as GetRawDark, but for the dark kept for reference correction.
            if (!IsDarkForReferenceReady(channel))
            {
                return Guid.Empty;
            }

            PSSSpectrumWrapper spectrum = new PSSSpectrumWrapper(m_darkForReferenceRaws[channel]);
            Guid id = Guid.NewGuid();

            AddSpectrum(id, spectrum);

            return id;
        }

        /// <summary>
        /// Determines whether specified reference spectrum was measured with the same integration time or not.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="integrationTime"></param>
        /// <returns></returns>
        public bool IsReferenceCompatible(int channel, double integrationTime)
        {
            if (!IsReferenceReady(channel))
            {
                return false;
            }

            return PSSSpectrumWrapper.IsCompatible(integrationTime, m_referenceRaws[channel]);
        }

        /// <summary>
        /// Determines whether any instance of the specified reference spectrum is being stored or not.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public bool IsReferenceReady(int channel)
        {
            return m_referenceRaws == null ? false : m_referenceRaws.ContainsKey(channel);
        }

        /// <summary>
        /// Gets ID of the returned instance of the specified reference spectrum.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public Guid GetRawReference(int channel)
        {
            // Returns Guid.Empty without a reference for the channel. Otherwise it stores a new
            // wrapper built from the raw, undarkened reference.
            if (!IsReferenceReady(channel))
            {
                return Guid.Empty;
            }

            PSSSpectrumWrapper spectrum = new PSSSpectrumWrapper(m_referenceRaws[channel]);
            Guid id = Guid.NewGuid();

            AddSpectrum(id, spectrum);

            return id;
        }

        /// <summary>
        /// Gets the integration time of the desired spectrum.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public double GetSpectrumIntegrationTime(Guid id)
        {
            PSSSpectrumWrapper source = null;

            // Unlike HasSpectrum, this throws a WarningException for a missing store or an unknown
            // ID instead of returning a default.
            if (m_spectra == null)
            {
                throw new WarningException("The spectra storage doesn't exist");
            }

            if (!m_spectra.TryGetValue(id, out source))
            {
                throw new WarningException("There is no desired source spectrum in the spectra storage");
            }

            return source.IntegrationTime;
        }

        /// <summary>
        /// Starts spectrum acquisition.
        /// </summary>
        /// <param name="integrationTime"></param>
        /// <param name="dark"></param>
        /// <param name="reference"></param>
        /// <param name="average"></param>
        /// <param name="count"></param>
        /// <param name="period"></param>
        public void StartAcquisition(double integrationTime, bool dark, bool reference, int average, int count, double period)
        {
            // Precondition: Initialize has succeeded, because m_spectrometer is used here without
            // a null check. The arguments are passed to the plugin unchanged.
            m_spectrometer.StartAcquisition(integrationTime, dark, reference, average, count, period);
        }

        /// <summary>
        /// Stops spectrum acquisition.
        /// </summary>
        public void StopAcquisition(bool clear)
        {
            // Before initialization or after Destroy this does nothing.
            if (m_spectrometer != null)
            {
                m_spectrometer.StopAcquisition(clear);
            }
        }

        /// <summary>
        /// Gets stored dark spectrum.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="integrationTime"></param>
        /// <param name="average"></param>
        /// <param name="measurementType"></param>
        /// <param name="unit"></param>
        /// <param name="superSamplingParameters"></param>
        /// <returns></returns>
        public Spectrum GetDarkSpectrum(int channel, double integrationTime, int average, MeasurementTypeDark measurementType, XUnit unit, SuperSamplingParameters superSamplingParameters)
        {
            // Measures a regular dark, not the dark used for reference correction.
            return GetDarkSpectrum(channel, integrationTime, average, measurementType, unit, superSamplingParameters, false);
        }

        /// <summary>
        /// Gets stored dark spectrum.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="integrationTime"></param>
        /// <param name="average"></param>
        /// <param name="measurementType"></param>
        /// <param name="unit"></param>
        /// <param name="superSamplingParameters"></param>
        /// <returns></returns>
        public Spectrum GetDarkSpectrum(int channel, double integrationTime, int average, MeasurementTypeDark measurementType, XUnit unit, SuperSamplingParameters superSamplingParameters, bool forReference)
        {
            // Averages outside 0 to 65535 become 1; for example, -3 or 70000 both give 1, while 0
            // and 10 pass through unchanged.
            if (0 > average || average > UInt16.MaxValue)
            {
                average = 1;
            }

            #region Helpers

            // Ownership after success: rawSpectrum moves into the per-channel dictionary, spectrum
            // into the store, and intermediate is always disposed in finally.
            PSSSpectrumWrapper rawSpectrum = null;
            PSSSpectrumWrapper intermediate = null;
            PSSSpectrumWrapper spectrum = null;

            double max = 0;

            #endregion
            try
            {
                #region Destroy existing dark

                // The old dark for the channel is disposed before measuring, so a failed or
                // invalid measurement leaves the channel with no dark at all.
                if (forReference)
                {
                    DestroyDarkForReference(channel);
                }
                else
                {
                    DestroyDark(channel);
                }

                #endregion
                #region Create a new dark

                // Runs a single dark acquisition. A null or invalid result returns null, and the
                // finally block still disposes any intermediate.
                rawSpectrum = GetRawSpectrum(integrationTime, true, false, average);

                if (rawSpectrum == null)
                {
                    return null;
                }

                // The peak is taken from the raw counts before any conversion, so the returned
                // Spectrum reports the raw maximum even for counts-per-second output.
                max = rawSpectrum.MaximumValue;

                switch (measurementType)
                {
                    case MeasurementTypeDark.IntensityCounts:
                        // Counts mode copies the raw spectrum, so intermediate is a separate
                        // wrapper that finally can dispose in every case.
                        intermediate = new PSSSpectrumWrapper(rawSpectrum);
                        break;

                    case MeasurementTypeDark.IntensityCountsPerSecond:
                        intermediate = rawSpectrum.CountsPerSecond();
                        break;
                }

                //Change x-unit and sample a spectrum
                spectrum = intermediate.WithXUnit(unit, superSamplingParameters);

                // The raw dark is kept per channel only after the unit conversion succeeded.
                // Without this ordering, a conversion failure would leave a disposed wrapper in
                // the dictionary.
                if (forReference)
                {
                    m_darkForReferenceRaws.Add(channel, rawSpectrum);
                }
                else
                {
                    m_darkRaws.Add(channel, rawSpectrum);
                }
                #endregion
                #region Keep the new dark for acquired spectra

                // Only the processed dark goes into the store. The raw dark is reachable through
                // GetRawDark or GetRawDarkForReference.
                Guid id = Guid.NewGuid();

                AddSpectrum(id, spectrum);

                #endregion

                // The result carries the raw peak computed above, not the peak of the converted
                // spectrum.
                return new Spectrum(spectrum, id, max);
            }
            catch (Exception)
            {
                // On failure, the raw spectrum and any converted result are disposed, so nothing
                // leaks into the store.
                if (rawSpectrum != null)
                {
                    rawSpectrum.Dispose();
                }

                if (spectrum != null)
                {
                    spectrum.Dispose();
                }

                throw;
            }
            finally
            {
                #region Destroy helpers

                // The intermediate is disposed on every path, because the stored spectrum was
                // derived from it with WithXUnit.
                if (intermediate != null)
                {
                    intermediate.Dispose();
                }

                #endregion
            }
        }

        /// <summary>
        /// Gets stored reference.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="integrationTime"></param>
        /// <param name="average"></param>
        /// <param name="measurementType"></param>
        /// <param name="subtractDark"></param>
        /// <param name="unit"></param>
        /// <param name="superSamplingParameters"></param>
        /// <returns></returns>
        public Spectrum GetReferenceSpectrum(int channel, double integrationTime, int average, bool subtractDark, MeasurementTypeReference measurementType, XUnit unit, SuperSamplingParameters superSamplingParameters)
        {
            // Uses the regular per-channel dark when subtractDark is true.
            return GetReferenceSpectrum(channel, integrationTime, average, subtractDark, measurementType, unit, superSamplingParameters, false);
        }

        /// <summary>
        /// Gets stored reference.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="integrationTime"></param>
        /// <param name="average"></param>
        /// <param name="measurementType"></param>
        /// <param name="subtractDark"></param>
        /// <param name="unit"></param>
        /// <param name="superSamplingParameters"></param>
        /// <returns></returns>
        public Spectrum GetReferenceSpectrum(int channel, double integrationTime, int average, bool subtractDark, MeasurementTypeReference measurementType, XUnit unit, SuperSamplingParameters superSamplingParameters, bool variousIntegrationTime)
        {
            // Averages outside 0 to 65535 become 1, as in GetDarkSpectrum.
            if (0 > average || average > UInt16.MaxValue)
            {
                average = 1;
            }

            #region Helpers

            // Ownership after success: spectrum and readyForSpectra move into the store, and
            // rawSubstraction and intermediate are disposed in finally.
            PSSSpectrumWrapper spectrum = null;
            PSSSpectrumWrapper rawSubstraction = null;
            PSSSpectrumWrapper intermediate = null;
            PSSSpectrumWrapper readyForSpectra = null;

            double max = 0;

            #endregion
            try
            {
                #region Destroy references
                // The previous reference for the channel is disposed first, so a failed
                // measurement leaves the channel without a reference.
                DestroyRef(channel);
                #endregion
                #region Create a new reference

                // Single acquisition with the reference flag set. A null or invalid result returns
                // null.
                spectrum = GetRawSpectrum(integrationTime, false, true, average);

                if (spectrum == null)
                {
                    return null;
                }

                // The peak is read from the raw reference before dark subtraction.
                max = spectrum.MaximumValue;

                #region Processing a raw-spectrum

                if (subtractDark)
                {
                    // Precondition: the chosen dictionary holds a dark for this channel, otherwise
                    // the indexer throws KeyNotFoundException. With variousIntegrationTime, the
                    // dark-for-reference is used, so a reference at 50 ms can be corrected by a 50
                    // ms dark while samples use another time.
                    rawSubstraction = spectrum.Subtract(variousIntegrationTime ? m_darkForReferenceRaws[channel] : m_darkRaws[channel]);
                }
                else
                {
                    // Without subtraction a copy is made, so rawSubstraction is a separate wrapper
                    // that finally can always dispose.
                    rawSubstraction = new PSSSpectrumWrapper(spectrum);
                }
                #endregion
                switch (measurementType)
                {
                    case MeasurementTypeReference.IntensityCounts:
                        intermediate = new PSSSpectrumWrapper(rawSubstraction);
                        break;

                    case MeasurementTypeReference.IntensityCountsPerSecond:
                        intermediate = rawSubstraction.CountsPerSecond();
                        break;

                    case MeasurementTypeReference.PercentOfMaximum:
                        // Percent-of-maximum needs no other spectrum. It is derived from the
                        // dark-corrected or copied reference alone.
                        intermediate = rawSubstraction.PercentOfMaximum();
                        break;
                }

                //Change x-unit and sample a spectrum
                readyForSpectra = intermediate.WithXUnit(unit, superSamplingParameters);

                // The per-channel reference is a new wrapper built from the raw, undarkened
                // measurement. This lets ResampleSpectrum later subtract whichever dark applies to
                // a sample.
                m_referenceRaws.Add(channel, new PSSSpectrumWrapper(spectrum));

                #endregion
                #region Keep the new reference for acquired spectra

                // Two IDs are created: idSpectra names the processed reference, and idSpectrum the
                // raw one, which is exposed through RawID.
                Guid idSpectra = Guid.NewGuid();
                Guid idSpectrum = Guid.NewGuid();

                Spectrum result = new Spectrum(readyForSpectra, idSpectra, max);

                // Both the processed and the raw reference stay in the store until RemoveSpectrum
                // or Destroy.
                AddSpectrum(idSpectra, readyForSpectra);
                AddSpectrum(idSpectrum, spectrum);

                result.RawID = idSpectrum;

                #endregion

                return result;
            }
            catch (Exception)
            {
                // Disposes the raw and processed spectra on failure. Unless the failure came at
                // the last steps, neither one has been stored yet.
                if (spectrum != null)
                {
                    spectrum.Dispose();
                }

                if (readyForSpectra != null)
                {
                    readyForSpectra.Dispose();
                }

                throw;
            }
            finally
            {
                #region Destroy helpers

                // The temporary subtraction and unit-conversion helpers are always disposed; only
                // their derived spectra survive.
                if (rawSubstraction != null)
                {
                    rawSubstraction.Dispose();
                }

                if (intermediate != null)
                {
                    intermediate.Dispose();
                }

                #endregion
            }
        }

        /// <summary>
        /// Gets stored reference.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="integrationTime"></param>
        /// <param name="average"></param>
        /// <param name="measurementType"></param>
        /// <param name="subtractDark"></param>
        /// <param name="unit"></param>
        /// <param name="superSamplingParameters"></param>
        /// <returns></returns>
        public Spectrum GetReferenceSpectrumAuto(int channel, double integrationTime, int average, bool subtractDark, MeasurementTypeReference measurementType, XUnit unit, SuperSamplingParameters superSamplingParameters)
        {
            try
            {
                // Switches the channel's head to its internal reference for the measurement.
                // Without a head for the channel, this does nothing.
                UseInternalRef(channel, true);

                // Uses the regular dark for subtraction, because this overload passes
                // variousIntegrationTime as false.
                return GetReferenceSpectrum(channel, integrationTime, average, subtractDark, measurementType, unit, superSamplingParameters);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The finally block switches the internal reference off again even when the
                // measurement throws.
                UseInternalRef(channel, false);
            }
        }

        /// <summary>
        /// Gets sample spectrum.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="integrationTime"></param>
        /// <param name="average"></param>
        /// <param name="subtractDark"></param>
        /// <param name="measurementType"></param>
        /// <param name="unit"></param>
        /// <param name="superSamplingParameters"></param>
        /// <param name="preloadedDarkAndReference"></param>
        /// <returns></returns>
        public Spectrum GetSampleSpectrum(int channel, double integrationTime, int average, bool subtractDark, MeasurementTypeSample measurementType, XUnit unit, SuperSamplingParameters superSamplingParameters, PreloadedDarkAndReference preloadedDarkAndReference)
        {
            // Uses the regular per-channel dark for the reference correction.
            return GetSampleSpectrum(channel, integrationTime, average, subtractDark, measurementType, unit, superSamplingParameters, preloadedDarkAndReference, false);
        }

        /// <summary>
        /// Gets sample spectrum.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="integrationTime"></param>
        /// <param name="average"></param>
        /// <param name="subtractDark"></param>
        /// <param name="measurementType"></param>
        /// <param name="unit"></param>
        /// <param name="superSamplingParameters"></param>
        /// <param name="preloadedDarkAndReference"></param>
        /// <returns></returns>
        public Spectrum GetSampleSpectrum(int channel, double integrationTime, int average, bool subtractDark, MeasurementTypeSample measurementType, XUnit unit, SuperSamplingParameters superSamplingParameters, PreloadedDarkAndReference preloadedDarkAndReference, bool variousIntegrationTime)
        {
            // Averages outside 0 to 65535 become 1.
            if (0 > average || average > UInt16.MaxValue)
            {
                average = 1;
            }

            PSSSpectrumWrapper raw = null;
            PSSSpectrumWrapper resampled = null;

            double max = 0;

            try
            {
                // Single acquisition with neither the dark nor the reference flag set. A null or
                // invalid result returns null.
                raw = GetRawSpectrum(integrationTime, false, false, average);

                if (raw == null)
                {
                    return null;
                }

                // The peak is taken from the raw sample before processing.
                max = raw.MaximumValue;

                // ResampleSpectrum applies the dark, the reference and the x-unit conversion to a
                // new wrapper and leaves raw untouched.
                resampled = ResampleSpectrum(raw, channel, subtractDark, measurementType, unit, superSamplingParameters, preloadedDarkAndReference, variousIntegrationTime);

                // idSpectra names the processed sample, and idRaw the unprocessed one, exposed as
                // RawID.
                Guid idSpectra = Guid.NewGuid();
                Guid idRaw = Guid.NewGuid();

                Spectrum result = new Spectrum(resampled, idSpectra, max);

                // Both spectra go into the store, so a caller who no longer needs them must call
                // RemoveSpectrum for each ID.
                AddSpectrum(idSpectra, resampled);
                AddSpectrum(idRaw, raw);

                result.RawID = idRaw;

                return result;
            }
            catch (Exception)
            {
                // On failure, the resampled and raw spectra are disposed before rethrowing.
                if (resampled != null)
                {
                    resampled.Dispose();
                }

                if (raw != null)
                {
                    raw.Dispose();
                }

                throw;
            }
        }

        /// <summary>
        /// Gets sample spectrum.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="integrationTime"></param>
        /// <param name="average"></param>
        /// <param name="subtractDark"></param>
        /// <param name="measurementType"></param>
        /// <param name="unit"></param>
        /// <param name="superSamplingParameters"></param>
        /// <param name="preloadedDarkAndReference"></param>
        /// <returns></returns>
        public Spectrum GetSpectrum(int channel, bool subtractDark, bool newest, MeasurementTypeSample measurementType, XUnit unit, SuperSamplingParameters superSamplingParameters, PreloadedDarkAndReference preloadedDarkAndReference)
        {
            // Uses the regular per-channel dark for the reference correction.
            return GetSpectrum(channel, subtractDark, newest, measurementType, unit, superSamplingParameters, preloadedDarkAndReference, false);
        }

        /// <summary>
        /// Gets sample spectrum.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="subtractDark"></param>
        /// <param name="measurementType"></param>
        /// <param name="unit"></param>
        /// <param name="superSamplingParameters"></param>
        /// <param name="preloadedDarkAndReference"></param>
        /// <returns></returns>
        public Spectrum GetSpectrum(int channel, bool subtractDark, bool newest, MeasurementTypeSample measurementType, XUnit unit, SuperSamplingParameters superSamplingParameters, PreloadedDarkAndReference preloadedDarkAndReference, bool variousIntegrationTime)
        {
            PSSSpectrumWrapper raw = null;
            PSSSpectrumWrapper resampled = null;

            double max = 0;

            try
            {
                // Reads from the buffer of an acquisition already started with StartAcquisition,
                // instead of starting its own. The newest flag is passed to the plugin unchanged.
                raw = m_spectrometer.GetSpectrum(newest);   //Get a spectrum from the internal buffer

                // Stop requests are checked after the possibly blocking read. A
                // ThreadAbortException raised here still passes through the catch below, so raw is
                // disposed.
                CheckStopRequest();

                if (raw == null || !raw.IsValid)
                {
                    return null;
                }

                // The peak is taken from the raw buffered spectrum.
                max = raw.MaximumValue;

                resampled = ResampleSpectrum(raw, channel, subtractDark, measurementType, unit, superSamplingParameters, preloadedDarkAndReference, variousIntegrationTime);

                Guid idSpectra = Guid.NewGuid();
                Guid idRaw = Guid.NewGuid();

                // Besides the peak, the result carries the spectrometer's AvailableSpectra value,
                // read after this spectrum was taken.
                Spectrum result = new Spectrum(resampled, idSpectra, max, m_spectrometer.AvailableSpectra);

                AddSpectrum(idSpectra, resampled);
                // The raw buffered spectrum is stored as well and exposed through RawID.
                AddSpectrum(idRaw, raw);

                result.RawID = idRaw;

                return result;
            }
            catch (Exception)
            {
                // On failure, both spectra are disposed before rethrowing.
                if (resampled != null)
                {
                    resampled.Dispose();
                }

                if (raw != null)
                {
                    raw.Dispose();
                }

                throw;
            }
        }

        /// <summary>
        /// Transforms desired spectrum into another spectrum in accordance with desired type.
        /// </summary>
        /// <param name="sourceId"></param>
        /// <param name="referenceId"></param>
        /// <param name="measurementType"></param>
        /// <returns></returns>
        public Guid TransformSpectrum(Guid sourceId, Guid referenceId, MeasurementTypeSample measurementType)
        {
            // Converts an already stored spectrum without any dark handling. All inputs stay in
            // the store, and only the result is added.
            PSSSpectrumWrapper intermediate = null;

            if (m_spectra == null)
            {
                throw new WarningException("The spectra storage doesn't exist");
            }

            PSSSpectrumWrapper source;
            if (!m_spectra.TryGetValue(sourceId, out source))
            {
                throw new WarningException("There is no desired source spectrum in the spectra storage");
            }

            PSSSpectrumWrapper reference;
            // The reference ID is looked up for every type, so even counts and percent conversions
            // need a valid stored reference ID.
            if (!m_spectra.TryGetValue(referenceId, out reference))
            {
                throw new WarningException("There is no desired reference spectrum in the spectra storage");
            }

            Guid id = Guid.Empty;

            try
            {
                switch (measurementType)
                {
                    #region Simple cases

                    // Counts mode copies the source, so the new ID names a separate wrapper from
                    // the source.
                    case MeasurementTypeSample.IntensityCounts:
                        intermediate = new PSSSpectrumWrapper(source);
                        break;

                    case MeasurementTypeSample.IntensityCountsPerSecond:
                        intermediate = source.CountsPerSecond();
                        break;

                    #endregion
                    #region Cases which require a reference

                    case MeasurementTypeSample.Transmission:
                        intermediate = source.Transmittance(reference);
                        break;

                    case MeasurementTypeSample.Reflectance:
                        intermediate = source.Reflectance(reference);
                        break;

                    #endregion
                    #region Special cases
                    case MeasurementTypeSample.PercentOfMaximum:
                        intermediate = source.PercentOfMaximum();
                        break;

                    case MeasurementTypeSample.Absorbance:
                        intermediate = source.Absorbance(reference);
                        break;

                    case MeasurementTypeSample.KubelkaMunk:
                        intermediate = source.KubelkaMunk(reference);
                        break;
                    #endregion

                    // Any other enum value throws a WarningException that names the type.
                    default:
                        //Unknown type
                        throw new WarningException(string.Format(CultureInfo.InvariantCulture, "Can't transform to this type - {0}", measurementType));
                }

                id = Guid.NewGuid();

                // The store takes ownership of the new spectrum here.
                AddSpectrum(id, intermediate);

                // Setting intermediate to null after storing keeps the catch block from disposing
                // a spectrum that the store now owns.
                intermediate = null;
            }
            catch (Exception)
            {
                if (intermediate != null)
                {
                    intermediate.Dispose();
                }

                throw;
            }

            // Guid.Empty is never returned, because every failure path throws.
            return id;
        }

        /// <summary>
        /// Subtracts the desired spectrum from another spectrum
        /// </summary>
        /// <param name="sourceId"></param>
        /// <param name="darkId"></param>
        /// <returns></returns>
        public Guid SubtractSpectrum(Guid sourceId, Guid darkId)
        {
            PSSSpectrumWrapper intermediate = null;
            PSSSpectrumWrapper source = null;
            PSSSpectrumWrapper dark = null;

            if (m_spectra == null)
            {
                throw new WarningException("The spectra storage doesn't exist");
            }

            if (!m_spectra.TryGetValue(sourceId, out source))
            {
                throw new WarningException("There is no desired source spectrum in the spectra storage");
            }

            if (!m_spectra.TryGetValue(darkId, out dark))
            {
                throw new WarningException("There is no desired dark spectrum in the spectra storage");
            }

            // Both inputs remain in the store unchanged; only the difference is added under a new
            // ID.
            intermediate = source.Subtract(dark);

            Guid id = Guid.NewGuid();

            AddSpectrum(id, intermediate);

            return id;
        }

        /// <summary>
        /// Recalculates spectrum with another dataset
        /// </summary>
        public Guid SpectrumWithY(Guid sourceId, IEnumerable<double> yValues)
        {
            PSSSpectrumWrapper source = null;
            PSSSpectrumWrapper intermediate = null;

            if (m_spectra == null)
            {
                throw new WarningException("The spectra storage doesn't exist");
            }

            if (!m_spectra.TryGetValue(sourceId, out source))
            {
                throw new WarningException("There is no desired source spectrum in the spectra storage");
            }

            // Keeps the source's Y unit while replacing its Y values. The values are copied into a
            // list first, so a lazy sequence is enumerated only once.
            intermediate = source.WithY(source.YUnit, new Collection<double>(yValues.ToList()));

            Guid id = Guid.NewGuid();

            // The source stays in the store; the new spectrum gets its own ID.
            AddSpectrum(id, intermediate);

            return id;
        }

        /// <summary>
        /// Calculates cosinus between two spectra
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public double Cosines(Guid x, Guid y)
        {
            PSSSpectrumWrapper spectrumX = null;
            PSSSpectrumWrapper spectrumY = null;

            if (m_spectra == null)
            {
                throw new WarningException("The spectra storage doesn't exist");
            }

            if (!m_spectra.TryGetValue(x, out spectrumX))
            {
                throw new WarningException("There is no desired source spectrum in the spectra storage");
            }

            if (!m_spectra.TryGetValue(y, out spectrumY))
            {
                throw new WarningException("There is no desired source spectrum in the spectra storage");
            }

            // Both spectra must be in the store. The calculation is done by the static
            // PSSSpectrumWrapper.Cosines helper.
            return PSSSpectrumWrapper.Cosines(spectrumX, spectrumY);
        }

        /// <summary>
        /// Restores stored raw-spectrum from the desired spectrum.
        /// </summary>
        /// <param name="sourceId"></param>
        /// <param name="referenceId"></param>
        /// <param name="measurementType"></param>
        /// <returns></returns>
        public Guid RestoreRawSpectrum(Guid sourceId, Guid referenceId, MeasurementTypeSample measurementType)
        {
            // Rebuilds raw counts from a processed spectrum and its reference, and stores the
            // result under a new ID.
            PSSSpectrumWrapper source = null;
            PSSSpectrumWrapper reference = null;
            PSSSpectrumWrapper intermediate = null;

            if (m_spectra == null)
            {
                throw new WarningException("The spectra storage doesn't exist");
            }

            if (!m_spectra.TryGetValue(sourceId, out source))
            {
                throw new WarningException("There is no desired source spectrum in the spectra storage");
            }

            if (!m_spectra.TryGetValue(referenceId, out reference))
            {
                throw new WarningException("There is no desired reference spectrum in the spectra storage");
            }

            // Only Reflectance and Absorbance can be reversed. Every other type throws a
            // WarningException that names it.
            switch (measurementType)
            {
                case MeasurementTypeSample.Reflectance:
                    intermediate = source.RawFromReflectance(reference);
                    break;

                case MeasurementTypeSample.Absorbance:
                    intermediate = source.RawFromAbsorbance(reference);
                    break;

                default:
                    throw new WarningException(string.Format(CultureInfo.InvariantCulture, "Can't restore from this type - {0}", measurementType));
            }

            Guid id = Guid.NewGuid();

            AddSpectrum(id, intermediate);

            return id;
        }

        /// <summary>
        /// Re-samples the spectrum depending on the spectrometer properties and the super-sampling parameter
        /// </summary>
        /// <param name="sourceId"></param>
        /// <param name="unit"></param>
        /// <param name="superSamplingParameters"></param>
        /// <param name="props"></param>
        /// <returns></returns>
        public Guid SpectrumSuperSampling(Guid sourceId, XUnit unit, SuperSamplingParameters superSamplingParameters, SpectrometerProperties props)
        {
            PSSSpectrumWrapper source = null;
            PSSSpectrumWrapper intermediate = null;

            if (m_spectra == null)
            {
                throw new WarningException("The spectra storage doesn't exist");
            }

            if (!m_spectra.TryGetValue(sourceId, out source))
            {
                throw new WarningException("There is no desired source spectrum in the spectra storage");
            }

            // The spectrometer-properties step is an intermediate that the using block disposes.
            // Only its x-unit conversion is kept.
            using (PSSSpectrumWrapper temp = source.WithSpectrometerProperties(props))
            {
                intermediate = temp.WithXUnit(unit, superSamplingParameters);
            }

            Guid id = Guid.NewGuid();

            // The source remains stored; the resampled spectrum is added under its own ID.
            AddSpectrum(id, intermediate);

            return id;
        }

        // Private method to get the processed spectrum.
        private PSSSpectrumWrapper ResampleSpectrum(
            PSSSpectrumWrapper spectrum,
            int channel,
            bool subtractDark,
            MeasurementTypeSample measurementType,
            XUnit unit,
            SuperSamplingParameters superSamplingParameters,
            PreloadedDarkAndReference preloadedDarkAndReference,
            bool variousIntegrationTime)
        {

            #region Helpers

            // The caller keeps ownership of the input spectrum. This method returns a new wrapper
            // that the caller must store or dispose, and it disposes all its helpers itself.
            PSSSpectrumWrapper substracted = null;
            PSSSpectrumWrapper reference = null;

            PSSSpectrumWrapper intermediate = null;
            PSSSpectrumWrapper result = null;

            #endregion
            try
            {
                #region Processing a raw-spectrum

                // Preloaded spectra take priority over the per-channel dark and reference
                // dictionaries. The channel argument is then only used in the other branch.
                if (preloadedDarkAndReference != null)
                {
                    if (subtractDark)
                    {
                        // Precondition: DarkID is in the store, otherwise the indexer throws
                        // KeyNotFoundException. A preload made without a dark file carries
                        // Guid.Empty here, so subtractDark must be false for it.
                        substracted = spectrum.Subtract(m_spectra[preloadedDarkAndReference.DarkID]);

                        // A various-integration-time preload corrects the reference with its own
                        // dark-for-reference ID. A plain preload uses the sample dark for both
                        // corrections.
                        PreloadedDarkAndReferenceVariousIntegrationTime variousIntegrationTimePreload = preloadedDarkAndReference as PreloadedDarkAndReferenceVariousIntegrationTime;
                        Guid idDarkForReference = variousIntegrationTimePreload != null ? variousIntegrationTimePreload.DarkForReferenceID : preloadedDarkAndReference.DarkID;

                        // In the preloaded branch the reference is prepared whatever the
                        // measurement type, unlike the per-channel branch below.
                        reference = m_spectra[preloadedDarkAndReference.ReferenceID].Subtract(m_spectra[idDarkForReference]);
                    }
                    else
                    {
                        // Without subtraction, copies of the sample and the stored reference are
                        // used, so finally can dispose both.
                        substracted = new PSSSpectrumWrapper(spectrum);
                        reference = new PSSSpectrumWrapper(m_spectra[preloadedDarkAndReference.ReferenceID]);
                    }
                }
                else
                {
                    if (subtractDark)
                    {
                        // Precondition: a regular dark exists for the channel, otherwise the
                        // indexer throws KeyNotFoundException.
                        substracted = spectrum.Subtract(m_darkRaws[channel]);
                        // The reference is only prepared when one is kept for the channel and the
                        // type needs it; otherwise reference stays null. With variousIntegrationTime,
                        // the reference is corrected with the channel's dark-for-reference.
                        reference = IsReferenceReady(channel) && measurementType.IsReferenceRequired() ? m_referenceRaws[channel].Subtract(variousIntegrationTime ? m_darkForReferenceRaws[channel] : m_darkRaws[channel]) : null;
                    }
                    else
                    {
                        // The sample is copied, so every path gives a wrapper that finally can
                        // dispose.
                        substracted = new PSSSpectrumWrapper(spectrum);

                        // Counts, counts per second and percent of maximum never need the
                        // reference, so none is copied for them.
                        if (IsReferenceReady(channel) && measurementType.IsReferenceRequired())
                        {
                            reference = new PSSSpectrumWrapper(m_referenceRaws[channel]);
                        }
                    }
                }
                #endregion

                // Any measurement type not listed leaves intermediate null.
                switch (measurementType)
                {
                    #region Simple cases

                    // Counts mode copies the corrected sample, so intermediate is always separate
                    // from substracted.
                    case MeasurementTypeSample.IntensityCounts:
                        intermediate = new PSSSpectrumWrapper(substracted);
                        break;

                    case MeasurementTypeSample.IntensityCountsPerSecond:
                        intermediate = substracted.CountsPerSecond();
                        break;

                    #endregion
                    #region Cases which require a reference

                    case MeasurementTypeSample.Transmission:
                        // Transmission, reflectance, absorbance and Kubelka-Munk divide against
                        // the prepared reference, which was dark-corrected above when subtractDark
                        // is true.
                        intermediate = substracted.Transmittance(reference);
                        break;

                    case MeasurementTypeSample.Reflectance:
                        intermediate = substracted.Reflectance(reference);
                        break;

                    #endregion
                    #region Special cases

                    case MeasurementTypeSample.PercentOfMaximum:
                        intermediate = substracted.PercentOfMaximum();
                        break;

                    case MeasurementTypeSample.Absorbance:
                        intermediate = substracted.Absorbance(reference);
                        break;

                    case MeasurementTypeSample.KubelkaMunk:
                        intermediate = substracted.KubelkaMunk(reference);
                        break;

                    #endregion
                }

                //Change x-unit and sample a spectrum
                result = intermediate.WithXUnit(unit, superSamplingParameters);

                // The result goes back to the caller, who stores it; helpers are disposed in
                // finally.
                return result;
            }
            catch (Exception)
            {
                // Only the result is disposed here, because the finally block below takes care of
                // the helpers.
                if (result != null)
                {
                    result.Dispose();
                }

                throw;
            }
            finally
            {
                #region Destroy helpers

                // The corrected sample, the reference copy and the intermediate are disposed on
                // every path; the caller's input spectrum is untouched.
                if (substracted != null)
                {
                    substracted.Dispose();
                }

                if (reference != null)
                {
                    reference.Dispose();
                }

                if (intermediate != null)
                {
                    intermediate.Dispose();
                }

                #endregion
            }
        }

        /// <summary>
        /// Gets a minimal allowed measurement period between a start and a start trigger for a specified integration time and count of averages.
        /// </summary>
        /// <param name="integrationTime"></param>
        /// <param name="average"></param>
        /// <returns></returns>
        public double? GetMinimalMeasurementPeriod(double integrationTime, int average)
        {
            // Returns null before initialization, and also when the native plugin raises an
            // SEHException, instead of passing the error on.
            if (m_spectrometer == null)
            {
                return null;
            }

            try
            {
                return m_spectrometer.GetMinimalMeasurementPeriod(integrationTime, average);
            }
            catch (System.Runtime.InteropServices.SEHException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a sensor readout time.
        /// </summary>
        public double? SensorReadoutTime
        {
            get
            {
                if (m_spectrometer == null)
                {
                    return null;
                }

                try
                {
                    // Like GetMinimalMeasurementPeriod, this returns null when there is no
                    // spectrometer or the plugin raises an SEHException.
                    return m_spectrometer.GetSensorReadoutTime();
                }
                catch (System.Runtime.InteropServices.SEHException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets a minimum allowed integration time.
        /// </summary>
        public double MinimalIntegrationTime => m_spectrometer == null ? 0 : m_spectrometer.MinimalIntegrationTime;

        /// <summary>
        /// Gets a maximum allowed integration time.
        /// </summary>
        public double MaximalIntegrationTime => m_spectrometer == null ? 0 : m_spectrometer.MaximalIntegrationTime;

        /// <summary>
        /// Gets a sensor temperature.
        /// </summary>
        public double SensorTemperature => m_spectrometer == null ? double.NaN : m_spectrometer.SensorTemperature;

        /// <summary>
        /// Saves desired spectrum as an ASCII standard file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="path"></param>
        /// <param name="spectrumId"></param>
        /// <param name="fileNameMode"></param>
        /// <param name="append"></param>
        /// <param name="headerFormatAscii"></param>
        /// <param name="spectrumFormatAscii"></param>
        /// <param name="delimiter"></param>
        /// <param name="maximumFileSize"></param>
        /// <returns></returns>
        public string SaveSpectrumAsAscii(string fileName, string path, Guid spectrumId, FileNameMode fileNameMode, bool append, AsciiHeaderFormat headerFormatAscii, SpectrumFormatAscii spectrumFormatAscii, AsciiDelimiter delimiter, long maximumFileSize)
        {
            // Recreates the ASCII writer when Destroy or a failed creation left it null. It still
            // throws a WarningException if the plugin manager cannot supply one.
            if (m_ascii == null)
            {
                m_ascii = m_pm.CreateSpectraFileIoAscii();

                if (m_ascii == null)
                {
                    throw new WarningException("The ASCII reader doesn't exist");
                }
            }

            if (m_spectra == null)
            {
                throw new WarningException("The spectra storage doesn't exist");
            }

            PSSSpectrumWrapper spectrum;
            if (!m_spectra.TryGetValue(spectrumId, out spectrum))
            {
                throw new WarningException("There is no desired spectrum in the spectra storage");
            }

            // The single shared writer is reconfigured before every save, so format, delimiter and
            // size settings apply only to this call. LoadSpectra later overwrites them with its
            // own load settings.
            m_ascii.SetParameters(fileName, path, fileNameMode, append, headerFormatAscii, spectrumFormatAscii, delimiter, maximumFileSize);

            // Returns whatever name or path the plugin reports for the written file.
            return m_ascii.Save(spectrum);
        }

        /// <summary>
        /// Saves desired spectrum as an SPC standard file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="path"></param>
        /// <param name="spectrumId"></param>
        /// <param name="fileNameMode"></param>
        /// <param name="append"></param>
        /// <param name="maximumFileSize"></param>
        /// <returns></returns>
        public string SaveSpectrumAsSpc(string fileName, string path, Guid spectrumId, FileNameMode fileNameMode, bool append, SpectrumFormatSpc spectrumFormat, long maximumFileSize)
        {
            // Recreates the SPC writer on demand, in the same way as the ASCII writer.
            if (m_spc == null)
            {
                m_spc = m_pm.CreateSpectraFileIoSpc();

                if (m_spc == null)
                {
                    throw new WarningException("The SPC reader doesn't exist");
                }
            }

            if (m_spectra == null)
            {
                throw new WarningException("The spectra storage doesn't exist");
            }

            PSSSpectrumWrapper spectrum;
            if (!m_spectra.TryGetValue(spectrumId, out spectrum))
            {
                throw new WarningException("There is no desired spectrum in the spectra storage");
            }

            // The SPC writer is reconfigured before each save. Here spectrumFormat comes before
            // append, unlike the order of the method's own parameters.
            m_spc.SetParameters(fileName, path, fileNameMode, spectrumFormat, append, maximumFileSize);

            return m_spc.Save(spectrum);
        }

        /// <summary>
        /// Saves desired spectrum as a CPF standard file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="path"></param>
        /// <param name="spectrumId"></param>
        /// <param name="fileNameMode"></param>
        /// <param name="append"></param>
        /// <param name="maximumFileSize"></param>
        /// <param name="seriesName"></param>
        /// <param name="spectraName"></param>
        /// <param name="sampleName"></param>
        /// <returns></returns>
        public string SaveSpectrumAsCpf(string fileName, string path, Guid spectrumId, FileNameMode fileNameMode, bool append, long maximumFileSize, string seriesName, string spectraName, string sampleName)
        {
            // Saves without converting absorbance to reflectance.
            return SaveSpectrumAsCpf(fileName, path, spectrumId, fileNameMode, append, maximumFileSize, seriesName, spectraName, sampleName, false);
        }

        /// <summary>
        /// Saves desired spectrum as a CPF standard file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="path"></param>
        /// <param name="spectrumId"></param>
        /// <param name="fileNameMode"></param>
        /// <param name="append"></param>
        /// <param name="maximumFileSize"></param>
        /// <param name="seriesName"></param>
        /// <param name="spectraName"></param>
        /// <param name="sampleName"></param>
        /// <returns></returns>
        public string SaveSpectrumAsCpf(string fileName, string path, Guid spectrumId, FileNameMode fileNameMode, bool append, long maximumFileSize, string seriesName, string spectraName, string sampleName, bool convertAbsorbanceToReflectance)
        {
            // Recreates the CPF writer on demand, in the same way as the ASCII writer.
            if (m_cpf == null)
            {
                m_cpf = m_pm.CreateSpectraFileIoCpf();

                if (m_cpf == null)
                {
                    throw new WarningException("The CPF reader doesn't exist");
                }
            }

            if (m_spectra == null)
            {
                throw new WarningException("The spectra storage doesn't exist");
            }

            PSSSpectrumWrapper spectrum;
            if (!m_spectra.TryGetValue(spectrumId, out spectrum))
            {
                throw new WarningException("There is no desired spectrum in the spectra storage");
            }

            m_cpf.SetParameters(fileName, path, fileNameMode, append, maximumFileSize, seriesName, spectraName, sampleName, convertAbsorbanceToReflectance);

            // The result stays empty if Save throws, and the finally block then uses the fallback
            // file name.
            string result = string.Empty;

            try
            {
                result = m_cpf.Save(spectrum);
            }
            finally
            {
                // Uses the name the plugin returned, or else the requested file with a ".cpf"
                // extension; for example, path "out" and fileName "s1" give "out\s1.cpf" on
                // Windows. This runs even when Save threw, and that exception still propagates.
                string realFileName = !string.IsNullOrEmpty(result) ? result : Path.Combine(path, fileName + ".cpf");
                if (File.Exists(realFileName))
                {
                    // Only the ReadOnly bit is cleared, so the saved file can be appended to or
                    // overwritten later; other attributes are kept.
                    File.SetAttributes(realFileName, File.GetAttributes(realFileName) & ~FileAttributes.ReadOnly);
                }
            }

            return result;
        }

        /// <summary>
        /// Loads spectra from a desired file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="signalStop"></param>
        /// <returns></returns>
        public Collection<Spectrum> LoadSpectra(string fileName, ref bool signalStop, AsciiDelimiter delimiter)
        {
            Collection<PSSSpectrumWrapper> spectra = null;

            try
            {
                #region Check if the plug-ins manager is created
                // Creates the plugin manager and spectra store when needed, so files can be loaded
                // before Initialize has been called.
                CreatePluginManagerWrapper();
                #endregion
                // The extension test ignores case, so ".spc", ".Spc" and ".SPC" all match. Any
                // other extension, or none, is read as ASCII.
                if (string.Compare(Path.GetExtension(fileName), ".SPC", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    #region Prepare to load spectra from SPC

                    if (m_spc == null)
                    {
                        m_spc = m_pm.CreateSpectraFileIoSpc();

                        if (m_spc == null)
                        {
                            throw new WarningException("The SPC reader doesn't exist");
                        }
                    }

                    #endregion

                    #region Load spectra
                    // signalStop is passed by reference, so the plugin can see a stop flag that
                    // the caller changes during a long load.
                    spectra = m_spc.Load(fileName, ref signalStop);
                    #endregion
                }
                else if (string.Compare(Path.GetExtension(fileName), ".CPF", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    #region Prepare to load spectra from CPF

                    if (m_cpf == null)
                    {
                        m_cpf = m_pm.CreateSpectraFileIoCpf();

                        if (m_cpf == null)
                        {
                            throw new WarningException("The CPF reader doesn't exist");
                        }
                    }

                    #endregion

                    #region Load spectra
                    // Records whether the file was read-only before loading. Only a file that was
                    // writable beforehand has its ReadOnly bit cleared afterwards, so a file that
                    // was already read-only stays that way.
                    bool readonlyFile = (FileAttributes.ReadOnly & File.GetAttributes(fileName)) > 0;

                    spectra = m_cpf.Load(fileName, ref signalStop);

                    if (!readonlyFile)
                    {
                        File.SetAttributes(fileName, File.GetAttributes(fileName) & ~FileAttributes.ReadOnly);
                    }
                    #endregion
                }
                else
                {
                    #region Prepare to load spectra from ASCII

                    if (m_ascii == null)
                    {
                        m_ascii = m_pm.CreateSpectraFileIoAscii();

                        if (m_ascii == null)
                        {
                            throw new WarningException("The ASCII reader doesn't exist");
                        }
                    }

                    #endregion
                    #region Load spectra
                    // The ASCII reader is reset to fixed load settings with the caller's
                    // delimiter, which replaces any settings left by SaveSpectrumAsAscii.
                    m_ascii.SetParameters(string.Empty, string.Empty, FileNameMode.File, true, AsciiHeaderFormat.OnlyHeader, SpectrumFormatAscii.WavelengthDotValue, delimiter, 0);
                    spectra = m_ascii.Load(fileName, ref signalStop);
                    #endregion
                }

                // A stop request that arrived during the load aborts here, and the catch block
                // disposes the loaded spectra.
                CheckStopRequest();

                // Each loaded wrapper is stored under a new ID. ToList forces this inside the try
                // block, so every spectrum is stored before the collection is returned.
                return new Collection<Spectrum>(
                    new List<PSSSpectrumWrapper>(spectra)
                    .Select(el =>
                    {
                        Guid idSpectrum = Guid.NewGuid();

                        AddSpectrum(idSpectrum, el);

                        return new Spectrum(el, idSpectrum);
                    }).ToList()
                    );
            }
            catch (Exception)
            {
                #region Destroy loaded spectra if any problem on the prediction/after that
                // Every loaded wrapper is disposed before the exception is rethrown.
                if (spectra != null)
                {
                    foreach (PSSSpectrumWrapper el in spectra)
                    {
                        el.Dispose();
                    }
                }
                spectra = null;
                #endregion
                throw;
            }
        }

        /// <summary>
        /// Loads a single raw spectrum using the same extension rules as LoadSpectra, and stores it
        /// under a new ID. The preload methods use it for their dark and reference files.
        /// </summary>
        internal Spectrum LoadRawSpectrum(string fileName, AsciiDelimiter delimiter)
        {
            PSSSpectrumWrapper spectrum = null;

            try
            {
                #region Check if the plug-ins manager is created
                CreatePluginManagerWrapper();
                #endregion
                if (string.Compare(Path.GetExtension(fileName), ".SPC", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    #region Prepare to load spectra from SPC

                    if (m_spc == null)
                    {
                        m_spc = m_pm.CreateSpectraFileIoSpc();

                        if (m_spc == null)
                        {
                            throw new WarningException("The SPC reader doesn't exist");
                        }
                    }

                    #endregion

                    #region Load spectra
                    spectrum = m_spc.LoadRaw(fileName);
                    #endregion
                }
                else if (string.Compare(Path.GetExtension(fileName), ".CPF", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    #region Prepare to load spectra from CPF

                    if (m_cpf == null)
                    {
                        m_cpf = m_pm.CreateSpectraFileIoCpf();

                        if (m_cpf == null)
                        {
                            throw new WarningException("The CPF reader doesn't exist");
                        }
                    }

                    #endregion

                    #region Load spectra
                    // As in LoadSpectra, a file that was writable before loading has its ReadOnly
                    // bit cleared afterwards.
                    bool readonlyFile = (FileAttributes.ReadOnly & File.GetAttributes(fileName)) > 0;

                    spectrum = m_cpf.LoadRaw(fileName);

                    if (!readonlyFile)
                    {
                        File.SetAttributes(fileName, File.GetAttributes(fileName) & ~FileAttributes.ReadOnly);
                    }
                    #endregion
                }
                else
                {
                    #region Prepare to load spectra from ASCII

                    if (m_ascii == null)
                    {
                        m_ascii = m_pm.CreateSpectraFileIoAscii();

                        if (m_ascii == null)
                        {
                            throw new WarningException("The ASCII reader doesn't exist");
                        }
                    }

                    #endregion
                    #region Load spectra
                    // Uses the same fixed ASCII load settings as LoadSpectra, with the caller's
                    // delimiter.
                    m_ascii.SetParameters(string.Empty, string.Empty, FileNameMode.File, true, AsciiHeaderFormat.OnlyHeader, SpectrumFormatAscii.WavelengthDotValue, delimiter, 0);
                    spectrum = m_ascii.LoadRaw(fileName);
                    #endregion
                }

                // The peak is read before storing, so the returned Spectrum carries the loaded
                // maximum.
                double max = spectrum.MaximumValue;
                Guid idSpectrum = Guid.NewGuid();

                AddSpectrum(idSpectrum, spectrum);

                return (new Spectrum(spectrum, idSpectrum, max));
            }
            catch (Exception)
            {
                #region Destroy loaded spectra if any problem on the prediction/after that
                // On failure the single loaded spectrum is disposed. If the failure came after
                // AddSpectrum, its ID stays in the store.
                if (spectrum != null)
                {
                    spectrum.Dispose();
                }
                spectrum = null;
                #endregion
                throw;
            }
        }

        /// <summary>
        /// Preload dark (optional) and reference spectra.
        /// </summary>
        /// <param name="darkFileName">Use null to don't load a dark spectrum.</param>
        /// <param name="referenceFileName"></param>
        /// <returns></returns>
        public PreloadedDarkAndReference PreloadDarkAndReference(string darkFileName, string referenceFileName)
        {
            Spectrum dark = null;
            Spectrum reference = null;

            try
            {
                // The reference is loaded first, because its integration time is the standard that
                // the optional dark is checked against.
                reference = LoadRawSpectrum(referenceFileName, AsciiDelimiter.Space);

                if (!string.IsNullOrEmpty(darkFileName))
                {
                    // The dark is loaded only when a file name is given. Null and empty both mean
                    // no dark.
                    dark = LoadRawSpectrum(darkFileName, AsciiDelimiter.Space);

                    PSSSpectrumWrapper darkWrapper;

                    if (!m_spectra.TryGetValue(dark.ID, out darkWrapper))
                    {
                        throw new WarningException("There is no desired dark spectrum in the spectra storage");
                    }

                    // The dark must share the reference's integration time. For example, a 20 ms
                    // dark with a 50 ms reference throws, and the catch block removes both loaded
                    // spectra.
                    if (!PSSSpectrumWrapper.IsCompatible(reference.IntegrationTime, darkWrapper))
                    {
                        throw new WarningException("The integration time of the dark spectrum is not equal to the reference spectrum integration time");
                    }

                    return new PreloadedDarkAndReference(darkFileName, referenceFileName, dark.ID, reference.ID, reference.IntegrationTime);
                }
                else
                {
                    // Without a dark, the preload carries Guid.Empty as its dark ID, so it can
                    // only be used with subtractDark false.
                    return new PreloadedDarkAndReference(null, referenceFileName, Guid.Empty, reference.ID, reference.IntegrationTime);
                }
            }
            catch (Exception)
            {
                // Both loaded spectra are removed from the store and disposed before rethrowing,
                // so a failed preload leaves nothing behind.
                if (dark != null)
                {
                    RemoveSpectrum(dark.ID);
                }

                if (reference != null)
                {
                    RemoveSpectrum(reference.ID);
                }

                throw;
            }
        }

        /// <summary>
        /// Preloads dark(optional), dark for reference (optional) and reference spectra.
        /// </summary>
        /// <param name="darkFileName">Use null to don't load a dark spectrum.</param>
        /// <param name="referenceFileName"></param>
        /// <returns></returns>
        public PreloadedDarkAndReferenceVariousIntegrationTime PreloadDarkAndReference(string darkFileName, string referenceFileName, string darkFileNameForReference)
        {
            Spectrum dark = null;
            Spectrum darkForReference = null;
            Spectrum reference = null;

            try
            {
                // The reference is loaded first; its integration time is the standard for the
                // dark-for-reference.
                reference = LoadRawSpectrum(referenceFileName, AsciiDelimiter.Space);

                if (!string.IsNullOrEmpty(darkFileNameForReference))
                {
                    darkForReference = LoadRawSpectrum(darkFileNameForReference, AsciiDelimiter.Space);

                    PSSSpectrumWrapper darkWrapperForReference;

                    if (!m_spectra.TryGetValue(darkForReference.ID, out darkWrapperForReference))
                    {
                        throw new WarningException("There is no desired dark for reference spectrum in the spectra storage");
                    }

                    // Only the dark-for-reference must match the reference's integration time. The
                    // sample dark loaded below is not checked, because it may belong to a
                    // different integration time.
                    if (!PSSSpectrumWrapper.IsCompatible(reference.IntegrationTime, darkWrapperForReference))
                    {
                        throw new WarningException("The integration time of the dark spectrum is not equal to the reference spectrum integration time");
                    }
                }

                if (!string.IsNullOrEmpty(darkFileName))
                {
                    // The sample dark is optional. When it is missing, its ID becomes Guid.Empty
                    // and its integration time 0 in the result.
                    dark = LoadRawSpectrum(darkFileName, AsciiDelimiter.Space);

                    PSSSpectrumWrapper darkWrapper;

                    if (!m_spectra.TryGetValue(dark.ID, out darkWrapper))
                    {
                        throw new WarningException("There is no desired dark spectrum in the spectra storage");
                    }
                }

                // Missing optional darks appear as Guid.Empty. ResampleSpectrum then corrects the
                // reference with DarkForReferenceID, which must name a stored spectrum when
                // subtractDark is used.
                return new PreloadedDarkAndReferenceVariousIntegrationTime(darkFileName, referenceFileName, darkFileNameForReference, dark != null ? dark.ID : Guid.Empty, reference.ID, darkForReference != null ? darkForReference.ID : Guid.Empty, dark != null ? dark.IntegrationTime : 0, reference.IntegrationTime);
            }
            catch (Exception)
            {
                // Every spectrum already loaded is removed from the store before the exception is
                // rethrown.
                if (dark != null)
                {
                    RemoveSpectrum(dark.ID);
                }

                if (reference != null)
                {
                    RemoveSpectrum(reference.ID);
                }

                if (darkForReference != null)
                {
                    RemoveSpectrum(darkForReference.ID);
                }

                throw;
            }
        }

        /// <summary>
        /// Preloads reference and gets a measured dark.
        /// </summary>
        /// <param name="referenceFileName"></param>
        /// <param name="channel"></param>
        /// <param name="darkAverage"></param>
        /// <returns></returns>
        public PreloadedDarkAndReference PreloadReferenceAndGetDarkSpectrum(string referenceFileName, int channel, int darkAverage)
        {
            PasSpectrometerLibraryTypes.Spectrum dark = null;
            PasSpectrometerLibraryTypes.Spectrum reference = null;

            try
            {
                reference = LoadRawSpectrum(referenceFileName, AsciiDelimiter.Space);

                // Measures a fresh dark at the reference's integration time, in nanometres,
                // without super-sampling. This also replaces the channel's regular dark in
                // m_darkRaws.
                dark = GetDarkSpectrum(channel, reference.IntegrationTime, darkAverage, MeasurementTypeDark.IntensityCounts, XUnit.Nanometers, null);

                if (dark == null)
                {
                    throw new WarningException("The dark spectrum can't be measured");
                }

                // The dark ID names the processed dark in the store. Since it was measured in
                // counts, it can be subtracted directly from raw samples.
                return new PreloadedDarkAndReference(null, referenceFileName, dark.ID, reference.ID, reference.IntegrationTime);
            }
            catch (Exception)
            {
                if (dark != null)
                {
                    RemoveSpectrum(dark.ID);
                }

                if (reference != null)
                {
                    RemoveSpectrum(reference.ID);
                }

                throw;
            }
        }

        /// <summary>
        /// Preloads reference and gets a measured dark.
        /// </summary>
        /// <param name="referenceFileName"></param>
        /// <param name="channel"></param>
        /// <param name="darkAverage"></param>
        /// <returns></returns>
        public PreloadedDarkAndReferenceVariousIntegrationTime PreloadReferenceAndGetDarkSpectrum(string referenceFileName, int channel, int darkAverage, double integrationTime)
        {
            PasSpectrometerLibraryTypes.Spectrum dark = null;
            PasSpectrometerLibraryTypes.Spectrum darkForReference = null;
            PasSpectrometerLibraryTypes.Spectrum reference = null;

            try
            {
                reference = LoadRawSpectrum(referenceFileName, AsciiDelimiter.Space);

                // The dark-for-reference is measured at the reference's integration time and the
                // sample dark at the given time. Both use GetDarkSpectrum with forReference false,
                // so the second measurement becomes the channel's regular dark, while the store
                // keeps both by ID.
                darkForReference = GetDarkSpectrum(channel, reference.IntegrationTime, darkAverage, MeasurementTypeDark.IntensityCounts, XUnit.Nanometers, null);

                dark = GetDarkSpectrum(channel, integrationTime, darkAverage, MeasurementTypeDark.IntensityCounts, XUnit.Nanometers, null);

                // Either dark can be null when its acquisition returned no valid spectrum. The
                // catch block then removes everything already stored.
                if (dark == null || darkForReference == null)
                {
                    throw new WarningException("The dark spectrum can't be measured");
                }

                // The result records the caller's integration time for the sample dark and the
                // reference's own time.
                return new PreloadedDarkAndReferenceVariousIntegrationTime(null, referenceFileName, null, dark.ID, reference.ID, darkForReference.ID, integrationTime, reference.IntegrationTime);
            }
            catch (Exception)
            {
                // Removing the IDs disposes the stored processed darks and the reference. The
                // channel's raw dark from the last measurement stays in m_darkRaws.
                if (dark != null)
                {
                    RemoveSpectrum(dark.ID);
                }

                if (reference != null)
                {
                    RemoveSpectrum(reference.ID);
                }

                if (darkForReference != null)
                {
                    RemoveSpectrum(darkForReference.ID);
                }

                throw;
            }
        }

        /// <summary>
        /// Uses an internal reference for the module (if any).
        /// </summary>
        /// <param name="channel"></param>
        public void UseInternalRef(int channel, bool use)
        {
            // Does nothing unless the controller is ready and a head was created for the channel.
            if (m_ready && m_heads != null && m_heads.ContainsKey(channel))
            {
                HeadWrapper head = m_heads[channel];

                if (head != null)
                {
                    head.UseInternalRef(use);
                }
            }
        }

        /// <summary>
        /// Changes a multiplexer channel.
        /// </summary>
        /// <param name="newChannel"></param>
        public void PutMultiplexerChannel(int newChannel)
        {
            // Does nothing without a ready controller and a multiplexer.
            if (m_ready && m_multiplexer != null)
            {
                m_multiplexer.PutCurrentChannel(newChannel);
            }
        }

        /// <summary>
        /// Resets shutter.
        /// </summary>
        public void ResetShutter()
        {
            try
            {
                // Every exception is ignored here, including the one thrown when no spectrometer
                // exists.
                m_spectrometer.ResetShutter();
            }
            catch (Exception)
            {
                //ignore any exceptions such as no response ...
            }
        }

        /// <summary>
        /// Sets triggers parameters for a PSS spectrometer.
        /// </summary>
        /// <param name="startTrigger"></param>
        /// <param name="triggerMode0"></param>
        /// <param name="triggerDebounceDelay0"></param>
        /// <param name="triggerMode1"></param>
        /// <param name="triggerDebounceDelay1"></param>
        /// <param name="triggerTimeout"></param>
        public void SetTriggersParametersPSS(bool startTrigger, TriggerModePSS triggerMode0, double triggerDebounceDelay0, TriggerModePSS triggerMode1, double triggerDebounceDelay1, double triggerTimeout)
        {
            // The as-cast makes a call on a non-PSS spectrometer, or with none at all, return
            // silently.
            SpectrometerWrapperPSS spectrometer = m_spectrometer as SpectrometerWrapperPSS;
            if (spectrometer == null)
            {
                return;
            }

            spectrometer.SetTriggersParameters(startTrigger, triggerMode0, triggerDebounceDelay0, triggerMode1, triggerDebounceDelay1, triggerTimeout);
        }

        /// <summary>
        /// Sets triggers parameters for a PSS2 spectrometer.
        /// </summary>
        /// <param name="scanTriggerMode"></param>
        /// <param name="sweepTriggerMode"></param>
        /// <param name="triggerSignalMode"></param>
        /// <param name="scanTriggerPort"></param>
        /// <param name="sweepTriggerPort"></param>
        public void SetTriggersParametersPSS2(TriggerModePSS2 scanTriggerMode, TriggerModePSS2 sweepTriggerMode, TriggerSignalModePSS2 triggerSignalMode, int scanTriggerPort, int sweepTriggerPort)
        {
            // Ignored unless the active spectrometer is a PSS2 plugin.
            SpectrometerWrapperPSS2 spectrometer = m_spectrometer as SpectrometerWrapperPSS2;
            if (spectrometer == null)
            {
                return;
            }

            spectrometer.SetTriggersParameters(scanTriggerMode, sweepTriggerMode, triggerSignalMode, scanTriggerPort, sweepTriggerPort);
        }

        /// <summary>
        /// Sets additional parameters.
        /// </summary>
        public void SetAdditionalParameters(int fscanTransferBlocks)
        {
            // Ignored unless the active spectrometer is a PSS2 plugin.
            SpectrometerWrapperPSS2 spectrometer = m_spectrometer as SpectrometerWrapperPSS2;
            if (spectrometer == null)
            {
                return;
            }

            spectrometer.SetAdditionalParameters(fscanTransferBlocks);
        }

        /// <summary>
        /// Gets spectrometer description.
        /// </summary>
        public SpectrometerDescription SpectrometerDescription => m_spectrometer.Description;

        /// <summary>
        /// Gets head description.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public HeadDescription GetHeadDescription(int channel)
        {
            // Returns null when the controller is not ready or the channel has no head, instead of
            // throwing.
            if (!m_ready || m_heads == null || !m_heads.ContainsKey(channel))
            {
                return null;
            }

            return m_heads[channel].Description;
        }

        /// <summary>
        /// Gets a collection of a list of calibration.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static Collection<string> GetCalibrations(string fileName)
        {
            // A static helper that needs no initialized controller; it reads the file through
            // CalibrationInfoReader.
            return CalibrationInfoReader.Read(fileName);
        }

        /// <summary>
        /// Gets a collection of Slope-Method-Info from a specific file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static Collection<SLQuanPredictMethodInfo> GetSLQuanPredictorMethodInfo(string fileName)
        {
            // Static, and needs no initialized controller.
            return CalibrationInfoReader.ReadMethodsInfo(fileName);
        }

        /// <summary>
        /// Gets a collection of a list of SimcaQ models.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="password"></param>
        /// <param name="oemLicenseFilePassword"></param>
        /// <returns></returns>
        public static Collection<string> GetSimcaQModels(string fileName, string password, string oemLicenseFilePassword)
        {
            // Static; the passwords are passed unchanged to SimcaQModelsReader.
            return SimcaQModelsReader.Read(fileName, password, oemLicenseFilePassword);
        }

        /// <summary>
        /// Gets OLUP info.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static OlupModelInfo GetOlupModelInfo(string fileName, string password)
        {
            // Static; reads model information through OlupInfoReader.
            return OlupInfoReader.Read(fileName, password);
        }

        /// <summary>
        /// Predicts.
        /// </summary>
        /// <param name="calibration"></param>
        /// <param name="model"></param>
        /// <param name="darkCorrected"></param>
        /// <param name="dark"></param>
        /// <param name="reference"></param>
        /// <param name="sample"></param>
        /// <returns></returns>
        public Prediction PredictSlQuanPredict(string calibration, string model, bool darkCorrected, Guid dark, Guid reference, Guid sample)
        {
            // Predicts without a separate dark for the reference.
            return PredictSlQuanPredict(calibration, model, darkCorrected, dark, reference, sample, null);
        }

        /// <summary>
        /// Predicts.
        /// </summary>
        /// <param name="calibration"></param>
        /// <param name="model"></param>
        /// <param name="darkCorrected"></param>
        /// <param name="dark"></param>
        /// <param name="reference"></param>
        /// <param name="sample"></param>
        /// <param name="darkForReference"></param>
        /// <returns></returns>
        public Prediction PredictSlQuanPredict(string calibration, string model, bool darkCorrected, Guid dark, Guid reference, Guid sample, Guid? darkForReference)
        {
            // Fails when the plugin did not supply this predictor, and also when the field holds
            // another predictor type.
            if (m_predictorSlQuanPredict == null)
            {
                throw new WarningException("The predictor SlQuanPredict doesn't exist");
            }

            PredictorWrapperSlQuanPredict predictor = m_predictorSlQuanPredict as PredictorWrapperSlQuanPredict;

            if (predictor == null)
            {
                throw new WarningException("The predictor is not SlQuanPredict");
            }

            // Parameters are set on the shared predictor before each prediction, so they apply
            // only to this call.
            predictor.SetParameters(calibration, model, darkCorrected);

            // The model and calibration strings are passed on to label the returned Prediction.
            return Predict(m_predictorSlQuanPredict, model, calibration, dark, reference, sample, darkForReference);
        }

        /// <summary>
        /// Predicts.
        /// </summary>
        /// <param name="refractiveIndex"></param>
        /// <param name="minimalThickness"></param>
        /// <param name="maximalThickness"></param>
        /// <param name="fftThreshold"></param>
        /// <param name="darkCorrected"></param>
        /// <param name="dark"></param>
        /// <param name="reference"></param>
        /// <param name="sample"></param>
        /// <returns></returns>
        public Prediction PredictLayerThickness(double refractiveIndex, double minimalThickness, double maximalThickness, double fftThreshold, bool darkCorrected, Guid dark, Guid reference, Guid sample)
        {
            // Predicts without a separate dark for the reference.
            return PredictLayerThickness(refractiveIndex, minimalThickness, maximalThickness, fftThreshold, darkCorrected, dark, reference, sample, null);
        }

        /// <summary>
        /// Predicts.
        /// </summary>
        /// <param name="refractiveIndex"></param>
        /// <param name="minimalThickness"></param>
        /// <param name="maximalThickness"></param>
        /// <param name="fftThreshold"></param>
        /// <param name="darkCorrected"></param>
        /// <param name="dark"></param>
        /// <param name="reference"></param>
        /// <param name="sample"></param>
        /// <param name="darkForReference"></param>
        /// <returns></returns>
        public Prediction PredictLayerThickness(double refractiveIndex, double minimalThickness, double maximalThickness, double fftThreshold, bool darkCorrected, Guid dark, Guid reference, Guid sample, Guid? darkForReference)
        {
            // Fails when the plugin did not supply this predictor, and also when the field holds
            // another predictor type.
            if (m_predictorLayerThickness == null)
            {
                throw new WarningException("The predictor LayerThickness doesn't exist");
            }

            PredictorWrapperLayerThickness predictor = m_predictorLayerThickness as PredictorWrapperLayerThickness;

            if (predictor == null)
            {
                throw new WarningException("The predictor is not Layer Thickness");
            }

            // Parameters are set on the shared predictor before each prediction.
            predictor.SetParameters(refractiveIndex, minimalThickness, maximalThickness, fftThreshold, darkCorrected);

            // The result carries an empty model and the fixed label "LayerThickness" as its
            // calibration. Predict matches this predictor by reference to apply the separate
            // layer-thickness license.
            return Predict(m_predictorLayerThickness, string.Empty, "LayerThickness", dark, reference, sample, darkForReference);
        }

        /// <summary>
        /// Predicts.
        /// </summary>
        /// <param name="modelName"></param>
        /// <param name="projectName"></param>
        /// <param name="darkCorrected"></param>
        /// <param name="xUnit"></param>
        /// <param name="yUnit"></param>
        /// <param name="wavelengthMax"></param>
        /// <param name="wavelengthMin"></param>
        /// <param name="password"></param>
        /// <param name="oemLicenseFilePassword"></param>
        /// <param name="dark"></param>
        /// <param name="reference"></param>
        /// <param name="sample"></param>
        /// <returns></returns>
        public Prediction PredictSimcaQ(string modelName, string projectName, bool darkCorrected, XUnit xUnit, YUnit yUnit, double wavelengthMax, double wavelengthMin, string password, string oemLicenseFilePassword, Guid dark, Guid reference, Guid sample)
        {
            // Predicts without a separate dark for the reference.
            return PredictSimcaQ(modelName, projectName, darkCorrected, xUnit, yUnit, wavelengthMax, wavelengthMin, password, oemLicenseFilePassword, dark, reference, sample, null);
        }

        /// <summary>
        /// Predicts.
        /// </summary>
        /// <param name="modelName"></param>
        /// <param name="projectName"></param>
        /// <param name="darkCorrected"></param>
        /// <param name="xUnit"></param>
        /// <param name="yUnit"></param>
        /// <param name="wavelengthMax"></param>
        /// <param name="wavelengthMin"></param>
        /// <param name="password"></param>
        /// <param name="oemLicenseFilePassword"></param>
        /// <param name="dark"></param>
        /// <param name="reference"></param>
        /// <param name="sample"></param>
        /// <param name="darkForReference"></param>
        /// <returns></returns>
        public Prediction PredictSimcaQ(string modelName, string projectName, bool darkCorrected, XUnit xUnit, YUnit yUnit, double wavelengthMax, double wavelengthMin, string password, string oemLicenseFilePassword, Guid dark, Guid reference, Guid sample, Guid? darkForReference)
        {
            // Fails when the plugin did not supply this predictor, and also when the field holds
            // another predictor type.
            if (m_predictorSimcaQ == null)
            {
                throw new WarningException("The predictor SimcaQ doesn't exist");
            }

            PredictorWrapperSimcaQPredict predictor = m_predictorSimcaQ as PredictorWrapperSimcaQPredict;

            if (predictor == null)
            {
                throw new WarningException("The predictor is not SimcaQ");
            }

            // Parameters, including both passwords, are set on the shared predictor before each
            // prediction.
            predictor.SetParameters(modelName, projectName, darkCorrected, xUnit, yUnit, wavelengthMax, wavelengthMin, password, oemLicenseFilePassword);

            // In the returned Prediction, projectName fills the model slot and modelName the
            // calibration slot.
            return Predict(m_predictorSimcaQ, projectName, modelName, dark, reference, sample, darkForReference);
        }

        /// <summary>
        /// Predicts.
        /// </summary>
        /// <param name="modelName"></param>
        /// <param name="darkCorrected"></param>
        /// <param name="resultLevel"></param>
        /// <param name="outlierDetection"></param>
        /// <param name="doPretreatments"></param>
        /// <param name="usedComponents"></param>
        /// <param name="xUnit"></param>
        /// <param name="yUnit"></param>
        /// <param name="olupSigned"></param>
        /// <param name="wavelengthMax"></param>
        /// <param name="wavelengthMin"></param>
        /// <param name="password"></param>
        /// <param name="dark"></param>
        /// <param name="reference"></param>
        /// <param name="sample"></param>
        /// <returns></returns>
        public Prediction PredictOLUP(string modelName, bool darkCorrected, PredictorOlupResultLevel resultLevel, PredictorOlupOutlierDetection outlierDetection, PredictorOlupPretreatments doPretreatments, int usedComponents, XUnit xUnit, YUnit yUnit, PredictorOlupSigned olupSigned, double wavelengthMax, double wavelengthMin, string password, Guid dark, Guid reference, Guid sample)
        {
            // Predicts without a separate dark for the reference.
            return PredictOLUP(modelName, darkCorrected, resultLevel, outlierDetection, doPretreatments, usedComponents, xUnit, yUnit, olupSigned, wavelengthMax, wavelengthMin, password, dark, reference, sample, null);
        }

        /// <summary>
        /// Predicts.
        /// </summary>
        /// <param name="modelName"></param>
        /// <param name="darkCorrected"></param>
        /// <param name="resultLevel"></param>
        /// <param name="outlierDetection"></param>
        /// <param name="doPretreatments"></param>
        /// <param name="usedComponents"></param>
        /// <param name="xUnit"></param>
        /// <param name="yUnit"></param>
        /// <param name="olupSigned"></param>
        /// <param name="wavelengthMax"></param>
        /// <param name="wavelengthMin"></param>
        /// <param name="password"></param>
        /// <param name="dark"></param>
        /// <param name="reference"></param>
        /// <param name="sample"></param>
        /// <param name="darkForReference"></param>
        /// <returns></returns>
        public Prediction PredictOLUP(string modelName, bool darkCorrected, PredictorOlupResultLevel resultLevel, PredictorOlupOutlierDetection outlierDetection, PredictorOlupPretreatments doPretreatments, int usedComponents, XUnit xUnit, YUnit yUnit, PredictorOlupSigned olupSigned, double wavelengthMax, double wavelengthMin, string password, Guid dark, Guid reference, Guid sample, Guid? darkForReference)
        {
            // Fails when the plugin did not supply this predictor, and also when the field holds
            // another predictor type.
            if (m_predictorOlup == null)
            {
                throw new WarningException("The predictor OLUP doesn't exist");
            }

            PredictorWrapperOlupPredict predictor = m_predictorOlup as PredictorWrapperOlupPredict;

            if (predictor == null)
            {
                throw new WarningException("The predictor is not OLUP");
            }

            // Parameters are set on the shared predictor before each prediction.
            predictor.SetParameters(modelName, darkCorrected, resultLevel, outlierDetection, doPretreatments, usedComponents, xUnit, yUnit, olupSigned, wavelengthMax, wavelengthMin, password);

            // The result carries modelName as its model and an empty calibration.
            return Predict(m_predictorOlup, modelName, string.Empty, dark, reference, sample, darkForReference);
        }

        /// <summary>
        /// Clears a reference
        /// </summary>
        /// <param name="channel"></param>
        public void ClearReference(int channel)
        {
            // Disposes and forgets only the channel's kept reference; darks and stored spectra are
            // left alone.
            DestroyRef(channel);
        }

        /// <summary>
        /// Gets IO input.
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        public int GetIOInput(int mask)
        {
            // Forwards the mask unchanged to the spectrometer, which must be initialized.
            return m_spectrometer.GetIOInput(mask);
        }

        /// <summary>
        /// Gets IO output.
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        public int GetIOOutput(int mask)
        {
            return m_spectrometer.GetIOOutput(mask);
        }

        /// <summary>
        /// Sets IO output.
        /// </summary>
        /// <param name="mask"></param>
        /// <param name="value"></param>
        public void SetIOOutput(int mask, int value)
        {
            // Forwards mask and value unchanged to the spectrometer.
            m_spectrometer.SetIOOutput(mask, value);
        }

        /// <summary>
        /// Gets an input of an one IO-pin.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public bool GetIOChannelInput(int channel)
        {
            // The channel must lie from 0 to IOInputConfig minus 1, and that bound is read from
            // the spectrometer on every call.
            if (IOInputConfig <= channel || 0 > channel)
            {
                throw new ArgumentException("The channel is out of range", "channel");
            }

            // The single-bit mask selects one pin; for example, channel 3 gives mask 8, and any
            // non-zero masked input means the pin is on.
            int mask = 1 << channel;

            return m_spectrometer.GetIOInput(mask) != 0;
        }

        /// <summary>
        /// Gets an output of an one IO-pin.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public bool GetIOChannelOutput(int channel)
        {
            // The channel must lie from 0 to IOOutputConfig minus 1.
            if (IOOutputConfig <= channel || 0 > channel)
            {
                throw new ArgumentException("The channel is out of range", "channel");
            }

            int mask = 1 << channel;

            return m_spectrometer.GetIOOutput(mask) != 0;
        }

        /// <summary>
        /// Sets an output of an one IO-pin.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public void SetIOChannelOutput(int channel, bool set)
        {
            // The channel must lie from 0 to IOOutputConfig minus 1.
            if (IOOutputConfig <= channel || 0 > channel)
            {
                throw new ArgumentException("The channel is out of range", "channel");
            }

            int mask = 1 << channel;
            // The value occupies the same single bit as the mask; for example, channel 2 gives
            // mask 4 with value 4 to set the pin or value 0 to clear it.
            int value = (set ? 1 : 0) << channel;

            m_spectrometer.SetIOOutput(mask, value);
        }

        #region Private methods

        // Private method to create Plug-in Manager
        private void CreatePluginManagerWrapper()
        {
            // The manager is built only once per lifetime, and Destroy resets it. The spectra
            // store check below runs on every call.
            if (m_pm == null)
            {
                m_pm = new PluginManagerWrapper();

                if (m_pm == null)
                {
                    throw new WarningException("Can't create plug-ins manager");
                }

                // An empty PluginsDirectory falls back to the directory of the running executable.
                string path = PluginsDirectory;

                if (string.IsNullOrEmpty(path))
                {
                    path = Path.GetDirectoryName(Application.ExecutablePath);
                }

                // Trailing slashes are trimmed and exactly one backslash appended; for example,
                // "plugins/" and "plugins" both become "plugins\".
                path = path.TrimEnd('\\', '/');
                path = path + "\\";

                if (!m_pm.Initialize(path))
                {
                    // On a failed initialization the manager is disposed and nulled, so the next
                    // call tries again instead of reusing a broken manager.
                    m_pm.Dispose();
                    m_pm = null;

                    throw new WarningException("Can't initialize plug-ins manager");
                }
            }

            // The store is created once and survives Destroy, because DestroySpectra empties it
            // without setting it to null.
            if (m_spectra == null)
            {
                m_spectra = new Dictionary<Guid, PSSSpectrumWrapper>();
            }
        }

        // Private method to get a spectrum.
        private PSSSpectrumWrapper GetRawSpectrum(double time, bool dark, bool reference, int average)
        {
            // Averages outside 0 to 65535 become 1, the same clamp its public callers apply.
            if (0 > average || average > UInt16.MaxValue)
            {
                average = 1;
            }

            PSSSpectrumWrapper raw = null;

            try
            {
                // Starts a single acquisition with count 1 and period 0, then takes the newest
                // spectrum and stops with clearing.
                m_spectrometer.StartAcquisition(time, dark, reference, average, 1, 0);

                // Stop requests are checked after each blocking plugin call, so a background
                // measurement can be cancelled between steps.
                CheckStopRequest();

                raw = m_spectrometer.GetSpectrum(true);

                CheckStopRequest();

                m_spectrometer.StopAcquisition(true);

                // A null or invalid spectrum returns null. The finally block disposes an invalid
                // wrapper.
                if (raw == null || !raw.IsValid)
                {
                    return null;
                }

                // Ownership passes to the caller; raw is set to null so the finally block does not
                // dispose the returned spectrum.
                PSSSpectrumWrapper result = raw;
                raw = null;
                return result;
            }
            finally
            {
                if (raw != null)
                {
                    raw.Dispose();
                }

                raw = null;
            }
        }

        // Private method to predict something.
        private Prediction Predict(PredictorWrapper predictor, string model, string calibration, Guid dark, Guid reference, Guid sample, Guid? darkForReference)
        {
            if (predictor == null)
            {
                throw new ArgumentException("The predictor is null", "predictor");
            }

            // The layer-thickness predictor, matched by reference, needs its own license; every
            // other predictor needs the general prediction license.
            if (predictor == m_predictorLayerThickness)
            {
                if (!LicenseChecker.PredictLayerThickness)
                {
                    throw new WarningException("You don't have a license for the layer thickness prediction");
                }
            }
            else if (!LicenseChecker.Predict)
            {
                throw new WarningException("You don't have a license for the prediction");
            }

            if (m_spectra == null)
            {
                throw new WarningException("The spectra storage doesn't exist");
            }

            // Dark, reference and sample IDs are required. Guid.Empty in any of them throws before
            // any lookup.
            if (dark.Equals(Guid.Empty) || reference.Equals(Guid.Empty) || sample.Equals(Guid.Empty))
            {
                throw new WarningException("One or more spectra are null");
            }

            PSSSpectrumWrapper darkForReferenceWrapper = null;

            PSSSpectrumWrapper darkWrapper;
            if (!m_spectra.TryGetValue(dark, out darkWrapper))
            {
                throw new WarningException("There is no desired dark spectrum in the spectra storage");
            }

            PSSSpectrumWrapper referenceWrapper;
            if (!m_spectra.TryGetValue(reference, out referenceWrapper))
            {
                throw new WarningException("There is no desired reference spectrum in the spectra storage");
            }

            PSSSpectrumWrapper sampleWrapper;
            if (!m_spectra.TryGetValue(sample, out sampleWrapper))
            {
                throw new WarningException("There is no desired sample spectrum in the spectra storage");
            }

            // The dark for reference is optional. Null or Guid.Empty leaves its wrapper null, but
            // any other ID must be found in the store.
            if (darkForReference.HasValue && !darkForReference.Equals(Guid.Empty) && !m_spectra.TryGetValue(darkForReference.Value, out darkForReferenceWrapper))
            {
                throw new WarningException("There is no desired dark for reference spectrum in the spectra storage");
            }

            PSSPredictionWrapper predictionWrapper = null;

            PSSSpectrumWrapper intermediate = null;

            try
            {
                // The predictor receives the stored wrappers directly; none of them is removed
                // from the store.
                predictionWrapper = predictor.Predict(darkWrapper, referenceWrapper, sampleWrapper, darkForReferenceWrapper);

                // The prediction's spectrum is wrapped anew and stored, so the prediction wrapper
                // can be disposed in finally while the returned Spectrum stays valid.
                intermediate = new PSSSpectrumWrapper(predictionWrapper.Spectrum);

                Guid id = Guid.NewGuid();

                AddSpectrum(id, intermediate);

                // The Prediction carries the result, leverage and reconstruction values from the
                // plugin together with the stored spectrum.
                return new Prediction(model,
                                                calibration,
                                                predictionWrapper.PredictionResult,
                                                predictionWrapper.Leverage,
                                                predictionWrapper.SpectrumReconstruction,
                                                new Spectrum(intermediate, id));
            }
            catch (Exception)
            {
                // On failure, the wrapped spectrum is disposed before rethrowing.
                if (intermediate != null)
                {
                    intermediate.Dispose();
                }

                intermediate = null;

                throw;
            }
            finally
            {
                // The prediction wrapper is always disposed; only the stored spectrum copy
                // outlives this call.
                if (predictionWrapper != null)
                {
                    predictionWrapper.Dispose();
                }

                predictionWrapper = null;
            }
        }

        // Private method to destroy dark spectra if any.
        private void DestroyDarks()
        {
            // Disposes every raw dark and nulls the dictionary; Initialize creates a new one.
            if (m_darkRaws != null)
            {
                m_darkRaws.ToList().ForEach(el => { el.Value.Dispose(); });
            }
            m_darkRaws = null;
        }

        // Private method to destroy dark spectrum if it is exists.
        private void DestroyDark(int channel)
        {
            // A channel without a dark is ignored. Otherwise the wrapper is disposed before the
            // entry is removed.
            if (m_darkRaws != null && m_darkRaws.ContainsKey(channel))
            {
                m_darkRaws[channel].Dispose();
                m_darkRaws.Remove(channel);
            }
        }

        // Private method to destroy dark spectra if any.
        private void DestroyDarksForReference()
        {
            // Disposes every dark-for-reference and nulls the dictionary.
            if (m_darkForReferenceRaws != null)
            {
                m_darkForReferenceRaws.ToList().ForEach(el => { el.Value.Dispose(); });
            }
            m_darkForReferenceRaws = null;
        }

        // Private method to destroy dark spectrum if it is exists.
        private void DestroyDarkForReference(int channel)
        {
            // A channel without a dark-for-reference is ignored.
            if (m_darkForReferenceRaws != null && m_darkForReferenceRaws.ContainsKey(channel))
            {
                m_darkForReferenceRaws[channel].Dispose();
                m_darkForReferenceRaws.Remove(channel);
            }
        }

        // Private method to destroy reference spectra if it is any.
        private void DestroyRefs()
        {
            // Disposes every raw reference and nulls the dictionary.
            if (m_referenceRaws != null)
            {
                m_referenceRaws.ToList().ForEach(el => { el.Value.Dispose(); });
            }
            m_referenceRaws = null;
        }

        // Private method to destroy reference spectrum if it is exists.
        private void DestroyRef(int channel)
        {
            // A channel without a reference is ignored. Otherwise the reference is disposed before
            // its entry is removed.
            if (m_referenceRaws != null && m_referenceRaws.ContainsKey(channel))
            {
                m_referenceRaws[channel].Dispose();
                m_referenceRaws.Remove(channel);
            }
        }

        // Private method to destroy spectra if it is any.
        private void DestroySpectra()
        {
            // Does nothing before the store exists.
            if (m_spectra == null)
            {
                return;
            }

            // Every stored wrapper is disposed while enumerating, and the dictionary is emptied
            // only afterwards, because removing entries during enumeration would throw.
            var e = m_spectra.GetEnumerator();
            while (e.MoveNext())
            {
                e.Current.Value.Dispose();
            }

            m_spectra.Clear();
        }

        // Private method to keep the spectrum for a future use/modifying.
        private void AddSpectrum(Guid id, PSSSpectrumWrapper spectrumWrapper)
        {
            // Precondition: the store exists, as created by CreatePluginManagerWrapper.
            // Dictionary.Add throws on a duplicate ID; callers pass freshly generated GUIDs.
            m_spectra.Add(id, spectrumWrapper);
        }

        // Private method to destroy objects.
        private void Destroy()
        {
            // Readiness is cleared first, so the ready-guarded members stop using wrappers while
            // they are being disposed.
            m_ready = false;

            SessionId = Guid.Empty;

            // Stored spectra and the per-channel spectra are released before the plugins that
            // produced them.
            DestroySpectra();

            DestroyDarks();
            DestroyDarksForReference();
            DestroyRefs();

            // Each step below checks its field for null, so Destroy also works on a partially
            // initialized controller and when called twice.
            if (m_heads != null)
            {
                m_heads.ToList().ForEach(el => { el.Value.Dispose(); });
            }
            m_heads = null;

            if (m_multiplexer != null)
            {
                m_multiplexer.Dispose();
            }
            m_multiplexer = null;

            if (m_spectrometer != null)
            {
                // The handler is detached before disposal, so the disposed spectrometer can no
                // longer raise SpectrometerPropertyChanged here.
                m_spectrometer.PropertyChanged -= OnSpectrometerPropertyChanged;
                m_spectrometer.Dispose();
            }
            m_spectrometer = null;

            if (m_predictorSlQuanPredict != null)
            {
                m_predictorSlQuanPredict.Dispose();
            }
            m_predictorSlQuanPredict = null;

            if (m_predictorLayerThickness != null)
            {
                m_predictorLayerThickness.Dispose();
            }
            m_predictorLayerThickness = null;

            if (m_predictorSimcaQ != null)
            {
                m_predictorSimcaQ.Dispose();
            }
            m_predictorSimcaQ = null;

            if (m_predictorOlup != null)
            {
                m_predictorOlup.Dispose();
            }
            m_predictorOlup = null;

            if (m_predictorNovaMath != null)
            {
                m_predictorNovaMath.Dispose();
            }
            m_predictorNovaMath = null;

            if (m_spc != null)
            {
                m_spc.Dispose();
            }
            m_spc = null;

            if (m_ascii != null)
            {
                m_ascii.Dispose();
            }
            m_ascii = null;

            if (m_cpf != null)
            {
                m_cpf.Dispose();
            }
            m_cpf = null;

            // The plugin manager is released last, after every wrapper it created.
            if (m_pm != null)
            {
                m_pm.Dispose();
            }
            m_pm = null;
        }

        /// <summary>
        /// The m_disposed flag makes repeated Dispose calls, or a finalizer after Dispose, do
        /// nothing. Both paths free the same objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                FreeUnmanagedObjects();
            }
            m_disposed = true;
        }

        /// <summary>
        /// Frees both synchronization events, then runs Destroy. The constructor's failure path
        /// also relies on this.
        /// </summary>
        private void FreeUnmanagedObjects()
        {
            if (m_busy != null)
            {
                m_busy.Dispose();
            }
            m_busy = null;

            if (m_stop != null)
            {
                m_stop.Dispose();
            }
            m_stop = null;

            Destroy();
        }

        /// <summary>
        /// SuppressFinalize skips the finalizer once the controller has been disposed explicitly.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer reaches the same cleanup only when Dispose was never called.
        /// </summary>
        ~SpectrometerController()
        {
            Dispose(false);
        }

        /// <summary>
        /// Set by the first Dispose, so later calls skip the cleanup.
        /// </summary>
        private bool m_disposed = false;

        #endregion

        #endregion

        #region Events
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when a spectrometer plugin property value changes.
        /// </summary>
        public event EventHandler SpectrometerPropertyChanged;

        #endregion
    }
}
