using PSSPluginsWrappers;
using Xunit;

namespace PasSpectrometerLibrary.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void EmptyWrapperReportsNanometers()
        {
            Assert.Equal(XUnit.Nanometers, new PSSSpectrumWrapper().XUnit);
        }
    }
}
