/*
 * Seven spectrum kinds, numbered 0 (Dark) to 6 (AverageSpectrum).
 */
namespace PasSpectrometerLibraryDemo
{
    public enum SpectrumType
    {
        Dark,
        Reference,
        Sample,
        MultipleSampleSpectra,
        PredictionSlQuanPredict,
        PredictionLayerThickness,
        AverageSpectrum
    };
}
