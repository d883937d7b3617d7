/*
 * Describes one head type by its official name, its internal name and the reference type it
 * prefers. Instances are built only inside the assembly through the internal constructor, their
 * properties are set only there, and PasCollections holds the fixed set.
 */
namespace PasSpectrometerLibraryTypes
{
    public sealed class HeadName
    {
        internal HeadName(HeadType type, string officialName, string internalName, ReferenceType referenceType)
        {
            HeadType = type;
            OfficialName            = officialName;
            InternalName            = internalName;
            PreferableReferenceType = referenceType;
        }

        public enum ReferenceType
        {
            Internal = 0,
            External = 1
        }

        public  HeadType     HeadType                 { get; private set; }
        public  string       OfficialName             { get; private set; }
        public string       InternalName             { get; private set; }
        public  ReferenceType PreferableReferenceType { get; private set; }

        private HeadName() { }
    }
}
