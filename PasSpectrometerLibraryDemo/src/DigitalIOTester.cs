using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PasSpectrometerLibrarySpectrometerController;
using PSSToolsLibrary;

namespace PasSpectrometerLibraryDemo
{
    /// <summary>
    /// This control represents a GUI midleware between the controller and the digital IO API.
    /// </summary>
    public partial class DigitalIOTester : Form
    {
        // Saves the digital IO sates:
        private DigitalIOState m_state;

        // Create a timer used to update the GUI:
        private Timer m_timer = new Timer();

        /// <summary>
        /// Construct the object
        /// </summary>
        public DigitalIOTester()
        {
            InitializeComponent();

            this.Icon = Properties.Resources.App;

            // Stopping the timer on close keeps ticks from reaching the controller after the
            // dialog is gone.
            FormClosing += new FormClosingEventHandler(OnDigitalIOTesterFormClosing);

            // If anything here throws, the timer is never enabled, so OnTimerTick never runs while
            // m_state is unset.
            try
            {
                // Get controller
                SpectrometerController controller = Program.SpectrometerController;

                // Read the current input and output values from the controller
                m_state = new DigitalIOState() { InputState = GetIOInput(controller), OutputState = GetIOOutput(controller) };

                propertyGridIOStates.SelectedObject = m_state;

                m_timer.Tick += OnTimerTick;
                // The Windows Forms timer raises Tick on the UI thread, so the controller calls
                // and grid updates all run there.
                m_timer.Interval = 100;
                m_timer.Enabled = true;
                m_timer.Start();
            }
            catch (Exception ex)
            {
                m_timer.Stop();
                Helper.ShowError(ex.Message, "Error");
            }
        }

        /// <summary>
        /// Stops the update timer when the form closes
        /// </summary>
        private void OnDigitalIOTesterFormClosing(object sender, FormClosingEventArgs e)
        {
            // Stop the timer:
            m_timer.Stop();
        }

        /// <summary>
        /// Perform tasks every timer cycle.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            try
            {
                bool fUpdateState = false;
                SpectrometerController controller = Program.SpectrometerController;

                // Read and update the state if neccessary:
                int[] inputState = m_state.FunctionSet == FunctionSet.MaskFunctions ? GetIOInput(controller) : GetIOInputChannel(controller);
                if (!inputState.SequenceEqual(m_state.InputState))
                {
                    m_state.InputState = inputState;
                    fUpdateState = true;
                }

                // Set and update the state if neccessary:
                var outputState = m_state.FunctionSet == FunctionSet.MaskFunctions ? GetIOOutput(controller) : GetIOOutputChannel(controller);
                // A mismatch here means either the grid's output values were edited or the device
                // changed on its own. Either way, the values in m_state.OutputState are written to
                // the device.
                if (!outputState.SequenceEqual(m_state.OutputState))
                {
                    // Set the state:
                    if (m_state.FunctionSet == FunctionSet.MaskFunctions)
                    {
                        SetIOOutput(controller, m_state.OutputState);
                    }
                    else
                    {
                        SetIOOutputChannel(controller, m_state.OutputState);
                    }

                    // Read and update:
                    outputState = m_state.FunctionSet == FunctionSet.MaskFunctions ? GetIOOutput(controller) : GetIOOutputChannel(controller);
                    m_state.OutputState = outputState;
                    fUpdateState = true;
                }

                // Finally update:
                if (fUpdateState)
                {
                    // Reassigning SelectedObject and refreshing make the grid reload, so it is
                    // only done when a value changed; mono ignores the same object reassigned.
                    propertyGridIOStates.SelectedObject = m_state;
                    propertyGridIOStates.Refresh();
                }
            }
            catch (Exception ex)
            {
                // The timer is stopped before the error is shown, so no further tick reaches the
                // controller before Close.
                m_timer.Stop();
                Helper.ShowError(ex.Message, "Error");
                Close();
            }
        }

        /// <summary>
        /// Gets the digital I/O input:
        /// </summary>
        private int[] GetIOInput(SpectrometerController controller)
        {
            int inputCount = controller.IOInputConfig;
            if (inputCount <= 0)
                return new int[0];

            int mask = 0;
            // Create a bit map, according to the input number. For example: 1 => 00001 ; 2 => 00011 ; 3 => 00111
            for (int index = 0; index < inputCount; index++)
            {
                // Counts above 31 do not fit in an int mask, because C# takes the shift count
                // modulo 32.
                mask |= (1 << index);
            }

            // Read the input:
            int iResult = controller.GetIOInput(mask);

            // Create array:
            List<int> result = new List<int>();
            // Bit 0 maps to channel 0. For example, with 3 inputs and iResult = 5 (binary 101),
            // the result is [1, 0, 1].
            for (int index = 0; index < inputCount; index++)
                result.Add((iResult & (1 << index)) != 0 ? 1 : 0);

            // Return the result:
            return result.ToArray();
        }

        /// <summary>
        /// Gets the digital I/O output and convert it to int list:
        /// </summary>
        private int[] GetIOOutput(SpectrometerController controller)
        {
            int outputCount = controller.IOOutputConfig;
            if (outputCount <= 0)
                return new int[0];

            int mask = 0;
            // Create a bit map, according to the output number. For example: 1 => 00001 ; 2 => 00011 ; 3 => 00111
            for (int index = 0; index < outputCount; index++)
            {
                mask |= (1 << index);
            }

            // Read the output:
            int iResult = controller.GetIOOutput(mask);

            // Create array:
            List<int> result = new List<int>();
            for (int index = 0; index < outputCount; index++)
                result.Add((iResult & (1 << index)) != 0 ? 1 : 0);

            // Return the result:
            return result.ToArray();
        }

        /// <summary>
        /// Sets the digital I/O output for all channels with the specified list:
        /// </summary>
        private void SetIOOutput(SpectrometerController controller, int[] values)
        {
            int outputCount = controller.IOOutputConfig;
            if (outputCount <= 0)
                return;

            // The source list length must be the same as the available output channel number:
            if (values.Length != outputCount)
                throw new ArgumentException("The array size and ports number are different.\nThe dialog will be closed.", "values");

            // This one will the representing bit map the will be send to the controller.
            int mask = 0;
            int iValue = 0;
            // Create a bit map, according to the output number. For example: 1 => 00001 ; 2 => 00011 ; 3 => 00111
            for (int index = 0; index < outputCount; index++)
            {
                mask |= (1 << index);
                // Any non-zero entry counts as on. For example, values [1, 0, 2] with 3 outputs
                // give mask = 7 and iValue = 5 (binary 101).
                iValue |= (values[index] != 0 ? 1 : 0) << index;
            }

            // Set the output:
            controller.SetIOOutput(mask, iValue);
        }

        /// <summary>
        /// Gets the digital I/O input:
        /// </summary>
        private int[] GetIOInputChannel(SpectrometerController controller)
        {
            int inputCount = controller.IOInputConfig;
            if (inputCount <= 0)
                return new int[0];

            // Read the input:
            List<int> result = new List<int>();
            // Channel indices are zero-based, in the same order as the bits of the mask variant.
            for (int index = 0; index < inputCount; index++)
                result.Add(controller.GetIOChannelInput(index) ? 1 : 0);

            // Return the result:
            return result.ToArray();
        }

        /// <summary>
        /// Gets the digital I/O output and convert it to int list:
        /// </summary>
        private int[] GetIOOutputChannel(SpectrometerController controller)
        {
            int outputCount = controller.IOOutputConfig;
            if (outputCount <= 0)
                return new int[0];

            // Read the output:
            List<int> result = new List<int>();
            for (int index = 0; index < outputCount; index++)
                result.Add(controller.GetIOChannelOutput(index) ? 1 : 0);

            // Return the result:
            return result.ToArray();
        }

        /// <summary>
        /// Sets the digital I/O output for all channels with the specified list:
        /// </summary>
        private void SetIOOutputChannel(SpectrometerController controller, int[] values)
        {
            int outputCount = controller.IOOutputConfig;
            if (outputCount <= 0)
                return;

            // The source list length must be the same as the available output channel number:
            if (values.Length != outputCount)
                throw new ArgumentException("The array size and ports number are different.\nThe dialog will be closed.", "values");

            // Set each output channel separately:
            for (int index = 0; index < outputCount; index++)
                controller.SetIOChannelOutput(index, values[index] != 0);
        }
    }
}
