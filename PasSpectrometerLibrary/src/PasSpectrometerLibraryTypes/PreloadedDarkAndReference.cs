/*
 * Records dark and reference spectra that are already loaded, by file path and ID, together with
 * the integration time they share. The derived class adds a second dark meant for the reference,
 * with its own path and ID, and a separate integration time for the reference. Both types are
 * built only inside the assembly, and their values are set only by their constructors.
 */
using System;

namespace PasSpectrometerLibraryTypes
{
    public class PreloadedDarkAndReference
    {
        public Guid DarkID { get; private set; }
        public Guid ReferenceID { get; private set; }
        public string DarkPath { get; private set; }
        public string ReferencePath { get; private set; }
        public double IntegrationTime { get; private set; }

        internal PreloadedDarkAndReference(string darkPath, string referencePath, Guid darkID, Guid referenceID, double integrationTime)
        {
            DarkPath = darkPath;
            ReferencePath = referencePath;
            DarkID = darkID;
            ReferenceID = referenceID;
            IntegrationTime = integrationTime;
        }
    }

    public class PreloadedDarkAndReferenceVariousIntegrationTime : PreloadedDarkAndReference
    {
        public Guid DarkForReferenceID { get; private set; }
        public string DarkForReferencePath { get; private set; }
        public double IntegrationTimeForReference { get; private set; }

        /// <summary>
        /// Passes the shared fields to the base constructor, then sets the three reference-specific
        /// ones.
        /// </summary>
        internal PreloadedDarkAndReferenceVariousIntegrationTime(string darkPath, string referencePath, string darkForReferencePath, Guid darkID, Guid referenceID, Guid darkForReferenceID, double integrationTime, double integrationTimeForReference)
            : base(darkPath,referencePath,darkID,referenceID,integrationTime)
        {
            DarkForReferencePath = darkForReferencePath;
            DarkForReferenceID = darkForReferenceID;
            IntegrationTimeForReference = integrationTimeForReference;
        }
    }
}
