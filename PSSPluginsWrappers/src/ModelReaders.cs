using System.Collections.ObjectModel;
using System.Linq;
using Garnotix.PSS.Common;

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
            return new Collection<string>(SlQuanPredictEngine.ReadCalibrations(fileName).Select(c => c.Name).Distinct().ToList());
        }

        public static Collection<SLQuanPredictMethodInfo> ReadMethodsInfo(string fileName)
        {
            return new Collection<SLQuanPredictMethodInfo>(SlQuanPredictEngine.ReadCalibrations(fileName).Select(c => new SLQuanPredictMethodInfo(c.Method, c.Name)).ToList());
        }
    }

    /// <summary>
    /// Lists the models of a SIMCA-Q project file.
    /// </summary>
    public static class SimcaQModelsReader
    {
        public static Collection<string> Read(string fileName, string password, string oemLicenseFilePassword)
        {
            return new Collection<string>(SimcaQEngine.ReadModels(fileName, password, oemLicenseFilePassword));
        }
    }

    /// <summary>
    /// Reads the description of an OLUP model file.
    /// </summary>
    public static class OlupInfoReader
    {
        public static OlupModelInfo Read(string fileName, string password)
        {
            OlupModel model = OlupModel.Read(fileName, password);
            return new OlupModelInfo(model.Name, model.Components.Count);
        }
    }

    public class OlupModelInfo
    {
        private string m_name;

        private int m_components;

        internal OlupModelInfo(string name, int components)
        {
            m_name = name;
            m_components = components;
        }

        public string Name => m_name;

        /// <summary>
        /// The number of components of the model.
        /// </summary>
        public int Components => m_components;
    }
}
