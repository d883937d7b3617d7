using System;
using System.Collections.ObjectModel;

namespace PSSPluginsWrappers
{
    public enum PredictorOlupResultLevel
    {
    }

    public enum PredictorOlupOutlierDetection
    {
    }

    public enum PredictorOlupPretreatments
    {
    }

    public enum PredictorOlupSigned
    {
    }

    /// <summary>
    /// Lists the calibrations and the (method, calibration) pairs of an SLQuant model file.
    /// </summary>
    public static class CalibrationInfoReader
    {
        public static Collection<string> Read(string fileName)
        {
            throw new NotImplementedException();
        }

        public static Collection<SLQuanPredictMethodInfo> ReadMethodsInfo(string fileName)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Lists the models of a SIMCA-Q project file.
    /// </summary>
    public static class SimcaQModelsReader
    {
        public static Collection<string> Read(string fileName, string password, string oemLicenseFilePassword)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Reads the description of an OLUP model file.
    /// </summary>
    public static class OlupInfoReader
    {
        public static OlupModelInfo Read(string fileName, string password)
        {
            throw new NotImplementedException();
        }
    }

    public class OlupModelInfo
    {
    }
}
