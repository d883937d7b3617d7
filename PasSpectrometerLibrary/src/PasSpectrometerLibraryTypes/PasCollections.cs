/*
 * Provides the library's fixed lookup tables and conversions: the known heads, every value of
 * SpectrometerPluginType, the bit patterns for each output of the two digital-output enums, and
 * nanometre-to-metre scaling. All tables are static read-only fields, built once when the class is
 * first used. They are exposed either as read-only collections or through conversion methods. The
 * name conversions search Heads by internal name or by type, and HeadParameters also uses Heads to
 * resolve its name.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using PSSPluginsWrappers;

namespace PasSpectrometerLibraryTypes
{
    public static class PasCollections
    {
        /// <summary>
        /// Entry order matters for the name lookups, which return the first match.
        /// </summary>
        private static readonly ReadOnlyCollection<HeadName> m_headTypes = new ReadOnlyCollection<HeadName>(
            new List<HeadName>
            {
                new HeadName(HeadType.None,"None","None",HeadName.ReferenceType.External),
                new HeadName(HeadType.HA03,"PSS-H-A03","HA03",HeadName.ReferenceType.Internal),
                new HeadName(HeadType.HB01,"PSS-H-B01","HB01",HeadName.ReferenceType.Internal),
                new HeadName(HeadType.HCRX,"PSS-H-CRX","HCRX",HeadName.ReferenceType.Internal)
            });

        /// <summary>
        /// Enum.GetValues returns the values in ascending order of their underlying numbers,
        /// compared as unsigned, so the collection keeps that order.
        /// </summary>
        private static readonly ReadOnlyCollection<SpectrometerPluginType> m_spectrometerPluginTypes = new ReadOnlyCollection<SpectrometerPluginType>(new List<SpectrometerPluginType>(((SpectrometerPluginType[])System.Enum.GetValues(typeof(SpectrometerPluginType)))));
        
        /// <summary>
        /// Going by the conversion method names, each tuple is read as in pattern, out pattern and
        /// mask. Every output sets a single bit in both the in pattern and the mask and leaves the
        /// out pattern at zero, e.g. DigOut3 is 4, which is bit 2.
        /// </summary>
        private static readonly Dictionary<DigitalOutputPSS, System.Tuple<int, int, int>> m_headPatternsPSS =
            new Dictionary<DigitalOutputPSS, System.Tuple<int, int, int>>
                {
                    {
                        DigitalOutputPSS.DigOut1, new System.Tuple<int, int, int>(1, 0, 1)
                    },
                    {
                        DigitalOutputPSS.DigOut2, new System.Tuple<int, int, int>(2, 0, 2)
                    },
                    {
                        DigitalOutputPSS.DigOut3, new System.Tuple<int, int, int>(4, 0, 4)
                    },
                    {
                        DigitalOutputPSS.DigOut4, new System.Tuple<int, int, int>(8, 0, 8)
                    }
                };

        /// <summary>
        /// The six plain outputs use bits 10 to 15 (DigOut1 is 1024, DigOut6 is 32768) and the four
        /// 24V outputs use bits 0 to 3, so no two entries share a bit.
        /// </summary>
        private static readonly Dictionary<DigitalOutputPSS2, System.Tuple<int, int, int>> m_headPatternsPSS2 =
            new Dictionary<DigitalOutputPSS2, System.Tuple<int, int, int>>
                {
                    {
                        DigitalOutputPSS2.DigOut1,
                        new System.Tuple<int, int, int>(
                            1024, 0,
                            1024)
                    },
                    {
                        DigitalOutputPSS2.DigOut2,
                        new System.Tuple<int, int, int>(
                            2048, 0,
                            2048)
                    },
                    {
                        DigitalOutputPSS2.DigOut3,
                        new System.Tuple<int, int, int>(
                            4096, 0,
                            4096)
                    },
                    {
                        DigitalOutputPSS2.DigOut4,
                        new System.Tuple<int, int, int>(
                            8192, 0,
                            8192)
                    },
                    {
                        DigitalOutputPSS2.DigOut5,
                        new System.Tuple<int, int, int>(
                            16384, 0,
                            16384)
                    },
                    {
                        DigitalOutputPSS2.DigOut6,
                        new System.Tuple<int, int, int>(
                            32768, 0,
                            32768)
                    },
                    {
                        DigitalOutputPSS2.DigOut24V1,
                        new System.Tuple<int, int, int>(
                            1, 0,
                            1)
                    },
                    {
                        DigitalOutputPSS2.DigOut24V2,
                        new System.Tuple<int, int, int>(
                            2, 0,
                            2)
                    },
                    {
                        DigitalOutputPSS2.DigOut24V3,
                        new System.Tuple<int, int, int>(
                            4, 0,
                            4)
                    },
                    {
                        DigitalOutputPSS2.DigOut24V4,
                        new System.Tuple<int, int, int>(
                            8, 0,
                            8)
                    }
                };

        public static ReadOnlyCollection<HeadName> Heads
        {
            get
            {
                return m_headTypes;
            }
        }
        public static ReadOnlyCollection<SpectrometerPluginType> SpectrometerPluginTypes
        {   
            get 
            { 
                return m_spectrometerPluginTypes;
            }
        }

        private static double m_nanometerInMeter = 1000000000;
        public const DigitalOutputPSS DefaultDigitalOutputPSS = DigitalOutputPSS.DigOut3;
        public const DigitalOutputPSS2 DefaultDigitalOutputPSS2 = DigitalOutputPSS2.DigOut1;

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a value with no entry, such as an
        /// integer cast to the enum.
        /// </summary>
        public static System.Tuple<int, int, int> ConvertDigitalOutputsPSSToInOutMaskPattern(DigitalOutputPSS digitalOutput)
        {
            return m_headPatternsPSS[digitalOutput];
        }

        public static System.Tuple<int, int, int> ConvertDigitalOutputsPSS2ToInOutMaskPattern(DigitalOutputPSS2 digitalOutput)
        {
            return m_headPatternsPSS2[digitalOutput];
        }

        /// <summary>
        /// An unmatched name, including null, falls back to HB01 rather than None; matching is
        /// ordinal and therefore case-sensitive.
        /// </summary>
        public static HeadType ConvertInternalNameToType(string internalName)
        {
            var pair = new List<HeadName>(Heads).FirstOrDefault((el) => string.CompareOrdinal(internalName, el.InternalName) == 0);
            if (pair == null)
            {
                return HeadType.HB01;
            }

            return pair.HeadType;
        }
        /// <summary>
        /// Returns null for a type with no entry in Heads.
        /// </summary>
        public static string ConvertTypeToInternalName(HeadType type)
        {
            var pair = new List<HeadName>(Heads).FirstOrDefault((el) => type == el.HeadType);
            if (pair == null)
            {
                return null;
            }

            return pair.InternalName;
        }

        /// <summary>
        /// Divides by 1e9, e.g. 500 nm gives 5e-7 m; MToNm below is the inverse.
        /// </summary>
        public static double NmToM(double nm)
        {
            return nm/m_nanometerInMeter;
        }
        public static double MToNm(double m)
        {
            return m*m_nanometerInMeter;
        }
    }
}
