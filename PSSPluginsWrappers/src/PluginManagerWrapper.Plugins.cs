/*
 * Starts the plugin manager and creates wrappers for the spectrometers, heads, multiplexer, file
 * formats and predictors that plugins provide. Initialize first calls Destroy, then creates a new
 * shared-pointer container and asks it to load the plugins from the given directory. The Create
 * methods call static PSSPluginManager or PredictorBase factories rather than m_pm, and hand the
 * native pointer straight to the new wrapper. Only CreateHead checks that pointer for null. The
 * wrapper types whose Destroy is shown elsewhere delete their native object there.
 */
using Garnotix.PSS.Common;

namespace PSSPluginsWrappers
{
    public partial class PluginManagerWrapper
    {
        /// <summary>
        /// Loads the plugins of the given directory; false when it cannot be used.
        /// </summary>
        public unsafe bool Initialize(string pluginsPath)
        {
            Destroy();
            std.wstring path = std.wstring.From(pluginsPath);
            try
            {
                // m_pm is assigned before the native Initialize runs, so it still holds the new
                // container when Initialize returns false.
                m_pm = PSSPluginManagerSharedPtrContainer.Create();
                return m_pm->Initialize(&path);
            }
            finally
            {
                // The path string is destroyed even if Create or Initialize throws.
                path.Destroy();
            }
        }

        public unsafe SpectrometerWrapperPSS CreateSpectrometerPSS()
        {
            return new SpectrometerWrapperPSS(PSSPluginManager.CreateSpectrometer(SpectrometerModel.PSS));
        }

        public unsafe SpectrometerWrapperPSS2 CreateSpectrometerPSS2()
        {
            return new SpectrometerWrapperPSS2(PSSPluginManager.CreateSpectrometer(SpectrometerModel.PSS2));
        }

        public unsafe SpectrometerWrapperSimulation CreateSpectrometerSimulation()
        {
            return new SpectrometerWrapperSimulation(PSSPluginManager.CreateSpectrometer(SpectrometerModel.Simulation));
        }

        /// <summary>
        /// Null for a head name no plugin knows.
        /// </summary>
        public unsafe HeadWrapper CreateHead(string headName)
        {
            // The name exists only for this call: finally destroys it after the factory returns.
            std.wstring name = std.wstring.From(headName);
            try
            {
                SensorHeadBase* head = PSSPluginManager.CreateHead(&name);
                // A null from the factory is returned as null rather than wrapped, so callers must
                // check the result.
                return head == null ? null : new HeadWrapper(head);
            }
            finally
            {
                name.Destroy();
            }
        }

        public unsafe MultiplexerWrapper CreateMultiplexerTTL()
        {
            // Unlike CreateHead, this method and the other factories below wrap the returned
            // pointer without a null check.
            return new MultiplexerWrapper(PSSPluginManager.CreateMultiplexerTTL());
        }

        public unsafe SpectraFileIoAcsiiWrapper CreateSpectraFileIoAscii()
        {
            return new SpectraFileIoAcsiiWrapper(PSSPluginManager.CreateSpectraFileIo(SpectraFileFormat.Ascii));
        }

        public unsafe SpectraFileIoSpcWrapper CreateSpectraFileIoSpc()
        {
            return new SpectraFileIoSpcWrapper(PSSPluginManager.CreateSpectraFileIo(SpectraFileFormat.Spc));
        }

        public unsafe SpectraFileIoCpfWrapper CreateSpectraFileIoCpf()
        {
            return new SpectraFileIoCpfWrapper(PSSPluginManager.CreateSpectraFileIo(SpectraFileFormat.Cpf));
        }

        public unsafe PredictorWrapperSlQuanPredict CreatePredictorSlQuanPredict()
        {
            return new PredictorWrapperSlQuanPredict(PredictorBase.Create(PredictorModel.SlQuanPredict));
        }

        public unsafe PredictorWrapperLayerThickness CreatePredictorLayerThickness()
        {
            return new PredictorWrapperLayerThickness(PredictorBase.Create(PredictorModel.LayerThickness));
        }

        public unsafe PredictorWrapperSimcaQPredict CreatePredictorSimcaQ()
        {
            return new PredictorWrapperSimcaQPredict(PredictorBase.Create(PredictorModel.SimcaQ));
        }

        public unsafe PredictorWrapperOlupPredict CreatePredictorOlup()
        {
            return new PredictorWrapperOlupPredict(PredictorBase.Create(PredictorModel.Olup));
        }

        private static unsafe void delete(PSSPluginManagerSharedPtrContainer* manager)
        {
            // Destroy runs on the container before Delete frees its memory, the same order the
            // device wrappers use.
            manager->Destroy();
            PSSPluginManagerSharedPtrContainer.Delete(manager);
        }
    }
}
