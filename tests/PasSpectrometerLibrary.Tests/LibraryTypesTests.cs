using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using PasSpectrometerLibrarySpectrometerController;
using PasSpectrometerLibraryTypes;
using PSSPluginsWrappers;
using Xunit;

namespace PasSpectrometerLibrary.Tests
{
    public class LibraryTypesTests
    {
        [Fact]
        public void HeadNamesAndTypesConvertBothWaysAndAnUnknownNameGivesHB01()
        {
            // Every listed head must survive the round trip through its internal name.
            foreach (HeadName head in PasCollections.Heads)
            {
                Assert.Equal(head.HeadType, PasCollections.ConvertInternalNameToType(PasCollections.ConvertTypeToInternalName(head.HeadType)));
            }

            Assert.Equal(HeadType.HA03, PasCollections.ConvertInternalNameToType("HA03"));
            Assert.Equal("HCRX", PasCollections.ConvertTypeToInternalName(HeadType.HCRX));
            Assert.Equal("HA03", new HeadParameters(HeadType.HA03, 0, 1, 0, 1).HeadName);

            // Only the exact internal name is found; a long name, lower case and null all fall
            // back to HB01.
            Assert.Equal(HeadType.HB01, PasCollections.ConvertInternalNameToType("PSS-H-A03"));
            Assert.Equal(HeadType.HB01, PasCollections.ConvertInternalNameToType("ha03"));
            Assert.Equal(HeadType.HB01, PasCollections.ConvertInternalNameToType(null));
        }

        [Fact]
        public void OutputPatternsSetOneBitEachAndNoTwoOutputsShareIt()
        {
            // Item2 is 0, and Item1 and Item3 carry the output's single bit; the checks below use
            // Item3.
            Assert.Equal(Tuple.Create(4, 0, 4), PasCollections.ConvertDigitalOutputsPSSToInOutMaskPattern(PasCollections.DefaultDigitalOutputPSS));
            Assert.Equal(Tuple.Create(1024, 0, 1024), PasCollections.ConvertDigitalOutputsPSS2ToInOutMaskPattern(PasCollections.DefaultDigitalOutputPSS2));
            Assert.Equal(Tuple.Create(8, 0, 8), PasCollections.ConvertDigitalOutputsPSS2ToInOutMaskPattern(DigitalOutputPSS2.DigOut24V4));

            int[] pss = Enum.GetValues(typeof(DigitalOutputPSS)).Cast<DigitalOutputPSS>().Select(el => PasCollections.ConvertDigitalOutputsPSSToInOutMaskPattern(el).Item3).ToArray();
            int[] pss2 = Enum.GetValues(typeof(DigitalOutputPSS2)).Cast<DigitalOutputPSS2>().Select(el => PasCollections.ConvertDigitalOutputsPSS2ToInOutMaskPattern(el).Item3).ToArray();

            Assert.Equal(new[] { 1, 2, 4, 8 }, pss);
            // Taken together, the PSS2 outputs cover all 16 bits except 0x3F0 (bits 4 to 9).
            Assert.Equal(0xFFFF & ~0x3F0, pss2.Aggregate(0, (sum, el) => sum | el));
            Assert.All(pss2, el => Assert.Equal(1, Convert.ToString(el, 2).Count(c => c == '1')));
        }

        [Fact]
        public void NanometersAndMetersConvertByOneBillion()
        {
            // 500 nm is 5e-7 m; compared to 15 decimal places.
            Assert.Equal(5e-7, PasCollections.NmToM(500), 15);
            Assert.Equal(500, PasCollections.MToNm(5e-7), 9);
        }

        [Fact]
        public void ReferenceIsRequiredExceptForCountsPerSecondAndPercentOfMaximum()
        {
            Assert.True(MeasurementTypeSample.Transmission.IsReferenceRequired());
            Assert.True(MeasurementTypeSample.Reflectance.IsReferenceRequired());
            Assert.True(MeasurementTypeSample.Absorbance.IsReferenceRequired());
            Assert.True(MeasurementTypeSample.KubelkaMunk.IsReferenceRequired());
            Assert.False(MeasurementTypeSample.IntensityCountsPerSecond.IsReferenceRequired());
            Assert.False(MeasurementTypeSample.PercentOfMaximum.IsReferenceRequired());
        }

        [Fact]
        public void ModelReadersListCalibrationsMethodsAndOlupModelsAndRefuseSimcaQ()
        {
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                string model = Path.Combine(directory, "model.cpf");
                // The model is written inline, so the test needs no files beside the assembly.
                File.WriteAllText(model, "<Cpf><Series Name=\"Grain\"><Calibrations>" +
                    "<Calibration Name=\"Protein\" Method=\"Wheat\" Offset=\"1\" Slope=\"4\" WavelengthMin=\"1150\" WavelengthMax=\"1250\"/>" +
                    "<Calibration Name=\"Moisture\" Method=\"Barley\" Offset=\"0\" Slope=\"2\" WavelengthMin=\"1400\" WavelengthMax=\"1600\"/>" +
                    "</Calibrations></Series></Cpf>");
                string olup = Path.Combine(directory, "olup.xml");
                File.WriteAllText(olup, "<OlupModel Name=\"Fat\" Password=\"secret\" Offset=\"1\"><Component Slope=\"2\" WavelengthMin=\"1150\" WavelengthMax=\"1250\"/></OlupModel>");

                Assert.Equal(new[] { "Protein", "Moisture" }, SpectrometerController.GetCalibrations(model));
                Assert.Equal(new[] { "Wheat/Protein", "Barley/Moisture" }, SpectrometerController.GetSLQuanPredictorMethodInfo(model).Select(el => el.MethodName + "/" + el.CalibrationName));

                OlupModelInfo info = SpectrometerController.GetOlupModelInfo(olup, "secret");
                Assert.Equal("Fat", info.Name);
                Assert.Equal(1, info.Components);
                // A wrong password throws UnauthorizedAccessException and yields no info.
                Assert.Throws<UnauthorizedAccessException>(() => SpectrometerController.GetOlupModelInfo(olup, "guess"));

                // SimcaQ is refused with a LicenseException even though the file is readable.
                Assert.Throws<LicenseException>(() => SpectrometerController.GetSimcaQModels(model, "password", "oem password"));
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }
    }
}
