/*
 * Runs the main window of a spectrometer demo: it loads measurement settings, connects one shared
 * controller on a worker thread, runs the chosen acquisition sequence on each click, plots the
 * result and stores the settings again. The form binds its button states, LED images and
 * integration-time box to its own properties, and these read the controller's IsBusy and IsReady
 * flags. Controller PropertyChanged events are passed on as the form's own event, so the bindings
 * read those flags again. The connect worker and each measurement worker report to the UI thread
 * through Invoke. Each measurement then cleans up in a finally block that puts the instrument back
 * in a known state. Settings pass through Properties.Settings as one serialized string: it is read
 * in the constructor and written after a successful connect and on close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using PasSpectrometerLibrarySpectrometerController;
using PasSpectrometerLibraryAutomaticIntegrationTime;
using PasSpectrometerLibraryTypes;
using PSSPluginsWrappers;

using PSSToolsLibrary;

namespace PasSpectrometerLibraryDemo
{
    /// <summary>
    /// The form is its own binding data source. PropertyChanged is raised through
    /// Helper.InvokedPropertyChanged, by forwarding controller events, and directly on disconnect;
    /// the property setters here never raise it themselves.
    /// </summary>
    public class FormMain : Form, INotifyPropertyChanged
    {
        /// <summary>
        /// This is the starting time for the automatic integration-time search.
        /// </summary>
        const double m_defaultTime = 0.01;
        /// <summary>
        /// These are the upper and lower signal limits given to the automatic integration-time
        /// search.
        /// </summary>
        double m_defaultMaxSignal = 60000d;
        /// <summary>
        /// Neither signal limit is assigned anywhere else in this class, so every search uses 60000
        /// as the upper limit and 40000 as the lower one.
        /// </summary>
        double m_defaultMinSignal = 40000d;

        /// <summary>
        /// Holds the points last plotted; Done replaces it and Reset clears it.
        /// </summary>
        List<Tuple<double, double>> m_spectrum = new List<Tuple<double, double>>();
        /// <summary>
        /// Every value of SpectrumType is offered in the combo box, in enum order.
        /// </summary>
        List<SpectrumType> m_spectrumTypes = new List<SpectrumType>((SpectrumType[])Enum.GetValues(typeof(SpectrumType)));

        /// <summary>
        /// Written by the connect worker and read by later measurement workers. It is true only
        /// when the plugin type chosen at the last connect was Simulation.
        /// </summary>
        bool m_simulation;

        /// <summary>
        /// The settings are loaded before anything else, so TestParameters exists when the settings
        /// grid is pointed at it further down. An exception from deserialization propagates out of
        /// the constructor and the form is never built.
        /// </summary>
        public FormMain()
        {            
            DeserializeProperties();
            InitializeComponent();

            // The window icon comes from the project resources.
            this.Icon = global::PasSpectrometerLibraryDemo.Properties.Resources.App;

            // This replaces the designer's type-only data source with this instance, so the
            // bindings read live values. The type list is bound to its own values: chained to this
            // instance, mono empties it and then drops the selection at every binding reset.
            formMainBindingSource.DataSource = this;
            spectrumTypesBindingSource.DataSource = SpectrumTypes;

            // Enabled bindings read the named property again each time the binding source sees
            // PropertyChanged, so the buttons follow the controller's busy and ready flags.
            buttonConnect.DataBindings.Add("Enabled", formMainBindingSource, "IsConnectEnabled");
            buttonDisconnect.DataBindings.Add("Enabled", formMainBindingSource, "IsDisconnectEnabled");
            // Get spectrum, Digital IO and the type list are enabled only when the controller is
            // ready and not busy.
            buttonGetSpectrum.DataBindings.Add("Enabled", formMainBindingSource, "IsDisconnectEnabled");
            buttonDigitalIO.DataBindings.Add("Enabled", formMainBindingSource, "IsDisconnectEnabled");

            // Halt follows IsHaltEnabled, which only the measurement worker changes.
            buttonHalt.DataBindings.Add("Enabled", formMainBindingSource, "IsHaltEnabled");

            comboBoxSpectrumType.DataBindings.Add("Enabled", formMainBindingSource, "IsDisconnectEnabled");

            // The grid edits TestParameters in place, so a change takes effect at the next connect
            // or measurement with no apply step. Running workers read the same object.
            propertyGridSpectometerSettings.SelectedObject = TestParameters;

            // The close handler is attached here, not in the designer code.
            this.FormClosing += OnFormClosing;
        }

        #region Properties

        /// <summary>
        /// Replaced only by DeserializeProperties. Every connect and measurement reads its fields
        /// when the worker runs, not when the button is clicked.
        /// </summary>
        internal SpectrometerAndMeasurementParameters TestParameters { get; set; }
        
        /// <summary>
        /// True only when the controller is idle and not ready. Busy gives false here and in
        /// IsDisconnectEnabled; idle and ready gives true only in IsDisconnectEnabled.
        /// </summary>
        public bool IsConnectEnabled
        {
            // Connect and Disconnect are both disabled while the controller is busy.
            get { return !Program.SpectrometerController.IsBusy && !Program.SpectrometerController.IsReady; }
        }

        /// <summary>
        /// This one flag also enables Get spectrum, Digital IO and the spectrum-type combo box, so
        /// all of them are usable only after a connect has made the controller ready.
        /// </summary>
        public bool IsDisconnectEnabled
        {
            get { return !Program.SpectrometerController.IsBusy && Program.SpectrometerController.IsReady; }
        }

        /// <summary>
        /// The measurement worker sets this to true only for the MultipleSampleSpectra and
        /// AverageSpectrum runs. It sets it back to false after their loops and again in its
        /// finally block, each time raising PropertyChanged.
        /// </summary>
        public bool IsHaltEnabled { get; private set; }

        public ReadOnlyCollection<SpectrumType> SpectrumTypes
        {
            // Returns a new read-only wrapper on each call over the same list of all SpectrumType
            // values.
            get { return new ReadOnlyCollection<SpectrumType>(m_spectrumTypes); }
        }

        /// <summary>
        /// Bound to the Ready picture box in the designer code. It gives the grey LED until the
        /// controller reports ready, then the green one.
        /// </summary>
        public Image ReadyImage
        {
            get 
            {
                if (!Program.SpectrometerController.IsReady)
                {
                    return global::PasSpectrometerLibraryDemo.Properties.Resources.led_grey;
                }
                else
                {
                    return global::PasSpectrometerLibraryDemo.Properties.Resources.led_green_on;
                }
            }
        }

        /// <summary>
        /// Bound to the Busy picture box: the grey LED while idle, the orange one while the
        /// controller is busy.
        /// </summary>
        public Image BusyImage
        {
            get
            {
                if (!Program.SpectrometerController.IsBusy)
                {
                    return global::PasSpectrometerLibraryDemo.Properties.Resources.led_grey;
                }
                else
                {
                    return global::PasSpectrometerLibraryDemo.Properties.Resources.led_orange;
                }
            }
        }

        
        /// <summary>
        /// Shown in the read-only integration-time text box. Done sets it to the rounded search
        /// result and Reset sets it to 0.
        /// </summary>
        public double IntegrationTime { get; set; }

        /// <summary>
        /// Subscribers include the binding source, once the constructor makes this form its data
        /// source.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Helpers

        /// <summary>
        /// Serializes the current TestParameters object into the MeasurementSettings setting. It is
        /// called from the UI thread after a successful connect and when the form closes.
        /// </summary>
        private void SerializeProperties()
        {
            // The setting is stored as plain text; mono's settings provider cannot store the
            // provider-specific form.
            global::PasSpectrometerLibraryDemo.Properties.Settings.Default.Properties["MeasurementSettings"].SerializeAs = System.Configuration.SettingsSerializeAs.String;
            // The serializer output string becomes the setting's value. DeserializeProperties
            // reads it back at the next start.
            global::PasSpectrometerLibraryDemo.Properties.Settings.Default.MeasurementSettings = PSSToolsLibrarySerialization.Serializer.Serialize(TestParameters);
        }

        /// <summary>
        /// Runs first in the constructor, before any control exists.
        /// </summary>
        private void DeserializeProperties()
        {
            // The stored MeasurementSettings string is deserialized into a new
            // SpectrometerAndMeasurementParameters instance.
            TestParameters = new SpectrometerAndMeasurementParameters(PSSToolsLibrarySerialization.Serializer.Deserialize<SpectrometerAndMeasurementParameters>(global::PasSpectrometerLibraryDemo.Properties.Settings.Default.MeasurementSettings));
        }

        /// <summary>
        /// Runs on the UI thread inside the connect worker's final Invoke, and only when
        /// initialization succeeded.
        /// </summary>
        private void SaveSettings()
        {
            SerializeProperties();
        }

        /// <summary>
        /// Connects the controller. The method returns at once; the work runs on the thread started
        /// by InvokeInSeparateThread, and the UI is updated through Invoke.
        /// </summary>
        private void Start()
        {
            // The progress bar shows a marquee while connecting, because no step count is known.
            ProgressBarHelper.SetProgressBarStyle(progressBar, this, ProgressBarStyle.Marquee);
            // The handlers are added on every connect and removed on disconnect. Those left by a
            // failed connect are removed first, so each handler is added once.
            Program.SpectrometerController.PropertyChanged -= OnSpectrometerControllerPropertyChanged;
            Program.SpectrometerController.SpectrometerPropertyChanged -= OnSpectrometerWrapperPropertyChanged;
            Program.SpectrometerController.PropertyChanged += OnSpectrometerControllerPropertyChanged;
            Program.SpectrometerController.SpectrometerPropertyChanged += OnSpectrometerWrapperPropertyChanged;

            // This overload is given only a ThreadStart, with no ThreadStop delegate as in the
            // measurement run below.
            Program.SpectrometerController.InvokeInSeparateThread(new ThreadStart(() =>
            {
                // Stays false unless every step up to and including the description update
                // finishes without an exception.
                bool success = false;

                // The channel is read before the try block so that the UI callback can use it.
                int channel = TestParameters.MultiplexerChannel;
                try
                {
                    // One head description is built from the five head settings, and it is tied
                    // below to the single configured multiplexer channel.
                    HeadParameters headParameters = new HeadParameters(TestParameters.HeadType,
                                                                    TestParameters.HeadWaitingTime,
                                                                    TestParameters.HeadInPattern,
                                                                    TestParameters.HeadOutPattern,
                                                                    TestParameters.HeadPatternMask);

                    // The plugin type selects both the driver and, through m_simulation, which
                    // address field is used.
                    var spectrometerType = TestParameters.SpectrometerPluginType;
                    // Read later by the layer-thickness run to decide whether to prompt the user.
                    m_simulation = SpectrometerPluginType.Simulation == spectrometerType;
                    // A simulation uses SimulationPath as its address; a real spectrometer uses
                    // its IP.
                    var spectrometerAddress = m_simulation ? TestParameters.SimulationPath : TestParameters.SpectrometerIP;

                    // Only one channel is registered, the one in MultiplexerChannel; measurements
                    // later use the same channel.
                    var headParametersChannel = new HeadParametersChannel(headParameters, channel);
                    // Initialize receives an array of channels, here with exactly one entry.
                    var headParametersChannels = new HeadParametersChannel[] { headParametersChannel };

                    // Initialize receives the address chosen above, the configured port, the
                    // plugin type and the head channels. If it throws, the code jumps to the catch
                    // and success stays false.
                    Program.SpectrometerController.Initialize(spectrometerAddress,
                                                            TestParameters.SpectrometerPort,
                                                            TestParameters.SpectrometerPluginType,
                                                            headParametersChannels);

                    // The multiplexer is configured after Initialize, and with the same parameters
                    // on every connect.
                    Program.SpectrometerController.SetMultiplexerParameters(TestParameters.MultiplexerWaitingTime,
                                                                            TestParameters.SwitchingPatternMask,
                                                                            TestParameters.SwitchingOperationCheckInput,
                                                                            new Collection<int>(TestParameters.SwitchingPatterns));

                    // Invoke blocks the worker until the delegate has run on the UI thread, so
                    // success is set only after the grid is filled.
                    this.Invoke(new Action(() =>
                    {
                        // The description object holds the device and head texts, with
                        // ReceivedSpectra at 0 because no spectrum has been taken yet.
                        Descriptions descriptions = new Descriptions();
                        descriptions.SpectrometerDescription = Program.SpectrometerController.SpectrometerDescription;
                        // The head description is looked up for the channel registered above.
                        descriptions.HeadDescription = Program.SpectrometerController.GetHeadDescription(channel);
                        descriptions.ReceivedSpectra = 0;
                        propertyGridSpectrometerDescription.SelectedObject = descriptions;
                        propertyGridSpectrometerDescription.Refresh();
                    }));
                    // Reached only when Initialize, the multiplexer setup and the UI update have
                    // all completed.
                    success = true;
                }
                catch (Exception ex)
                {
                    // The error text is the initialization message plus the exception message on a
                    // new line. ShowErrorWithInvoke is also given the progress bar.
                    Helper.ShowErrorWithInvoke(this, progressBar, Properties.Resources.IDS_ERROR_INITIALIZATION + Environment.NewLine + ex.Message, Properties.Resources.IDS_ERROR_HEADER);
                }

                // If the form was closed while initialization ran, the UI update is skipped.
                // Settings are saved only after a successful initialization.
                if (this.Created)
                {
                    // This is a synchronous hop to the UI thread that resets the progress bar and,
                    // after success, stores the settings.
                    this.Invoke(new Action(() =>
                    {
                        ResetProgressBar();

                        if (success)
                            SaveSettings();
                    }));
                }
            }));
        }

        /// <summary>
        /// Runs one measurement of the chosen type on a worker thread. Each branch below selects
        /// the one spectrum to plot, and every intermediate spectrum is removed from the controller
        /// as soon as it is taken.
        /// </summary>
        private void Start(SpectrumType spectrumType)
        {
            // Clears the chart and the integration time on the UI thread before the worker starts.
            Reset();
            // The progress bar maximum is 2 plus one step for each integration-time iteration.
            ProgressBarHelper.AdjustProgressBar(progressBar, this, 2 + AutomaticIntegrationTimeController.IntegrationTimeSteps, true);
            // Shared by the worker closure and the ThreadStop closure passed below. The worker
            // assigns it and the stop delegate reads it.
            Action StopMeasurement = null;
            // Counts every spectrum measured in the run, discarded darks and references included.
            // For example, a Sample run with an incompatible dark and a required, incompatible
            // reference ends at 3.
            int receivedSpectra = 0;

            // This runs on the UI thread before the worker starts, so the grid shows the device
            // data with ReceivedSpectra reset to 0.
            Descriptions desc = new Descriptions();
            desc.SpectrometerDescription = Program.SpectrometerController.SpectrometerDescription;
            desc.HeadDescription = Program.SpectrometerController.GetHeadDescription(TestParameters.MultiplexerChannel);
            desc.ReceivedSpectra = 0;
            propertyGridSpectrometerDescription.SelectedObject = desc;
            propertyGridSpectrometerDescription.Refresh();
            
            Program.SpectrometerController.InvokeInSeparateThread(new ThreadStart(() =>
            {
                // This is the spectrum to plot and save. The dark and reference steps in each
                // branch also write it before removing their spectra, so the branch's last
                // assignment decides what is plotted.
                PasSpectrometerLibraryTypes.Spectrum returnedSpectrum = null;
                // Stays 0 until the search below returns a result.
                double integrationTime = 0d;

                // Read once, so every step of the run uses the same channel even if the settings
                // grid changes it meanwhile.
                int channel = TestParameters.MultiplexerChannel;
                // StopMeasurement is set only inside the worker and cleared in finally. A stop
                // request that comes before the worker starts or after it ends therefore does
                // nothing.
                StopMeasurement = () =>
                {
                    Program.SpectrometerController.StopAcquisition(true);
                };

                try
                {
                    // The channel is selected first so that the automatic integration time is
                    // found on the same channel that is measured.
                    Program.SpectrometerController.PutMultiplexerChannel(channel);

                    // The search starts from m_defaultTime and uses the 60000/40000 signal limits.
                    // A null result stops the run before anything is measured.
                    var it = AutomaticIntegrationTimeController.GetIntegrationTime(Program.SpectrometerController,
                                                                                   channel,
                                                                                   true,
                                                                                   m_defaultTime,
                                                                                   m_defaultMaxSignal,
                                                                                   m_defaultMinSignal);
                    // A return here still runs the finally block, so acquisition is stopped and
                    // the progress bar reset.
                    if (it == null)
                    {
                        Helper.ShowErrorWithInvoke(this, progressBar, Properties.Resources.IDS_ERROR_INTEGRATION_TIME, Properties.Resources.IDS_ERROR_HEADER);
                        return;
                    }
                    else
                    {
                        // The found time is used for every measurement in the run and is passed to
                        // Done for display.
                        integrationTime = it.Time;
                    }

                    // Nanometres are used only with linear interpolation. Every other mapping,
                    // supersampling included, plots in pixels.
                    XUnit xunit = WavelengthMapping.LinearInterpolation == TestParameters.WavelengthMapping ? XUnit.Nanometers : XUnit.Pixel;
                    // Supersampling parameters are passed only when supersampling is the chosen
                    // mapping; otherwise they are null.
                    SuperSamplingParameters superSamplingParameters = WavelengthMapping.Supersampling == TestParameters.WavelengthMapping ? TestParameters.ParametersSuperSampling.PSSPluginsWrappersSuperSamplingParameters : null;
                    // The SubtractDark setting is passed to the reference, sample and
                    // continuous-acquisition calls; both prediction branches pass false instead.
                    var sd = TestParameters.SubtractDark;
                    // In a Dark run the dark spectrum itself is the result, so it is kept until
                    // the end of the run.
                    if (SpectrumType.Dark == spectrumType)
                    {                        
                        // Dark spectra are always taken as intensity counts, using the unit and
                        // supersampling chosen above.
                        returnedSpectrum = Program.SpectrometerController.GetDarkSpectrum(channel, integrationTime, TestParameters.Average, MeasurementTypeDark.IntensityCounts, xunit, superSamplingParameters);
                        ++receivedSpectra;
                    }
                    else if (SpectrumType.Reference == spectrumType)
                    {
                        // A dark is measured only when the controller reports the stored one
                        // doesn't fit this channel and time. Its spectrum is removed at once; only
                        // the measurement is needed.
                        if (!Program.SpectrometerController.IsDarkCompatible(channel, integrationTime))
                        {
                            returnedSpectrum = Program.SpectrometerController.GetDarkSpectrum(channel, integrationTime, TestParameters.Average, MeasurementTypeDark.IntensityCounts, xunit, superSamplingParameters);
                            Program.SpectrometerController.RemoveSpectrum(returnedSpectrum.ID);
                            ++receivedSpectra;
                        }

                        // The internal reference is switched on for reference spectra and off
                        // again before sample spectra.
                        Program.SpectrometerController.UseInternalRef(channel, true);
                        // In a Reference run the reference spectrum is the result and is not
                        // removed here.
                        returnedSpectrum = Program.SpectrometerController.GetReferenceSpectrum(channel, integrationTime, TestParameters.Average, sd, MeasurementTypeReference.IntensityCounts, xunit, superSamplingParameters);
                        ++receivedSpectra;
                    }
                    else if (SpectrumType.Sample == spectrumType)
                    {
                        if (!Program.SpectrometerController.IsDarkCompatible(channel, integrationTime))
                        {
                            returnedSpectrum = Program.SpectrometerController.GetDarkSpectrum(channel, integrationTime, TestParameters.Average, MeasurementTypeDark.IntensityCounts, xunit, superSamplingParameters);
                            Program.SpectrometerController.RemoveSpectrum(returnedSpectrum.ID);
                            ++receivedSpectra;
                        }

                        // A reference is measured only when the sample measurement type needs one
                        // and the stored reference doesn't fit. Its spectrum is dropped in the
                        // same way.
                        if (TestParameters.MeasurementTypeSample.IsReferenceRequired())
                        {
                            if (!Program.SpectrometerController.IsReferenceCompatible(channel, integrationTime))
                            {
                                Program.SpectrometerController.UseInternalRef(channel, true);
                                returnedSpectrum = Program.SpectrometerController.GetReferenceSpectrum(channel, integrationTime, TestParameters.Average, sd, MeasurementTypeReference.IntensityCounts, xunit, superSamplingParameters);
                                Program.SpectrometerController.RemoveSpectrum(returnedSpectrum.ID);
                                ++receivedSpectra;
                            }
                        }

                        // The internal reference is switched off before the sample, even if the
                        // reference step above switched it on.
                        Program.SpectrometerController.UseInternalRef(channel, false);
                        // The sample is measured with the configured sample measurement type, and
                        // this spectrum is the one plotted.
                        returnedSpectrum = Program.SpectrometerController.GetSampleSpectrum(channel, integrationTime, TestParameters.Average, sd, TestParameters.MeasurementTypeSample, xunit, superSamplingParameters, null);
                        ++receivedSpectra;
                    }
                    else if (SpectrumType.MultipleSampleSpectra == spectrumType)
                    {
                        // The dark and reference preparation here is the same as in the Sample
                        // branch.
                        if (!Program.SpectrometerController.IsDarkCompatible(channel, integrationTime))
                        {
                            returnedSpectrum = Program.SpectrometerController.GetDarkSpectrum(channel, integrationTime, TestParameters.Average, MeasurementTypeDark.IntensityCounts, xunit, superSamplingParameters);
                            Program.SpectrometerController.RemoveSpectrum(returnedSpectrum.ID);
                            ++receivedSpectra;
                        }

                        if (TestParameters.MeasurementTypeSample.IsReferenceRequired())
                        {
                            if (!Program.SpectrometerController.IsReferenceCompatible(channel, integrationTime))
                            {
                                Program.SpectrometerController.UseInternalRef(channel, true);
                                returnedSpectrum = Program.SpectrometerController.GetReferenceSpectrum(channel, integrationTime, TestParameters.Average, sd, MeasurementTypeReference.IntensityCounts, xunit, superSamplingParameters);
                                Program.SpectrometerController.RemoveSpectrum(returnedSpectrum.ID);
                                ++receivedSpectra;
                            }
                        }

                        // The reference stays off for the whole continuous acquisition that
                        // follows.
                        Program.SpectrometerController.UseInternalRef(channel, false);

                        // Halt is enabled only while the repeated or averaged acquisition loops
                        // run.
                        this.IsHaltEnabled = true;
                        Helper.InvokedPropertyChanged(this, PropertyChanged);
                        // The progress bar shows a marquee because the number of spectra the loop
                        // will receive is not tracked as steps.
                        ProgressBarHelper.SetProgressBarStyle(progressBar, this, ProgressBarStyle.Marquee);

                        // The configured period is in milliseconds; it is converted to seconds for
                        // the comparison and for StartAcquisition.
                        double period = TestParameters.MeasurementPeriod;
                        var minimalPeriod = Program.SpectrometerController.GetMinimalMeasurementPeriod(integrationTime, TestParameters.Average);
                        // If the controller's minimal period is longer than the configured one, 0
                        // is passed instead. For example, a setting of 50 ms becomes 0.05 s;
                        // against a minimum of 0.2 the period sent is 0. A null minimum keeps the
                        // configured value.
                        if (minimalPeriod != null && minimalPeriod > Helper.MillisecondsToSeconds(period))
                            period = 0;
                        // NumberOfSpectra and Average are passed through to the acquisition
                        // together with the period in seconds.
                        Program.SpectrometerController.StartAcquisition(integrationTime, false, false, TestParameters.Average, TestParameters.NumberOfSpectra, Helper.MillisecondsToSeconds(period));

                        // GetSpectrum returning null ends the loop. Each new spectrum replaces the
                        // previous one, which is removed, so only the newest is held when the loop
                        // exits.
                        while (true)
                        {
                            // Each call fetches the next acquired spectrum on this channel,
                            // processed with the configured sample type and units.
                            PasSpectrometerLibraryTypes.Spectrum spectrum = Program.SpectrometerController.GetSpectrum(channel, sd, false, TestParameters.MeasurementTypeSample, xunit, superSamplingParameters, null);
                            if (spectrum == null)
                                break;
                            if (returnedSpectrum != null)
                                Program.SpectrometerController.RemoveSpectrum(returnedSpectrum.ID);
                            returnedSpectrum = spectrum;
                            // Only spectra received from the loop are counted here; the
                            // preparation steps counted theirs above.
                            ++receivedSpectra;
                        }

                        // Halt is disabled as soon as the loop ends, before the result is plotted.
                        this.IsHaltEnabled = false;
                        Helper.InvokedPropertyChanged(this, PropertyChanged);
                    }
                    else if (SpectrumType.PredictionSlQuanPredict == spectrumType)
                    {
                        // The check is made before anything is measured, so a missing predictor
                        // ends the run without touching the instrument.
                        if (!Program.SpectrometerController.CanPredictSlQuanPredict)
                            throw new System.ComponentModel.WarningException("Can't predict - there is no predictor");

                        // The calibrations are read statically from the model file, not from the
                        // connected instrument.
                        var calibrations = SpectrometerController.GetCalibrations(TestParameters.PredictionModelPath);

                        if (calibrations == null || !calibrations.Any())
                        {
                            throw new System.ComponentModel.WarningException("Can't predict - no calibrations in the model");
                        }

                        // Predictions always use pixel units, no supersampling and no dark
                        // subtraction, whatever the settings say.
                        xunit = XUnit.Pixel;
                        superSamplingParameters = null;
                        // The order matters here: the reference is taken with the internal
                        // reference on, then the dark and the sample with it off.
                        Program.SpectrometerController.UseInternalRef(channel, true);
                        // The reference spectrum is kept, not removed, because its ID is passed to
                        // every prediction call.
                        var reference = Program.SpectrometerController.GetReferenceSpectrum(channel, integrationTime, TestParameters.Average, false, MeasurementTypeReference.IntensityCounts, xunit, superSamplingParameters);
                        ++receivedSpectra;

                        Program.SpectrometerController.UseInternalRef(channel, false);
                        var dark = Program.SpectrometerController.GetDarkSpectrum(channel, integrationTime, TestParameters.Average, MeasurementTypeDark.IntensityCounts, xunit, superSamplingParameters);
                        ++receivedSpectra;

                        // The sample is always taken as intensity counts here, whatever
                        // MeasurementTypeSample says.
                        var sample = Program.SpectrometerController.GetSampleSpectrum(channel, integrationTime, TestParameters.Average, false, MeasurementTypeSample.IntensityCounts, xunit, superSamplingParameters, null);
                        ++receivedSpectra;

                        // One prediction is made per calibration. Every spectrum except the first
                        // is removed at once, and the first one is plotted and removed at the end
                        // of the run.
                        var predictions = calibrations.Select((el, pos) =>
                        {
                            // The ToList after this Select runs every prediction at once, while
                            // the dark, reference and sample still exist. A deferred query would
                            // run only after those spectra are removed.
                            var prediction = Program.SpectrometerController.PredictSlQuanPredict(el,
                                                                         TestParameters.PredictionModelPath,
                                                                         true,
                                                                         dark.ID,
                                                                         reference.ID,
                                                                         sample.ID);
                            // pos is the calibration's index, so only the first prediction's
                            // spectrum survives, to be plotted.
                            if (pos != 0)
                                Program.SpectrometerController.RemoveSpectrum(prediction.Spectrum.ID);

                            return prediction;
                        }).ToList();

                        // First() cannot fail here, because an empty calibration list throws
                        // above.
                        returnedSpectrum = predictions.First().Spectrum;

                        // The dark, reference and sample are removed only after all predictions
                        // are made, because each prediction call takes their IDs.
                        Program.SpectrometerController.RemoveSpectrum(dark.ID);
                        Program.SpectrometerController.RemoveSpectrum(reference.ID);
                        Program.SpectrometerController.RemoveSpectrum(sample.ID);

                        // Return selected as well
                        this.Invoke(new Action(() =>
                        {
                            // The existing Descriptions object is reused so the device details
                            // stay visible; only Predictions is replaced.
                            Descriptions d = propertyGridSpectrometerDescription.SelectedObject as Descriptions;
                            // A null or non-Descriptions selection gets a fresh object, which then
                            // shows only the predictions.
                            Descriptions descriptions = d == null ? new Descriptions() : d;
                            // One entry per calibration, in the order the calibrations were
                            // returned.
                            descriptions.Predictions = predictions.ToArray();
                            propertyGridSpectrometerDescription.SelectedObject = descriptions;
                            propertyGridSpectrometerDescription.Refresh();
                        }));
                    }
                    else if (SpectrumType.PredictionLayerThickness == spectrumType)
                    {
                        // The same predictor check as for the calibration prediction, this time
                        // for layer thickness.
                        if (!Program.SpectrometerController.CanPredictLayerThickness)
                            throw new System.ComponentModel.WarningException("Can't predict - there is no predictor");

                        // As in the other prediction branch, pixel units are forced and
                        // supersampling is dropped.
                        xunit = XUnit.Pixel;
                        superSamplingParameters = null;
                        Program.SpectrometerController.UseInternalRef(channel, true);
                        // On a real instrument the user is prompted before the reference and
                        // before the sample. A simulation skips both prompts.
                        if (!m_simulation)
                        {
                            Helper.MessageBoxInvoke(this, "Please prepare the instrument for the reference measurement.", "Layer Thickness", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                        }
                        // The reference is taken while the internal reference is on and right
                        // after the first prompt is closed.
                        var reference = Program.SpectrometerController.GetReferenceSpectrum(channel, integrationTime, TestParameters.Average, false, MeasurementTypeReference.IntensityCounts, xunit, superSamplingParameters);
                        ++receivedSpectra;

                        Program.SpectrometerController.UseInternalRef(channel, false);
                        // The dark is taken with the internal reference off, before the sample
                        // prompt.
                        var dark = Program.SpectrometerController.GetDarkSpectrum(channel, integrationTime, TestParameters.Average, MeasurementTypeDark.IntensityCounts, xunit, superSamplingParameters);
                        ++receivedSpectra;

                        if (!m_simulation)
                        {
                            Helper.MessageBoxInvoke(this, "Please prepare the instrument for the sample measurement.", "Layer Thickness", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                        }
                        var sample = Program.SpectrometerController.GetSampleSpectrum(channel, integrationTime, TestParameters.Average, false, MeasurementTypeSample.IntensityCounts, xunit, superSamplingParameters, null);
                        ++receivedSpectra;

                        // The refractive index, thickness range, FFT threshold and dark-correction
                        // flag all come from the settings, and the three spectrum IDs from the
                        // steps above.
                        var prediction = Program.SpectrometerController.PredictLayerThickness(TestParameters.RefractiveIndex,
                                                                                                TestParameters.MinimalThickness,
                                                                                                TestParameters.MaximalThickness,
                                                                                                TestParameters.FftThreshold,
                                                                                                TestParameters.PredictionDarkCorrected,
                                                                                                dark.ID,
                                                                                                reference.ID,
                                                                                                sample.ID);

                        // The prediction's spectrum is plotted and then removed at the end of the
                        // run, like the other results.
                        returnedSpectrum = prediction.Spectrum;
                        Program.SpectrometerController.RemoveSpectrum(dark.ID);
                        Program.SpectrometerController.RemoveSpectrum(reference.ID);
                        Program.SpectrometerController.RemoveSpectrum(sample.ID);

                        // Return selected as well
                        this.Invoke(new Action(() =>
                        {
                            Descriptions d = propertyGridSpectrometerDescription.SelectedObject as Descriptions;
                            Descriptions descriptions = d == null ? new Descriptions() : d;
                            // The grid shows exactly one prediction for this type.
                            descriptions.Predictions = new Prediction[] { prediction };
                            propertyGridSpectrometerDescription.SelectedObject = descriptions;
                            propertyGridSpectrometerDescription.Refresh();
                        }));
                    }
                    else if (SpectrumType.AverageSpectrum == spectrumType)
                    {
                        // The dark and reference preparation here is the same as in the Sample
                        // branch.
                        if (!Program.SpectrometerController.IsDarkCompatible(channel, integrationTime))
                        {
                            returnedSpectrum = Program.SpectrometerController.GetDarkSpectrum(channel, integrationTime, TestParameters.Average, MeasurementTypeDark.IntensityCounts, xunit, superSamplingParameters);
                            Program.SpectrometerController.RemoveSpectrum(returnedSpectrum.ID);
                            ++receivedSpectra;
                        }

                        if (TestParameters.MeasurementTypeSample.IsReferenceRequired())
                        {
                            if (!Program.SpectrometerController.IsReferenceCompatible(channel, integrationTime))
                            {
                                Program.SpectrometerController.UseInternalRef(channel, true);
                                returnedSpectrum = Program.SpectrometerController.GetReferenceSpectrum(channel, integrationTime, TestParameters.Average, sd, MeasurementTypeReference.IntensityCounts, xunit, superSamplingParameters);
                                Program.SpectrometerController.RemoveSpectrum(returnedSpectrum.ID);
                                ++receivedSpectra;
                            }
                        }

                        Program.SpectrometerController.UseInternalRef(channel, false);

                        // Halt is enabled only for the averaging loop below.
                        this.IsHaltEnabled = true;
                        Helper.InvokedPropertyChanged(this, PropertyChanged);

                        // The progress bar is rescaled so that it counts the spectra being
                        // averaged instead of the integration-time steps.
                        int count = TestParameters.NumberOfSpectraAverage;
                        // The second flag passed to AdjustProgressBar matches the one used at the
                        // start of the run.
                        ProgressBarHelper.AdjustProgressBar(progressBar, this, count, true);
                        
                        // Collects the points of each spectrum added, so it can supply their
                        // averaged Y values.
                        SpectrumNoise noise = new SpectrumNoise();
                       
                        // Guid.Empty marks that no base spectrum has been kept yet.
                        Guid averageSpectrum = Guid.Empty;
                        // The first spectrum's ID is kept as the base for the average, and every
                        // later one is removed once its points are added to noise. If no spectrum
                        // arrives, averageSpectrum is still Guid.Empty when it reaches
                        // SpectrumWithY.
                        for (int i = 0; i < count; i++)
                        {
                            // Each pass is a separate sample measurement with the configured type;
                            // no continuous acquisition is started.
                            PasSpectrometerLibraryTypes.Spectrum spectrum = Program.SpectrometerController.GetSampleSpectrum(channel, integrationTime, TestParameters.Average, sd, TestParameters.MeasurementTypeSample, xunit, superSamplingParameters, null);
                            // A null spectrum ends the loop early, so fewer than count spectra can
                            // be averaged.
                            if (spectrum == null)
                                break;

                            noise.AddSpectrum(spectrum);

                            // Only the first spectrum is kept; its ID becomes the base that
                            // SpectrumWithY copies from.
                            if(averageSpectrum.Equals(Guid.Empty))
                                averageSpectrum = spectrum.ID;
                            else
                            {
                                Program.SpectrometerController.RemoveSpectrum(spectrum.ID);
                            }
                            ++receivedSpectra;
                        }

                        // The kept first spectrum is passed together with the averaged Y values of
                        // every spectrum added to noise, and removed once the average is made.
                        Guid avg = Program.SpectrometerController.SpectrumWithY(averageSpectrum, noise.PointsAverage.Select(p => p.Spectrum));
                        // The base spectrum is removed once SpectrumWithY has returned the ID of
                        // the new averaged one.
                        Program.SpectrometerController.RemoveSpectrum(averageSpectrum);
                        // The averaged spectrum is fetched by its new ID, and it is plotted and
                        // removed at the end like every result.
                        returnedSpectrum = Program.SpectrometerController.GetSpectrum(avg);

                        this.IsHaltEnabled = false;
                        Helper.InvokedPropertyChanged(this, PropertyChanged);
                    }
                    else
                    {
                        // returnedSpectrum stays null in this case, so the null check below runs
                        // as well.
                        Helper.ShowErrorWithInvoke(this, progressBar, Properties.Resources.IDS_ERROR_UNKNOWN_SPECTRUM_TYPE, Properties.Resources.IDS_ERROR_HEADER);
                    }

                    // Every branch reaches this check; a null result ends the run before saving or
                    // plotting.
                    if (returnedSpectrum == null)
                    {
                        Helper.ShowErrorWithInvoke(this, progressBar, Properties.Resources.IDS_ERROR_GET_SPECTRUM, Properties.Resources.IDS_ERROR_HEADER);
                        return;
                    }

                    // A spectrum is saved only when the folder exists, and nothing is reported
                    // when it doesn't. Note that 10e6 equals 10,000,000.
                    if (Directory.Exists(TestParameters.FolderName))
                    {
                        // The file name begins with the spectrum type's enum name, and a counter
                        // and time stamp are appended to it. The file is written in the SPC XY
                        // format.
                        Program.SpectrometerController.SaveSpectrumAsSpc(spectrumType.ToString(),
                                                                            TestParameters.FolderName,
                                                                            returnedSpectrum.ID,
                                                                            FileNameMode.CounterWithTimeDateStampAppended,
                                                                            false,
                                                                            SpectrumFormatSpc.Xy,
                                                                            (long)10e6);
                    }

                    // Each point is copied as a pair: XPos for X and the Spectrum value for Y.
                    var points = returnedSpectrum.Points.Select(el => new Tuple<double, double>(el.XPos, el.Spectrum)).ToList();

                    // The points are copied into plain tuples before the call. Invoke waits for
                    // Done to finish on the UI thread, so the spectrum can be removed right after
                    // it.
                    this.Invoke(new Action<List<Tuple<double, double>>, double, SpectrumType, XUnit, int>(Done), points, integrationTime, spectrumType, returnedSpectrum.XUnit, receivedSpectra);

                    // The plotted spectrum is removed only after Done has run and the optional
                    // file has been written.
                    Program.SpectrometerController.RemoveSpectrum(returnedSpectrum.ID);
                }
                catch (ThreadAbortException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    // Any other failure in the run is shown with its message after the
                    // get-spectrum error text.
                    Helper.ShowErrorWithInvoke(this, progressBar, Properties.Resources.IDS_ERROR_GET_SPECTRUM + Environment.NewLine + ex.Message, Properties.Resources.IDS_ERROR_HEADER);
                }
                finally
                {
                    // This clears the stop delegate, so a later stop request cannot reach this
                    // finished run.
                    StopMeasurement = null;
                    this.IsHaltEnabled = false;
                    Helper.InvokedPropertyChanged(this, PropertyChanged);

                    // This finally block runs after every run, including the early returns when no
                    // integration time is found and when no spectrum comes back. It stops
                    // acquisition, switches the internal reference off, resets the shutter and the
                    // progress bar, and disables Halt, so the next run starts from a known state.
                    Program.SpectrometerController.StopAcquisition(true);
                    // The channel read at the start of the worker is reused here, so the same
                    // channel is cleaned up.
                    Program.SpectrometerController.UseInternalRef(channel, false);
                    Program.SpectrometerController.ResetShutter();
                    ResetProgressBar();
                }
            }), new ThreadStop(() =>
            {
                // Runs when the controller stops the thread. It reads the shared variable, so it
                // does nothing unless the worker is inside its try block.
                if (StopMeasurement != null)
                    StopMeasurement();
            }));
        }

        /// <summary>
        /// Runs on the UI thread and shows the finished run: points, axis units, integration time
        /// and received count.
        /// </summary>
        private void Done(List<Tuple<double, double>> points, double integrationTime, SpectrumType type, XUnit xUnit, int received)
        {
            // This clears the previous list and the chart series before the new points are bound.
            Reset();

            // m_spectrum now refers to the worker's list, so the next Reset clears that list.
            m_spectrum = points;
            // DataBind reads Item1 as X and Item2 as Y from each tuple in the series named
            // Spectrum.
            chartSpectrum.Series["Spectrum"].Points.DataBind(m_spectrum, "Item1", "Item2", null);
            // The axis title is the enum name of the spectrum's unit.
            chartSpectrum.ChartAreas[0].AxisX.Title = xUnit.ToString();
            // Wavenumber axes use two significant digits; other units use two decimals.
            chartSpectrum.ChartAreas[0].AxisX.LabelStyle.Format = xUnit == XUnit.Wavenumber ? "g2" : "f2";
            // The net factor is 1e7 / 1e4 = 1000, rounded to one decimal. For example, 0.01234
            // becomes 12.3.
            IntegrationTime = Math.Round(integrationTime * 1e7 / 1e4, 1);
            // The progress bar is reset here too, as well as in the worker's finally block.
            ResetProgressBar();

            // The existing Descriptions object is reused so the predictions and device details
            // stay; only the count changes.
            Descriptions d = propertyGridSpectrometerDescription.SelectedObject as Descriptions;
            Descriptions descriptions = d == null ? new Descriptions() : d;
            // The count is the worker's receivedSpectra, covering both discarded and plotted
            // spectra.
            descriptions.ReceivedSpectra = received;
            propertyGridSpectrometerDescription.SelectedObject = descriptions;
            propertyGridSpectrometerDescription.Refresh();
        }

        /// <summary>
        /// Called on the UI thread, at the start of each run and again in Done.
        /// </summary>
        private void Reset()
        {
            m_spectrum.Clear();
            // The series name Spectrum must match the series created in InitializeComponent.
            chartSpectrum.Series["Spectrum"].Points.Clear();
            // Like the other assignments to this property, it raises no PropertyChanged.
            IntegrationTime = 0d;
        }

        /// <summary>
        /// Called from the UI thread and from the measurement worker's finally block.
        /// </summary>
        private void ResetProgressBar()
        {
            ProgressBarHelper.ResetProgressBar(progressBar, this);
        }

        #endregion

        #region Events

        /// <summary>
        /// The form is closing, so the settings are stored and any controller task is stopped.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Settings are written on every close, whether or not a device is connected.
            SerializeProperties();

            // A running task is killed so the worker doesn't outlive the form.
            if (Program.SpectrometerController.IsBusy)
            {
                // KillTask is called only while the controller reports busy.
                Program.SpectrometerController.KillTask();
            }
        }

        private void OnTextBoxIPValidating(object sender, CancelEventArgs e)
        {
            var ctrl = sender as Control;
            if (ctrl == null)
                return;

            var value = ctrl.Text;
            string pattern = @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9]?[0-9])\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9]?[0-9])$";
            // Setting Cancel makes ValidateChildren return false, so Connect does nothing until
            // the text is corrected.
            e.Cancel = !System.Text.RegularExpressions.Regex.IsMatch(value, pattern);
            if (e.Cancel)
                Helper.ShowError("Incorrect IP", Properties.Resources.IDS_ERROR_HEADER);
        }

        /// <summary>
        /// Validates port text. With the default integer style, "8080" passes and "80a" or an empty
        /// box fails.
        /// </summary>
        private void OnDigitalTextBoxesValidating(object sender, CancelEventArgs e)
        {
            var ctrl = sender as Control;
            if (ctrl == null)
                return;

            var value = ctrl.Text;
            int port = 0;
            // Only checks that the text parses as an Int32.
            e.Cancel = !int.TryParse(value, out port);
            if (e.Cancel)
                Helper.ShowError("Incorrect port", Properties.Resources.IDS_ERROR_HEADER);
        }

        /// <summary>
        /// Connect runs the validators first, then starts the background connect.
        /// </summary>
        private void OnButtonConnectClick(object sender, EventArgs e)
        {
            // Runs the IP and port validators on all child controls; nothing connects unless every
            // one of them passes.
            if (!this.ValidateChildren())
                return;

            Start();
        }

        private void OnButtonDisconnectClick(object sender, EventArgs e)
        {
            // The description grid is cleared because its device data no longer applies.
            propertyGridSpectrometerDescription.SelectedObject = null;
            propertyGridSpectrometerDescription.Refresh();

            // The handlers are removed before deinitializing, so events raised during shutdown
            // reach neither handler.
            Program.SpectrometerController.PropertyChanged -= OnSpectrometerControllerPropertyChanged;
            Program.SpectrometerController.SpectrometerPropertyChanged -= OnSpectrometerWrapperPropertyChanged;

            // Deinitialize is called on the SpectrometerController type, not on the
            // Program.SpectrometerController instance.
            SpectrometerController.Deinitialize();

            // Null event arguments make the bindings read every property again, including the LED
            // images and button states.
            PropertyChanged(this, null);
        }

        /// <summary>
        /// Runs on whatever thread the controller raises the event on. The helper re-raises it as
        /// this form's PropertyChanged with the same sender and arguments.
        /// </summary>
        private void OnSpectrometerControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Helper.InvokedPropertyChanged(this, PropertyChanged, sender, e);
        }

        /// <summary>
        /// Steps add up against the maximum set when the run started.
        /// </summary>
        private void OnSpectrometerWrapperPropertyChanged(object sender, EventArgs e)
        {
            // Each wrapper event moves the progress bar one step.
            ProgressBarHelper.PerformStepProgressBar(progressBar, this);
        }

        private void OnButtonGetSpectrumClick(object sender, EventArgs e)
        {
            // SelectedValue comes from the bound SpectrumTypes list, so it is always a
            // SpectrumType.
            var st = (SpectrumType)comboBoxSpectrumType.SelectedValue;
            Start(st);
        }

        private void OnButtonHaltClick(object sender, EventArgs e)
        {
            // This is the same call the close handler uses. It stops the controller's current
            // task, and a measurement run then ends in its ThreadStop delegate and finally block.
            Program.SpectrometerController.KillTask();
        }

        private void OnButtonDigitalIOClick(object sender, EventArgs e)
        {
            // The dialog is modal, and the using block disposes it when it closes.
            using (DigitalIOTester functionTester = new DigitalIOTester())
            {
                functionTester.ShowDialog();
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Holds the two binding sources created with this container, so Dispose releases them.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the container's components, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the settings grid is on the left (20%), the chart in the middle (60%)
        /// with the control panel below it, and the description grid on the right (20%). The LED
        /// and integration-time bindings are set here with formatting enabled, and the constructor
        /// replaces the type-only data sources.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.groupBoxSpectrometer = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanelSpectrometer = new System.Windows.Forms.TableLayoutPanel();
            this.propertyGridSpectometerSettings = new System.Windows.Forms.PropertyGrid();
            this.chartSpectrum = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.tableLayoutPanelControls = new System.Windows.Forms.TableLayoutPanel();
            this.pictureBoxReady = new System.Windows.Forms.PictureBox();
            this.formMainBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.pictureBoxBusy = new System.Windows.Forms.PictureBox();
            this.buttonDigitalIO = new System.Windows.Forms.Button();
            this.labelIntegrationTime = new System.Windows.Forms.Label();
            this.labelSpectrumType = new System.Windows.Forms.Label();
            this.buttonGetSpectrum = new System.Windows.Forms.Button();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.buttonDisconnect = new System.Windows.Forms.Button();
            this.textBoxIntegrationTime = new System.Windows.Forms.TextBox();
            this.comboBoxSpectrumType = new System.Windows.Forms.ComboBox();
            this.spectrumTypesBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.buttonHalt = new System.Windows.Forms.Button();
            this.propertyGridSpectrometerDescription = new System.Windows.Forms.PropertyGrid();
            this.groupBoxSpectrometer.SuspendLayout();
            this.tableLayoutPanelSpectrometer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartSpectrum)).BeginInit();
            this.tableLayoutPanelControls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReady)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.formMainBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBusy)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spectrumTypesBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar.Location = new System.Drawing.Point(0, 647);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(1084, 14);
            this.progressBar.TabIndex = 1;
            // 
            // groupBoxSpectrometer
            // 
            this.groupBoxSpectrometer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxSpectrometer.Controls.Add(this.tableLayoutPanelSpectrometer);
            this.groupBoxSpectrometer.Location = new System.Drawing.Point(11, 12);
            this.groupBoxSpectrometer.Name = "groupBoxSpectrometer";
            this.groupBoxSpectrometer.Size = new System.Drawing.Size(1061, 629);
            this.groupBoxSpectrometer.TabIndex = 0;
            this.groupBoxSpectrometer.TabStop = false;
            this.groupBoxSpectrometer.Text = "Spectrometer";
            // 
            // tableLayoutPanelSpectrometer
            // 
            this.tableLayoutPanelSpectrometer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanelSpectrometer.ColumnCount = 3;
            this.tableLayoutPanelSpectrometer.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanelSpectrometer.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.tableLayoutPanelSpectrometer.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanelSpectrometer.Controls.Add(this.propertyGridSpectometerSettings, 0, 0);
            this.tableLayoutPanelSpectrometer.Controls.Add(this.chartSpectrum, 1, 0);
            this.tableLayoutPanelSpectrometer.Controls.Add(this.tableLayoutPanelControls, 1, 1);
            this.tableLayoutPanelSpectrometer.Controls.Add(this.propertyGridSpectrometerDescription, 2, 0);
            this.tableLayoutPanelSpectrometer.Location = new System.Drawing.Point(6, 22);
            this.tableLayoutPanelSpectrometer.Name = "tableLayoutPanelSpectrometer";
            this.tableLayoutPanelSpectrometer.RowCount = 2;
            this.tableLayoutPanelSpectrometer.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelSpectrometer.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelSpectrometer.Size = new System.Drawing.Size(1044, 601);
            this.tableLayoutPanelSpectrometer.TabIndex = 0;
            // 
            // propertyGridSpectometerSettings
            // 
            this.propertyGridSpectometerSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridSpectometerSettings.LineColor = System.Drawing.SystemColors.ControlDark;
            this.propertyGridSpectometerSettings.Location = new System.Drawing.Point(3, 3);
            this.propertyGridSpectometerSettings.Name = "propertyGridSpectometerSettings";
            this.propertyGridSpectometerSettings.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.tableLayoutPanelSpectrometer.SetRowSpan(this.propertyGridSpectometerSettings, 2);
            this.propertyGridSpectometerSettings.Size = new System.Drawing.Size(202, 595);
            this.propertyGridSpectometerSettings.TabIndex = 1;
            this.propertyGridSpectometerSettings.ToolbarVisible = false;
            // 
            // chartSpectrum
            // 
            this.chartSpectrum.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(54)))), ((int)(((byte)(0)))));
            this.chartSpectrum.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.TopBottom;
            this.chartSpectrum.BackSecondaryColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(80)))), ((int)(((byte)(0)))));
            chartArea1.AxisX.LabelStyle.ForeColor = System.Drawing.Color.Green;
            chartArea1.AxisX.LabelStyle.Format = "f2";
            chartArea1.AxisX.LineColor = System.Drawing.Color.DarkGreen;
            chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.DarkGreen;
            chartArea1.AxisX.MajorTickMark.LineColor = System.Drawing.Color.DarkGreen;
            chartArea1.AxisX.MinorGrid.LineColor = System.Drawing.Color.DarkGreen;
            chartArea1.AxisX.MinorTickMark.LineColor = System.Drawing.Color.DarkGreen;
            chartArea1.AxisX.ScaleBreakStyle.LineColor = System.Drawing.Color.DarkGreen;
            chartArea1.AxisX.TitleForeColor = System.Drawing.Color.Green;
            chartArea1.AxisY.LabelStyle.ForeColor = System.Drawing.Color.Green;
            chartArea1.AxisY.LineColor = System.Drawing.Color.DarkGreen;
            chartArea1.AxisY.MajorGrid.LineColor = System.Drawing.Color.DarkGreen;
            chartArea1.AxisY.MajorTickMark.LineColor = System.Drawing.Color.DarkGreen;
            chartArea1.AxisY.TitleForeColor = System.Drawing.Color.DarkGreen;
            chartArea1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            chartArea1.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.TopBottom;
            chartArea1.BackSecondaryColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            chartArea1.Name = "ChartArea1";
            this.chartSpectrum.ChartAreas.Add(chartArea1);
            this.chartSpectrum.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartSpectrum.Location = new System.Drawing.Point(211, 3);
            this.chartSpectrum.Name = "chartSpectrum";
            series1.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.VerticalCenter;
            series1.BackSecondaryColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            series1.BorderWidth = 2;
            series1.ChartArea = "ChartArea1";
            series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            series1.Color = System.Drawing.Color.Lime;
            series1.Name = "Spectrum";
            series1.ShadowColor = System.Drawing.Color.Green;
            series1.ShadowOffset = 2;
            this.chartSpectrum.Series.Add(series1);
            this.chartSpectrum.Size = new System.Drawing.Size(620, 528);
            this.chartSpectrum.TabIndex = 2;
            this.chartSpectrum.Text = "chartSpectrum";
            // 
            // tableLayoutPanelControls
            // 
            this.tableLayoutPanelControls.ColumnCount = 7;
            this.tableLayoutPanelControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelControls.Controls.Add(this.pictureBoxReady, 0, 0);
            this.tableLayoutPanelControls.Controls.Add(this.pictureBoxBusy, 1, 0);
            this.tableLayoutPanelControls.Controls.Add(this.buttonDigitalIO, 2, 1);
            this.tableLayoutPanelControls.Controls.Add(this.labelIntegrationTime, 4, 0);
            this.tableLayoutPanelControls.Controls.Add(this.labelSpectrumType, 5, 0);
            this.tableLayoutPanelControls.Controls.Add(this.buttonGetSpectrum, 6, 0);
            this.tableLayoutPanelControls.Controls.Add(this.buttonConnect, 0, 1);
            this.tableLayoutPanelControls.Controls.Add(this.buttonDisconnect, 1, 1);
            this.tableLayoutPanelControls.Controls.Add(this.textBoxIntegrationTime, 4, 1);
            this.tableLayoutPanelControls.Controls.Add(this.comboBoxSpectrumType, 5, 1);
            this.tableLayoutPanelControls.Controls.Add(this.buttonHalt, 6, 1);
            this.tableLayoutPanelControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelControls.Location = new System.Drawing.Point(211, 537);
            this.tableLayoutPanelControls.Name = "tableLayoutPanelControls";
            this.tableLayoutPanelControls.RowCount = 2;
            this.tableLayoutPanelControls.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelControls.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelControls.Size = new System.Drawing.Size(620, 61);
            this.tableLayoutPanelControls.TabIndex = 0;
            // 
            // pictureBoxReady
            // 
            this.pictureBoxReady.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pictureBoxReady.DataBindings.Add(new System.Windows.Forms.Binding("Image", this.formMainBindingSource, "ReadyImage", true));
            this.pictureBoxReady.Location = new System.Drawing.Point(41, 3);
            this.pictureBoxReady.Name = "pictureBoxReady";
            this.pictureBoxReady.Size = new System.Drawing.Size(24, 24);
            this.pictureBoxReady.TabIndex = 7;
            this.pictureBoxReady.TabStop = false;
            // 
            // formMainBindingSource
            // 
            this.formMainBindingSource.DataSource = typeof(PasSpectrometerLibraryDemo.FormMain);
            // 
            // pictureBoxBusy
            // 
            this.pictureBoxBusy.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pictureBoxBusy.DataBindings.Add(new System.Windows.Forms.Binding("Image", this.formMainBindingSource, "BusyImage", true));
            this.pictureBoxBusy.Location = new System.Drawing.Point(148, 3);
            this.pictureBoxBusy.Name = "pictureBoxBusy";
            this.pictureBoxBusy.Size = new System.Drawing.Size(24, 24);
            this.pictureBoxBusy.TabIndex = 8;
            this.pictureBoxBusy.TabStop = false;
            // 
            // buttonDigitalIO
            // 
            this.buttonDigitalIO.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDigitalIO.Location = new System.Drawing.Point(217, 34);
            this.buttonDigitalIO.Name = "buttonDigitalIO";
            this.buttonDigitalIO.Size = new System.Drawing.Size(77, 22);
            this.buttonDigitalIO.TabIndex = 12;
            this.buttonDigitalIO.Text = "Digital IO";
            this.buttonDigitalIO.UseVisualStyleBackColor = true;
            this.buttonDigitalIO.Click += new System.EventHandler(this.OnButtonDigitalIOClick);
            // 
            // labelIntegrationTime
            // 
            this.labelIntegrationTime.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelIntegrationTime.AutoSize = true;
            this.labelIntegrationTime.Location = new System.Drawing.Point(313, 8);
            this.labelIntegrationTime.Name = "labelIntegrationTime";
            this.labelIntegrationTime.Size = new System.Drawing.Size(79, 13);
            this.labelIntegrationTime.TabIndex = 5;
            this.labelIntegrationTime.Text = "Integration time";
            // 
            // labelSpectrumType
            // 
            this.labelSpectrumType.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelSpectrumType.AutoSize = true;
            this.labelSpectrumType.Location = new System.Drawing.Point(422, 8);
            this.labelSpectrumType.Name = "labelSpectrumType";
            this.labelSpectrumType.Size = new System.Drawing.Size(75, 13);
            this.labelSpectrumType.TabIndex = 6;
            this.labelSpectrumType.Text = "Spectrum type";
            // 
            // buttonGetSpectrum
            // 
            this.buttonGetSpectrum.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonGetSpectrum.Location = new System.Drawing.Point(516, 4);
            this.buttonGetSpectrum.Name = "buttonGetSpectrum";
            this.buttonGetSpectrum.Size = new System.Drawing.Size(101, 22);
            this.buttonGetSpectrum.TabIndex = 3;
            this.buttonGetSpectrum.Text = "Get spectrum";
            this.buttonGetSpectrum.UseVisualStyleBackColor = true;
            this.buttonGetSpectrum.Click += new System.EventHandler(this.OnButtonGetSpectrumClick);
            // 
            // buttonConnect
            // 
            this.buttonConnect.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonConnect.Location = new System.Drawing.Point(3, 34);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(101, 22);
            this.buttonConnect.TabIndex = 0;
            this.buttonConnect.Text = "Connect";
            this.buttonConnect.UseVisualStyleBackColor = true;
            this.buttonConnect.Click += new System.EventHandler(this.OnButtonConnectClick);
            // 
            // buttonDisconnect
            // 
            this.buttonDisconnect.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonDisconnect.Location = new System.Drawing.Point(110, 34);
            this.buttonDisconnect.Name = "buttonDisconnect";
            this.buttonDisconnect.Size = new System.Drawing.Size(101, 22);
            this.buttonDisconnect.TabIndex = 1;
            this.buttonDisconnect.Text = "Disconnect";
            this.buttonDisconnect.UseVisualStyleBackColor = true;
            this.buttonDisconnect.Click += new System.EventHandler(this.OnButtonDisconnectClick);
            // 
            // textBoxIntegrationTime
            // 
            this.textBoxIntegrationTime.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.textBoxIntegrationTime.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.formMainBindingSource, "IntegrationTime", true));
            this.textBoxIntegrationTime.Location = new System.Drawing.Point(302, 35);
            this.textBoxIntegrationTime.Name = "textBoxIntegrationTime";
            this.textBoxIntegrationTime.ReadOnly = true;
            this.textBoxIntegrationTime.Size = new System.Drawing.Size(101, 20);
            this.textBoxIntegrationTime.TabIndex = 7;
            this.textBoxIntegrationTime.TabStop = false;
            // 
            // comboBoxSpectrumType
            // 
            this.comboBoxSpectrumType.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.comboBoxSpectrumType.DataSource = this.spectrumTypesBindingSource;
            this.comboBoxSpectrumType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSpectrumType.FormattingEnabled = true;
            this.comboBoxSpectrumType.Location = new System.Drawing.Point(409, 35);
            this.comboBoxSpectrumType.Name = "comboBoxSpectrumType";
            this.comboBoxSpectrumType.Size = new System.Drawing.Size(101, 21);
            this.comboBoxSpectrumType.TabIndex = 2;
            // 
            // spectrumTypesBindingSource
            // 
            this.spectrumTypesBindingSource.DataMember = "SpectrumTypes";
            this.spectrumTypesBindingSource.DataSource = this.formMainBindingSource;
            // 
            // buttonHalt
            // 
            this.buttonHalt.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonHalt.Location = new System.Drawing.Point(516, 34);
            this.buttonHalt.Name = "buttonHalt";
            this.buttonHalt.Size = new System.Drawing.Size(101, 22);
            this.buttonHalt.TabIndex = 4;
            this.buttonHalt.Text = "Halt";
            this.buttonHalt.UseVisualStyleBackColor = true;
            this.buttonHalt.Click += new System.EventHandler(this.OnButtonHaltClick);
            // 
            // propertyGridSpectrometerDescription
            // 
            this.propertyGridSpectrometerDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridSpectrometerDescription.HelpVisible = false;
            this.propertyGridSpectrometerDescription.LineColor = System.Drawing.SystemColors.ControlDark;
            this.propertyGridSpectrometerDescription.Location = new System.Drawing.Point(837, 3);
            this.propertyGridSpectrometerDescription.Name = "propertyGridSpectrometerDescription";
            this.propertyGridSpectrometerDescription.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.tableLayoutPanelSpectrometer.SetRowSpan(this.propertyGridSpectrometerDescription, 2);
            this.propertyGridSpectrometerDescription.Size = new System.Drawing.Size(204, 595);
            this.propertyGridSpectrometerDescription.TabIndex = 3;
            this.propertyGridSpectrometerDescription.ToolbarVisible = false;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1084, 661);
            this.Controls.Add(this.groupBoxSpectrometer);
            this.Controls.Add(this.progressBar);
            this.MinimumSize = new System.Drawing.Size(1100, 700);
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PAS Spectrometer Library Demo";
            this.groupBoxSpectrometer.ResumeLayout(false);
            this.tableLayoutPanelSpectrometer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chartSpectrum)).EndInit();
            this.tableLayoutPanelControls.ResumeLayout(false);
            this.tableLayoutPanelControls.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReady)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.formMainBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBusy)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spectrumTypesBindingSource)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupBoxSpectrometer;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSpectrometer;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelControls;
        private System.Windows.Forms.PropertyGrid propertyGridSpectometerSettings;
        private System.Windows.Forms.PropertyGrid propertyGridSpectrometerDescription;
        /// <summary>
        /// Its items are the SpectrumType values, and the Get spectrum click casts the selected
        /// value to that enum.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxSpectrumType;
        private System.Windows.Forms.Button buttonConnect;
        private System.Windows.Forms.Button buttonDisconnect;
        private System.Windows.Forms.Button buttonDigitalIO;
        private System.Windows.Forms.Button buttonGetSpectrum;
        /// <summary>
        /// Its Enabled binding to IsHaltEnabled is added in the constructor.
        /// </summary>
        private System.Windows.Forms.Button buttonHalt;
        /// <summary>
        /// Holds one chart area and one line series named Spectrum, and Reset and Done look up that
        /// series by name.
        /// </summary>
        private System.Windows.Forms.DataVisualization.Charting.Chart chartSpectrum;
        private System.Windows.Forms.Label labelIntegrationTime;
        private System.Windows.Forms.Label labelSpectrumType;
        /// <summary>
        /// Read-only and bound to IntegrationTime.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxIntegrationTime;
        private System.Windows.Forms.PictureBox pictureBoxReady;
        private System.Windows.Forms.PictureBox pictureBoxBusy;
        /// <summary>
        /// The helpers update it from both the UI thread and worker threads.
        /// </summary>
        private System.Windows.Forms.ProgressBar progressBar;
        /// <summary>
        /// Its data source is a type in the designer and this form instance at run time.
        /// </summary>
        private System.Windows.Forms.BindingSource formMainBindingSource;
        /// <summary>
        /// The designer chains it to formMainBindingSource through SpectrumTypes, and the
        /// constructor points it at the list directly.
        /// </summary>
        private System.Windows.Forms.BindingSource spectrumTypesBindingSource;

        #endregion
    }
}
