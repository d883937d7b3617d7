using System;
using System.ComponentModel.DataAnnotations;

namespace PasSpectrometerLibraryDemo
{
    /// <summary>
    /// Wavelength corrections using either a Supersampling algorithm, a linear
    /// interpolation or none.
  /// </summary>
    [Serializable]
    public enum WavelengthMapping
    {
        /// <summary>
        /// The Display names are the labels shown in the grid. The underlying values are 0, 1 and 2
        /// in order.
        /// </summary>
        [Display(Name = "None")]
        None,
        [Display(Name = "Linear Interpolation")]
        LinearInterpolation,
        [Display(Name = "Supersampling")]
        Supersampling
    };
}
