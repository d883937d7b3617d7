using System.ComponentModel.DataAnnotations;

namespace RalvoLix
{
    /// <summary>
    /// Application identifiers used for licensing. PioneerSystemTest shares ToolsLibraryTest's
    /// value, so the two cannot be told apart.
    /// </summary>
    internal static class ApplicationID
    {
        /// <summary>
        /// The application ID for the Spectrometer Library in the PasLabs branch
        /// </summary>
        public const string PasLabs = "YOUR-APPLICATION-ID-LABS";
        /// <summary>
        /// The application ID for the PSS-Tools in the test branch
        /// </summary>
        public const string ToolsLibraryTest = "YOUR-APPLICATION-ID-TOOLS-TEST";
        /// <summary>
        /// The application ID for the Pioneer System in the test branch
        /// </summary>
        public const string PioneerSystemTest = ToolsLibraryTest;
        /// <summary>
        /// The application ID for the Spectrometer Toolbox
        /// </summary>
        public const string Toolbox = "YOUR-APPLICATION-ID-TOOLBOX";
        /// <summary>
        /// The application ID for the Spectrometer Manufacturing Toolbox
        /// </summary>
        public const string ToolboxManufacturing = "YOUR-APPLICATION-ID-TOOLBOX-MANUFACTURING";
    }
}
