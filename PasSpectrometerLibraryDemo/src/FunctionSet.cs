using System.ComponentModel.DataAnnotations;

namespace PasSpectrometerLibraryDemo
{
    /// <summary>
    /// Enumeration of function sets corresponding to each mask or channel
    /// </summary>
    public enum FunctionSet
    {
        /// <summary>
        /// The explicit values fix the numbers, so reordering the members does not change what is
        /// stored.
        /// </summary>
        [Display(Name = "Mask functions")]
        MaskFunctions = 0,
        [Display(Name = "Channel functions")]
        ChannelFunctions = 1
    };
}
