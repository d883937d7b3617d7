/*
 * Declares the unit and option values that cross the wrapper layer: XUnit goes to
 * PSSSpectrumWrapper.WithXUnit, YUnit goes to WithY, and FileNameMode together with the ASCII and
 * SPC format types goes to the SetParameters methods of the spectra file wrappers.
 */
namespace PSSPluginsWrappers
{
    /// <summary>
    /// Unit of a spectrum's x values.
    /// </summary>
    public enum XUnit
    {
        Pixel,
        Meters,
        Nanometers,
        Wavenumber,
        Ramanshift
    }

    /// <summary>
    /// Unit of a spectrum's y values.
    /// </summary>
    public enum YUnit
    {
        Counts,
        CountsPerSecond,
        Transmittance,
        Reflectance,
        Absorbance,
        KubelkaMunk,
        PercentOfMaximum
    }

    public enum FileNameMode
    {
        File,
        CounterWithTimeDateStampAppended
    }

    public enum AsciiHeaderFormat
    {
        OnlyHeader
    }

    public enum SpectrumFormatAscii
    {
        WavelengthDotValue
    }

    public enum AsciiDelimiter
    {
        Space
    }

    public enum SpectrumFormatSpc
    {
        Xy
    }

    public enum TriggerModePSS
    {
    }

    public enum TriggerModePSS2
    {
    }

    public enum TriggerSignalModePSS2
    {
    }

    public enum HeadState
    {
    }
}
