using PSSToolsLibrary;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System;
using System.Linq;

namespace PasSpectrometerLibraryDemo
{
    /// <summary>
    /// Defines the digital input and output state
    /// </summary>
    [DefaultProperty("InputState")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [CLSCompliant(false)]
    public class DigitalIOState : PSSToolsLibraryPropertiesHelper.DefaultPropertiesSetter
    {
        /// <summary>
        /// Parameterless Constructor
        /// </summary>
        public DigitalIOState() { }

        /// <summary>
        /// Initializes new instance of DigitalIOState using 
        /// data from the specified instance
        /// </summary>
        /// <param name="state">Instance from which to copy data</param>
        public DigitalIOState(DigitalIOState state)
        {
            // A null source leaves every property at its type default: FunctionSet takes the
            // enum's zero value and both arrays stay null. The DefaultValue attribute does not
            // assign MaskFunctions here.
            if (state != null)
            {
                // FunctionSet is copied first; it is a value type, so the copy does not share it
                // with the source.
                this.FunctionSet = state.FunctionSet;

                // Arrays are assigned by reference, so the copy shares the source's InputState and
                // OutputState arrays; changing an element in one instance also changes it in the
                // other.
                InputState = state.InputState;
                OutputState = state.OutputState;
            }
        }
        /// <summary>
        /// Determines the set of functions used for the testing
        /// </summary>
        [Display(Name = "Test functions"), Category("Digital IO")]
        [Description("Select the set of function for the testing: either function with channels mask or functions with channel number.")]
        [DefaultValue(FunctionSet.MaskFunctions)]
        [RefreshPropertiesAttribute(RefreshProperties.All)]
        public FunctionSet FunctionSet { get; set; }

        /// <summary>
        /// The input state
        /// </summary>
        [Category("Digital IO"),
         Description("The digital input state"), Display(Name = "Input"),
         TypeConverter(typeof(ArrayConverter<int>))]
        public int[] InputState { get; set; }

        /// <summary>
        /// The output state
        /// </summary>
        [Category("Digital IO"),
         Description("The digital output state"), Display(Name = "Output"),
         TypeConverter(typeof(ArrayConverter<int>))]
        public int[] OutputState { get; set; }


    }
}
