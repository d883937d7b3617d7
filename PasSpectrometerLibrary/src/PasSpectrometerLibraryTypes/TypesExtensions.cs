/*
 * Treats every sample measurement type except IntensityCountsPerSecond and PercentOfMaximum as
 * needing a reference.
 */
namespace PasSpectrometerLibraryTypes
{
    public static class TypesExtensions
    {
        public static bool IsReferenceRequired(this MeasurementTypeSample type)
        {
            return (  MeasurementTypeSample.IntensityCountsPerSecond    != type) &&
                   (  MeasurementTypeSample.PercentOfMaximum            != type);
        }
    }
}
