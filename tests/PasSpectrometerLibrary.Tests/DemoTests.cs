using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using PasSpectrometerLibraryDemo;
using PasSpectrometerLibraryDemo.Properties;
using PasSpectrometerLibrarySpectrometerController;
using PasSpectrometerLibraryTypes;
using PSSPluginsWrappers;
using PSSToolsLibrarySerialization;
using Xunit;

namespace PasSpectrometerLibrary.Tests
{
    /// <summary>
    /// The demo's main window and Digital IO tester, driven through their own controls as a user
    /// does; the saved settings choose the simulated spectrometer.
    /// </summary>
    [Collection("SpectrometerController")]
    public sealed class DemoTests : IDisposable
    {
        /// <summary>
        /// Reference colours for reading the LED images: grey is off, green is ready and orange is
        /// busy.
        /// </summary>
        private static readonly Color Grey = Color.FromArgb(0x80, 0x80, 0x80);
        private static readonly Color Green = Color.FromArgb(0x00, 0xC0, 0x00);
        private static readonly Color Orange = Color.FromArgb(0xFF, 0x8C, 0x00);

        private FormMain m_form;
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so it only fires while Pump runs
        /// Application.DoEvents.
        /// </summary>
        private System.Windows.Forms.Timer m_guard = new System.Windows.Forms.Timer { Interval = 200 };
        private List<string> m_messageBoxes = new List<string>();

        public DemoTests()
        {
            // A message box the program opens is closed and noted, so that a test cannot hang
            // on it.
            m_guard.Tick += (sender, e) =>
            {
                // ToList copies the forms first, because closing one removes it from
                // Application.OpenForms while it is being enumerated.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(el => el.Modal).ToList())
                {
                    // The title is recorded so that tests expecting an error can compare it with
                    // the error header.
                    m_messageBoxes.Add(box.Text);
                    box.Close();
                }
            };
            m_guard.Start();
        }

        public void Dispose()
        {
            m_guard.Dispose();
            if (m_form != null)
            {
                m_form.Close();
                m_form.Dispose();
            }

            // The controller is a singleton shared by every test in the collection, and xUnit does
            // not run these tests in parallel, so each test must leave it deinitialized for the
            // next one.
            SpectrometerController.Deinitialize();
        }

        private void Open(Action<SpectrometerAndMeasurementParameters> set)
        {
            // Without a change the settings are empty, as at a first start.
            Settings.Default.MeasurementSettings = string.Empty;
            if (set != null)
            {
                SpectrometerAndMeasurementParameters parameters = new SpectrometerAndMeasurementParameters();
                // Defaults are set before the callback so that a test overrides only what it names
                // and otherwise gets the simulation.
                parameters.SpectrometerPluginType = SpectrometerPluginType.Simulation;
                parameters.SimulationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Simulation.xml");
                set(parameters);
                // This is stored before the form is created, because the form takes its parameters
                // from these settings.
                Settings.Default.MeasurementSettings = Serializer.Serialize(parameters);
            }

            m_form = new FormMain();
            m_form.Show();
            // Lets the form finish its load events before the test reads any control.
            Pump(100);
        }

        private T Find<T>(string name) where T : Control
        {
            // Single throws when the name is missing or appears twice, so a renamed control fails
            // here and not later.
            return (T)m_form.Controls.Find(name, true).Single();
        }

        private void Click(string name)
        {
            Button button = Find<Button>(name);
            // PerformClick does nothing on a disabled button, so this assert turns a silent no-op
            // into a failure.
            Assert.True(button.Enabled, name + " is enabled");
            button.PerformClick();
        }

        private void ClickAndWait(string name)
        {
            Click(name);
            WaitWhileBusy();
            // Any message box during the action fails the test; tests that expect an error call
            // Click and WaitWhileBusy instead.
            Assert.Empty(m_messageBoxes);
        }

        private static void WaitWhileBusy()
        {
            // Gives the controller time to become busy, otherwise the loop below could end before
            // the work starts.
            Pump(50);
            // A 60 s cap, so a controller that never finishes fails the asserts instead of hanging
            // the run.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (SpectrometerController.SpectrometerControllerSingleton.IsBusy && DateTime.Now < end)
            {
                Pump(10);
            }

            // Lets results posted back to the UI be drawn and the 200 ms guard tick at least once
            // to close a box.
            Pump(200);
        }

        private static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            // A do-while loop, so events are pumped at least once even for zero milliseconds; the
            // sleep keeps the loop from spinning.
            do
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            while (DateTime.Now < end);
        }

        private void GetSpectrum(SpectrumType type)
        {
            Find<ComboBox>("comboBoxSpectrumType").SelectedItem = type;
            ClickAndWait("buttonGetSpectrum");
        }

        private Color Led(string name)
        {
            // Pixel (4, 4) stands for the LED colour; GetPixel throws if the image is smaller than
            // 5 × 5.
            return ((Bitmap)Find<PictureBox>(name).Image).GetPixel(4, 4);
        }

        private Descriptions Descriptions
        {
            // This is null while disconnected, as the disconnect test asserts.
            get { return (Descriptions)Find<PropertyGrid>("propertyGridSpectrometerDescription").SelectedObject; }
        }

        private DataPoint[] Points
        {
            get { return Find<Chart>("chartSpectrum").Series["Spectrum"].Points.ToArray(); }
        }

        private static double YAt(DataPoint[] points, double x)
        {
            // Takes the point nearest x, so x need not fall on a grid point; First throws if there
            // are no points.
            return points.OrderBy(el => Math.Abs(el.XValue - x)).First().YValues[0];
        }

        [Fact]
        public void FirstStartShowsDefaultSettingsGreyLedsAndOnlyConnectEnabled()
        {
            // Null leaves the settings empty, so the form shows its defaults.
            Open(null);

            SpectrometerAndMeasurementParameters parameters = (SpectrometerAndMeasurementParameters)Find<PropertyGrid>("propertyGridSpectometerSettings").SelectedObject;
            Assert.Equal(SpectrometerPluginType.PSS, parameters.SpectrometerPluginType);
            Assert.Equal("192.168.100.1", parameters.SpectrometerIP);
            Assert.Equal(WavelengthMapping.Supersampling, parameters.WavelengthMapping);
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }, parameters.SwitchingPatterns);
            // 401 is also the number of points the supersampled dark spectrum has in later tests.
            Assert.Equal(401, parameters.ParametersSuperSampling.DestinationCount);

            Assert.Equal(Grey.ToArgb(), Led("pictureBoxReady").ToArgb());
            Assert.Equal(Grey.ToArgb(), Led("pictureBoxBusy").ToArgb());
            Assert.True(Find<Button>("buttonConnect").Enabled);
            Assert.False(Find<Button>("buttonDisconnect").Enabled);
            Assert.False(Find<Button>("buttonGetSpectrum").Enabled);
            Assert.False(Find<Button>("buttonDigitalIO").Enabled);
        }

        /// <summary>
        /// The simulation reports no head description; the PSS plugin at the local address is
        /// expected to report HB01.
        /// </summary>
        [Theory]
        [InlineData(SpectrometerPluginType.Simulation, null)]
        [InlineData(SpectrometerPluginType.PSS, "HB01")]
        public void ConnectShowsReadyAndDescriptionsAndDisconnectReturnsToStart(SpectrometerPluginType type, string head)
        {
            Open(p =>
            {
                p.SpectrometerPluginType = type;
                p.SpectrometerIP = "127.0.0.1";
            });

            ClickAndWait("buttonConnect");

            Assert.Equal(Green.ToArgb(), Led("pictureBoxReady").ToArgb());
            Assert.False(Find<Button>("buttonConnect").Enabled);
            Assert.True(Find<Button>("buttonGetSpectrum").Enabled);
            Assert.Equal(850, Descriptions.SpectrometerDescription.WavelengthMin);
            Assert.Equal(1650, Descriptions.SpectrometerDescription.WavelengthMax);
            Assert.Equal(head, Descriptions.HeadDescription == null ? null : Descriptions.HeadDescription.HeadType);

            ClickAndWait("buttonDisconnect");

            Assert.Equal(Grey.ToArgb(), Led("pictureBoxReady").ToArgb());
            Assert.True(Find<Button>("buttonConnect").Enabled);
            Assert.False(Find<Button>("buttonGetSpectrum").Enabled);
            Assert.Null(Descriptions);
        }

        [Fact]
        public void MissingSimulationFileShowsTheInitializationErrorAndStaysDisconnected()
        {
            Open(p => p.SimulationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Missing.xml"));

            // Click without waiting for an empty box list, because an error box is expected here.
            Click("buttonConnect");
            WaitWhileBusy();

            // Exactly one box, and its title is the error header.
            Assert.Equal(new[] { Resources.IDS_ERROR_HEADER }, m_messageBoxes);
            Assert.False(SpectrometerController.SpectrometerControllerSingleton.IsReady);
            Assert.Equal(Grey.ToArgb(), Led("pictureBoxReady").ToArgb());
            Assert.True(Find<Button>("buttonConnect").Enabled);
            Assert.False(Find<Button>("buttonGetSpectrum").Enabled);

            // Connecting again with the right file listens to the controller once.
            ((SpectrometerAndMeasurementParameters)Find<PropertyGrid>("propertyGridSpectometerSettings").SelectedObject).SimulationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Simulation.xml");
            m_messageBoxes.Clear();
            ClickAndWait("buttonConnect");
            Assert.True(SpectrometerController.SpectrometerControllerSingleton.IsReady);
            // Reads the event's backing field by reflection, so renaming the event breaks this
            // line; a second entry would mean the failed attempt left its subscription behind.
            Delegate handlers = (Delegate)typeof(SpectrometerController).GetField("SpectrometerPropertyChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SpectrometerController.SpectrometerControllerSingleton);
            Assert.Single(handlers.GetInvocationList());
        }

        [Fact]
        public void GetSpectrumDrawsDarkReferenceAndSampleWithTheAutomaticIntegrationTime()
        {
            // Even an empty change writes the settings, which selects the simulation.
            Open(p => { });
            ClickAndWait("buttonConnect");

            GetSpectrum(SpectrumType.Dark);
            DataPoint[] dark = Points;
            Assert.Equal(401, dark.Length);
            // The simulated dark level lies near 1000 counts at every point.
            Assert.All(dark, el => Assert.InRange(el.YValues[0], 900, 1100));
            Assert.Equal("Nanometers", Find<Chart>("chartSpectrum").ChartAreas[0].AxisX.Title);
            Assert.InRange(double.Parse(Find<TextBox>("textBoxIntegrationTime").Text), 1, 100);
            // The counter counts every spectrum received since connecting.
            Assert.Equal(1, Descriptions.ReceivedSpectra);

            // The automatic integration time brings the reference peak between 40000 and 60000.
            GetSpectrum(SpectrumType.Reference);
            DataPoint[] reference = Points;
            Assert.InRange(reference.Max(el => el.YValues[0]), 40000, 60000);

            GetSpectrum(SpectrumType.Sample);
            DataPoint[] sample = Points;
            // The sample absorbs half the light at 1200 nm and next to nothing at 1500 nm.
            Assert.InRange(YAt(sample, 1200) / YAt(reference, 1200), 0.45, 0.55);
            Assert.InRange(YAt(sample, 1500) / YAt(reference, 1500), 0.97, 1.03);
            // Once the block is over, the busy LED returns to grey.
            Assert.Equal(Grey.ToArgb(), Led("pictureBoxBusy").ToArgb());
        }

        [Fact]
        public void HaltEndsAnEndlessBlockOfSampleSpectra()
        {
            // Zero spectra makes the sample block endless.
            Open(p => p.NumberOfSpectra = 0);
            ClickAndWait("buttonConnect");

            Find<ComboBox>("comboBoxSpectrumType").SelectedItem = SpectrumType.MultipleSampleSpectra;
            Click("buttonGetSpectrum");
            DateTime end = DateTime.Now.AddSeconds(30);
            // Halt becoming enabled marks the start of the block; the wait is capped at 30 s.
            while (!Find<Button>("buttonHalt").Enabled && DateTime.Now < end)
            {
                Pump(10);
            }

            // A block of one spectrum would be over by now.
            Pump(500);
            Assert.True(SpectrometerController.SpectrometerControllerSingleton.IsBusy);
            Assert.Equal(Orange.ToArgb(), Led("pictureBoxBusy").ToArgb());
            // ClickAndWait also waits until IsBusy drops after the halt.
            ClickAndWait("buttonHalt");

            Assert.False(SpectrometerController.SpectrometerControllerSingleton.IsBusy);
            Assert.False(Find<Button>("buttonHalt").Enabled);
            Assert.True(Find<Button>("buttonGetSpectrum").Enabled);
            Assert.Equal(Grey.ToArgb(), Led("pictureBoxBusy").ToArgb());
        }

        [Fact]
        public void AverageSpectrumAveragesTheSetNumberOfSamples()
        {
            Open(p => p.NumberOfSpectraAverage = 5);
            ClickAndWait("buttonConnect");

            GetSpectrum(SpectrumType.AverageSpectrum);

            // The dark it needs and the five samples are counted; of the shown kind (401 points),
            // the kept first sample included, none stays stored.
            Assert.Equal(6, Descriptions.ReceivedSpectra);
            Assert.Equal(401, Points.Length);
            // The average shows the sample's absorption at 1200 nm, not a flat dark.
            Assert.True(YAt(Points, 1200) < 0.6 * Points.Max(el => el.YValues[0]));
            // Reads the private m_spectra field by reflection; a 401-point entry would be a stored
            // copy of the kind shown on the chart.
            Dictionary<Guid, PSSSpectrumWrapper> stored = (Dictionary<Guid, PSSSpectrumWrapper>)typeof(SpectrometerController).GetField("m_spectra", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SpectrometerController.SpectrometerControllerSingleton);
            Assert.DoesNotContain(stored.Values, el => el.SpectrumPoints.Count == 401);
        }

        [Theory]
        [InlineData(SpectrumType.PredictionSlQuanPredict)]
        [InlineData(SpectrumType.PredictionLayerThickness)]
        public void PredictionsEndInTheLicenceRefusalWithoutADongle(SpectrumType type)
        {
            string model = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Calibration_GM.CPF");
            // Checked first, so a model file missing from the output folder is not mistaken for
            // the licence refusal.
            Assert.True(File.Exists(model));
            Open(p => p.PredictionModelPath = model);
            ClickAndWait("buttonConnect");

            Find<ComboBox>("comboBoxSpectrumType").SelectedItem = type;
            Click("buttonGetSpectrum");
            WaitWhileBusy();

            Assert.Equal(new[] { Resources.IDS_ERROR_HEADER }, m_messageBoxes);
            // The refused prediction leaves no predictions and draws nothing.
            Assert.Null(Descriptions.Predictions);
            Assert.Empty(Points);
        }

        [Theory]
        [InlineData(WavelengthMapping.None, XUnit.Nanometers, "Pixel", 256, 0, 255, "f2")]
        [InlineData(WavelengthMapping.LinearInterpolation, XUnit.Nanometers, "Nanometers", 256, 850, 1650, "f2")]
        [InlineData(WavelengthMapping.Supersampling, XUnit.Nanometers, "Nanometers", 401, 850, 1650, "f2")]
        [InlineData(WavelengthMapping.Supersampling, XUnit.Wavenumber, "Wavenumber", 401, 1e7 / 850, 1e7 / 1650, "g2")]
        public void WavelengthMappingGivesTheXAxis(WavelengthMapping mapping, XUnit superSamplingUnit, string title, int count, double first, double last, string format)
        {
            Open(p =>
            {
                p.WavelengthMapping = mapping;
                p.ParametersSuperSampling.XUnit = superSamplingUnit;
            });
            ClickAndWait("buttonConnect");

            GetSpectrum(SpectrumType.Dark);

            ChartArea area = Find<Chart>("chartSpectrum").ChartAreas[0];
            Assert.Equal(title, area.AxisX.Title);
            Assert.Equal(format, area.AxisX.LabelStyle.Format);
            Assert.Equal(count, Points.Length);
            // Compared to 6 decimal places.
            Assert.Equal(first, Points.First().XValue, 6);
            Assert.Equal(last, Points.Last().XValue, 6);
        }

        [Fact]
        public void EachMeasuredSpectrumIsSavedAsSpcInTheFolder()
        {
            // A unique temporary folder, so runs do not see each other's files.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                Open(p => p.FolderName = folder);
                ClickAndWait("buttonConnect");

                GetSpectrum(SpectrumType.Dark);
                GetSpectrum(SpectrumType.Reference);

                // Sorted so that "Dark_" comes before "Reference_"; names are the kind, a counter,
                // an 8-digit date and a 6-digit time.
                string[] files = Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(el => el).ToArray();
                Assert.Equal(2, files.Length);
                Assert.Matches(@"^Dark_1_\d{8}_\d{6}\.spc$", files[0]);
                Assert.StartsWith("Reference_", files[1]);

                bool stop = false;
                // The reference is the last spectrum shown, so the chart is compared with this
                // file; 0.01 allows for rounding in the file.
                Spectrum saved = SpectrometerController.SpectrometerControllerSingleton.LoadSpectra(Path.Combine(folder, files[1]), ref stop, AsciiDelimiter.Space).Single();
                Assert.All(Points.Zip(saved.Points, (shown, read) => shown.YValues[0] - read.Spectrum), el => Assert.InRange(el, -0.01, 0.01));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Theory]
        [InlineData(FunctionSet.MaskFunctions)]
        [InlineData(FunctionSet.ChannelFunctions)]
        public void DigitalIOTesterWritesAnEditedOutputAndTheInputFollows(FunctionSet functionSet)
        {
            Open(p => { });
            ClickAndWait("buttonConnect");

            DigitalIOTester tester = new DigitalIOTester();
            try
            {
                tester.Show();
                // Gives the tester time to read the first states.
                Pump(300);
                PropertyGrid grid = (PropertyGrid)tester.Controls.Find("propertyGridIOStates", true).Single();
                DigitalIOState state = (DigitalIOState)grid.SelectedObject;
                Assert.Equal(new[] { 0, 0, 0, 0 }, state.InputState);
                Assert.Equal(new[] { 0, 0, 0, 0 }, state.OutputState);

                // The grid edits the output array in place, as here.
                state.FunctionSet = functionSet;
                state.OutputState[2] = 1;
                // Gives the tester's timer time to write the edited output and read the input
                // back.
                Pump(500);

                state = (DigitalIOState)grid.SelectedObject;
                Assert.Equal(new[] { 0, 0, 1, 0 }, state.OutputState);
                // The simulation feeds the outputs back to the inputs.
                Assert.Equal(new[] { 0, 0, 1, 0 }, state.InputState);
                // 0xF masks the four outputs; only output 2 is set, which gives 4.
                Assert.Equal(4, SpectrometerController.SpectrometerControllerSingleton.GetIOOutput(0xF));
            }
            finally
            {
                // Closing stops the tester's timer, as the Close button does.
                tester.Close();
            }
        }

        [Fact]
        public void SettingsChangedInTheGridSurviveARestart()
        {
            Open(null);
            object parameters = Find<PropertyGrid>("propertyGridSpectometerSettings").SelectedObject;
            // Set through the property descriptors, the path the grid uses, rather than through
            // the setters.
            TypeDescriptor.GetProperties(parameters)["Average"].SetValue(parameters, 7);
            TypeDescriptor.GetProperties(parameters)["SpectrometerPluginType"].SetValue(parameters, SpectrometerPluginType.PSS2);

            // The form is closed before Save; Reload then reads the values back as a fresh start
            // would.
            m_form.Close();
            Settings.Default.Save();
            Settings.Default.Reload();

            m_form = new FormMain();
            SpectrometerAndMeasurementParameters restored = (SpectrometerAndMeasurementParameters)Find<PropertyGrid>("propertyGridSpectometerSettings").SelectedObject;
            Assert.Equal(7, restored.Average);
            Assert.Equal(SpectrometerPluginType.PSS2, restored.SpectrometerPluginType);
            // A value left untouched keeps its default.
            Assert.Equal("192.168.100.1", restored.SpectrometerIP);

            // A copy's super-sampling settings and switching patterns are its own.
            SpectrometerAndMeasurementParameters copy = new SpectrometerAndMeasurementParameters(restored);
            copy.ParametersSuperSampling.WavelengthMin = 900;
            copy.SwitchingPatterns[0] = 9;
            Assert.Equal(850, restored.ParametersSuperSampling.WavelengthMin);
            Assert.Equal(0, restored.SwitchingPatterns[0]);
        }
    }
}
