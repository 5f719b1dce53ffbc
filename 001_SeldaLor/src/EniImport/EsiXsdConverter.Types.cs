/*
 * Translates between the XSD-generated ESI classes and the engine's internal ESI model, using
 * static helpers on a partial converter class that keep no state of their own. The PDO pair is the
 * main pipeline. ConvertPdoToXsd and ConvertXsdToPdo mirror each other: they map a PDO's name
 * text, exclude list and each entry, and entries in turn map their swap-data enum. Optional values
 * travel as a value plus a Specified flag on the generated side and as nullable properties on the
 * internal side. FMMU and sync manager types round trip through localized display strings; version
 * checks, swap data and profile numbers go through explicit switches or helper name lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;
using EcEniEngine.Xml.Esi;
using Xsd = EcEniEngine.Xsd;
using Xml = EcEniEngine.Xml;

namespace EniImport
{
    /// <summary>
    /// Class provides mapping methods between xml generated classes and internal enums and structures.
    /// </summary>
    internal partial class EsiXsdConverter
    {
        #region Mailbox
        /// <summary>
        /// Maps each generated AoE init command transition to the internal transition of the same
        /// name, keeping input order and duplicates. A value outside the six cases is skipped, so
        /// the result can be shorter than the input. A null array throws when the foreach starts.
        /// </summary>
        private static List<EcEsiTransitionType> ConvertMailboxTransitions(Xsd.Generated.DeviceTypeMailboxAoEInitCmdTransition[] transitions)
        {
            List<EcEsiTransitionType> ret = new List<EcEsiTransitionType>();
            foreach (Xsd.Generated.DeviceTypeMailboxAoEInitCmdTransition t in transitions)
            {
                switch (t)
                {
                    case Xsd.Generated.DeviceTypeMailboxAoEInitCmdTransition.IP:
                        ret.Add(EcEsiTransitionType.IP);
                        break;
                    case Xsd.Generated.DeviceTypeMailboxAoEInitCmdTransition.PS:
                        ret.Add(EcEsiTransitionType.PS);
                        break;
                    case Xsd.Generated.DeviceTypeMailboxAoEInitCmdTransition.SO:
                        ret.Add(EcEsiTransitionType.SO);
                        break;
                    case Xsd.Generated.DeviceTypeMailboxAoEInitCmdTransition.SP:
                        ret.Add(EcEsiTransitionType.SP);
                        break;
                    case Xsd.Generated.DeviceTypeMailboxAoEInitCmdTransition.OP:
                        ret.Add(EcEsiTransitionType.OP);
                        break;
                    case Xsd.Generated.DeviceTypeMailboxAoEInitCmdTransition.OS:
                        ret.Add(EcEsiTransitionType.OS);
                        break;
                }
            }
            return ret;
        }
        #endregion

        #region OD

        #region Complex Type (Struct)
        /// <summary>
        /// Builds the XSD data type from an internal OD type. Name, bit size and properties are
        /// always copied. Then three independent type tests add array dimensions, enum constants or
        /// struct sub items to Items. If more than one test matched, the later block would
        /// overwrite BaseType and Items. Convert.ToInt32 throws rather than wraps when BitSize does
        /// not fit in an int.
        /// </summary>
        private static Xsd.Generated.DataTypeType ConvertOdDataType(EcInfoOdDataType item)
        {
            Xsd.Generated.DataTypeType xmlLoadedElement = new Xsd.Generated.DataTypeType()
            {
                BitSize = Convert.ToInt32(item.BitSize),
                Name = item.Name,
                Properties = PropertiesToXsd(item.Properties)
            };

            // Array types: each dimension becomes one ArrayInfoType, with Elements and LBound
            // written as decimal strings, for example 8 elements from bound 1 give "8" and "1".
            EcInfoOdDataTypeArray aItem = item as EcInfoOdDataTypeArray;
            if (aItem != null)
            {
                xmlLoadedElement.BaseType = aItem.BaseTypeName;
                List<object> itemAry = new List<object>();
                foreach (var d in aItem.Dim)
                {
                    var xmlItem = new Xsd.Generated.ArrayInfoType()
                    {
                        Elements = d.Elements.ToString(),
                        LBound = d.LBound.ToString()
                    };
                    itemAry.Add(xmlItem);
                }

                xmlLoadedElement.Items = itemAry.ToArray();
            }

            // Enum types: each constant keeps its multilingual text through ConvertTextToNames and
            // writes its numeric value as a decimal string.
            EcInfoOdDataTypeEnum eItem = item as EcInfoOdDataTypeEnum;
            if (eItem != null)
            {
                xmlLoadedElement.BaseType = eItem.BaseTypeName;
                List<object> itemAry = new List<object>();
                foreach (var e in eItem.Constants)
                {
                    var xmlItem = new Xsd.Generated.EnumInfoType()
                    {
                        Text = ConvertTextToNames(e.Text),
                        Enum = e.Enum.ToString()
                    };
                    itemAry.Add(xmlItem);
                }

                xmlLoadedElement.Items = itemAry.ToArray();
            }

            // Struct types: only the values of SubItems are used, in the collection's enumeration
            // order, and the keys are ignored. A null SubIndex leaves the attribute null;
            // otherwise it is written in decimal, for example 3 gives "3".
            EcInfoOdDataTypeComplex cItem = item as EcInfoOdDataTypeComplex;
            if (cItem != null)
            {
                List<object> itemAry = new List<object>();
                foreach (var e in cItem.SubItems)
                {
                    var xmlItem = new Xsd.Generated.SubItemType()
                    {
                        SubIdx = e.Value.SubIndex == null ? null : ((uint)e.Value.SubIndex).ToString(),
                        Name = e.Value.Name,
                        Type = e.Value.TypeName,
                        BitSize = (int)e.Value.BitSize,
                        BitOffs = (int)e.Value.BitOffs, 
                        Flags = EsiXsdConverter.WriteSubItemTypeFlags(e.Value.Flags),
                    };
                    itemAry.Add(xmlItem);
                }

                xmlLoadedElement.Items = itemAry.ToArray();
            }

            return xmlLoadedElement;
        }

        /// <summary>
        /// Builds internal multilingual text from XML name elements by setting each value under its
        /// LcId string. Both null and an empty array give null, so an empty name list does not
        /// round trip as an empty array.
        /// </summary>
        private static EcEsiText ConvertNamesToText(EcEniEngine.Xsd.Generated.NameType[] name)
        {
            if (name == null || name.Length == 0)
                return null;

            EcEsiText t = new EcEsiText();
            foreach (EcEniEngine.Xsd.Generated.NameType n in name)
            {
                t.Set(n.Value, n.LcId);
            }
            return t;
        }

        /// <summary>
        /// Reverse of ConvertNamesToText: one NameType per language, with the language id turned
        /// into a string. Null gives null, while text with no languages gives an empty array rather
        /// than null.
        /// </summary>
        internal static EcEniEngine.Xsd.Generated.NameType[] ConvertTextToNames(EcEsiText allNames)
        {
            if (allNames == null)
                return null;

            List<EcEniEngine.Xsd.Generated.NameType> ret = new List<EcEniEngine.Xsd.Generated.NameType>();
            foreach (var n in allNames.Languages)
            {
                var nameType = new EcEniEngine.Xsd.Generated.NameType()
                {
                    LcId = n.LcId.ToString(),
                    Value = n.Text
                };
                ret.Add(nameType);
            }
            return ret.ToArray();
        }
        #endregion

        #region DataTypeFlags
        /// <summary>
        /// Returns the same array instance when the object is a byte array, without copying it. Any
        /// other object, including null, gives null.
        /// </summary>
        private static byte[] AsByteArray(object flags)
        {
            if (flags is byte[])
            {
                return (byte[])flags;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #endregion

        #region Version

        /// <summary>
        /// Maps the generated revision check code to the internal check type. The six comparison
        /// codes map one to one, and every other value, NONE included, becomes None.
        /// </summary>
        internal static EcEsiVersionCheckType ToVersionCheckType(Xsd.Generated.DeviceTypeTypeCheckRevisionNo val)
        {
            switch (val)
            {
                case Xsd.Generated.DeviceTypeTypeCheckRevisionNo.EQ:
                    return EcEsiVersionCheckType.Equal;
                case Xsd.Generated.DeviceTypeTypeCheckRevisionNo.HW_EQ:
                    return EcEsiVersionCheckType.HighWordEqual;
                case Xsd.Generated.DeviceTypeTypeCheckRevisionNo.LW_EQ:
                    return EcEsiVersionCheckType.LowWordEqual;
                case Xsd.Generated.DeviceTypeTypeCheckRevisionNo.EQ_OR_G:
                    return EcEsiVersionCheckType.EqualOrGreater;
                case Xsd.Generated.DeviceTypeTypeCheckRevisionNo.LW_EQ_OR_G:
                    return EcEsiVersionCheckType.LowWordEqualOrGreater;
                case Xsd.Generated.DeviceTypeTypeCheckRevisionNo.HW_EQ_OR_G:
                    return EcEsiVersionCheckType.HighWordEqualOrGreater;
                default:
                    return EcEsiVersionCheckType.None;
            }
        }

        /// <summary>
        /// Inverse of ToVersionCheckType, so the six comparison kinds round trip unchanged. None
        /// and any unlisted value become NONE.
        /// </summary>
        internal static Xsd.Generated.DeviceTypeTypeCheckRevisionNo ToRevisionNo(EcEsiVersionCheckType val)
        {
            switch (val)
            {
                case EcEsiVersionCheckType.Equal:
                    return Xsd.Generated.DeviceTypeTypeCheckRevisionNo.EQ;
                case EcEsiVersionCheckType.HighWordEqual:
                    return Xsd.Generated.DeviceTypeTypeCheckRevisionNo.HW_EQ;
                case EcEsiVersionCheckType.LowWordEqual:
                    return Xsd.Generated.DeviceTypeTypeCheckRevisionNo.LW_EQ;
                case EcEsiVersionCheckType.EqualOrGreater:
                    return Xsd.Generated.DeviceTypeTypeCheckRevisionNo.EQ_OR_G;
                case EcEsiVersionCheckType.LowWordEqualOrGreater:
                    return Xsd.Generated.DeviceTypeTypeCheckRevisionNo.LW_EQ_OR_G;
                case EcEsiVersionCheckType.HighWordEqualOrGreater:
                    return Xsd.Generated.DeviceTypeTypeCheckRevisionNo.HW_EQ_OR_G;
                default:
                    return Xsd.Generated.DeviceTypeTypeCheckRevisionNo.NONE;
            }
        }
        #endregion

        #region FMMU
        #region Fmmu
        /// <summary>
        /// Returns the localized display name of an FMMU type. Unknown and any other unlisted value
        /// get the localized "none" text. ParseFmmuType reads these names back, so both must use
        /// the same localization.
        /// </summary>
        internal static string FmmuTypeToName(EcEsiFmmuType t)
        {
            switch (t)
            {
                case EcEsiFmmuType.Out:
                    return Localization.Messages.DeviceTypeOutputs();
                case EcEsiFmmuType.In:
                    return Localization.Messages.DeviceTypeInputs();
                case EcEsiFmmuType.MBoxState:
                    return Localization.Messages.DeviceFmmuTypeMBoxState();
                default:
                    return Localization.Messages.DeviceTypeNone();
            }
        }

        /// <summary>
        /// Reverses FmmuTypeToName by ordinal string equality with the current localized texts, so
        /// the match is case-sensitive and depends on the active language. Null, the "none" text
        /// and any other string give Unknown. The Outputs and Inputs texts are shared with sync
        /// manager names, but only the FMMU meaning applies here.
        /// </summary>
        private static EcEsiFmmuType ParseFmmuType(string s)
        {
            if (s == Localization.Messages.DeviceTypeOutputs())
                return EcEsiFmmuType.Out;
            else if (s == Localization.Messages.DeviceTypeInputs())
                return EcEsiFmmuType.In;
            else if (s == Localization.Messages.DeviceFmmuTypeMBoxState())
                return EcEsiFmmuType.MBoxState;
            else
                return EcEsiFmmuType.Unknown;
        }
        #endregion  
        #endregion

        #region SyncManager
        #region SyncManager Channels
        /// <summary>
        /// Returns the localized display name of a sync manager type. Out and In reuse the same
        /// Outputs and Inputs texts as FMMU types, and unlisted values get the "none" text.
        /// </summary>
        internal static string SyncManagerTypeToName(EcEsiSyncManagerType t)
        {
            switch (t)
            {
                case EcEsiSyncManagerType.MBoxOut:
                    return Localization.Messages.DeviceSyncManagerTypeMBoxOut();
                case EcEsiSyncManagerType.MBoxIn:
                    return Localization.Messages.DeviceSyncManagerTypeMBoxIn();
                case EcEsiSyncManagerType.Out:
                    return Localization.Messages.DeviceTypeOutputs();
                case EcEsiSyncManagerType.In:
                    return Localization.Messages.DeviceTypeInputs();
                default:
                    return Localization.Messages.DeviceTypeNone();
            }
        }

        /// <summary>
        /// Reverses SyncManagerTypeToName by exact, case-sensitive comparison with the current
        /// localized texts. Anything unmatched, including null, gives Unknown.
        /// </summary>
        private static EcEsiSyncManagerType ParseSyncManagerType(string s)
        {
            if (s == Localization.Messages.DeviceSyncManagerTypeMBoxOut())
                return EcEsiSyncManagerType.MBoxOut;
            else if (s == Localization.Messages.DeviceSyncManagerTypeMBoxIn())
                return EcEsiSyncManagerType.MBoxIn;
            else if (s == Localization.Messages.DeviceTypeOutputs())
                return EcEsiSyncManagerType.Out;
            else if (s == Localization.Messages.DeviceTypeInputs())
                return EcEsiSyncManagerType.In;
            else
                return EcEsiSyncManagerType.Unknown;
        }

        #endregion
        #endregion

        #region Pdo
        #region Pdo

        /// <summary>
        /// Builds the generated PDO element from an internal PDO. Each nullable property becomes a
        /// Specified flag that is true only when the value is present. The paired value gets a
        /// false or 0 placeholder when it is absent. PdoEntries must not be null, because Select
        /// throws on a null source.
        /// </summary>
        private static Xsd.Generated.PdoType ConvertPdoToXsd(EcEsiInfoPdo item)
        {
            // Optional attributes follow one pattern. For example, Sm null gives SmSpecified false
            // and Sm 0, while Sm 2 gives true and 2.
            Xsd.Generated.PdoType xmlLoadedElement = new Xsd.Generated.PdoType()
            {
                Name = EsiXsdConverter.ConvertTextToNames(item.Name),
                FixedSpecified = item.Fixed != null,
                Fixed = item.Fixed == null ? false : (bool)item.Fixed,
                MandatorySpecified = item.Mandatory != null,
                Mandatory = item.Mandatory == null ? false : (bool)item.Mandatory,
                VirtualSpecified = item.Virtual != null,
                Virtual = item.Virtual == null ? false : (bool)item.Virtual,
                SmSpecified = item.Sm != null,
                Sm = item.Sm == null ? 0 : (int)item.Sm,
                SuSpecified = item.Su != null, 
                Su = item.Su == null ? 0 : (int)item.Su,
                Index = new Xsd.Generated.PdoTypeIndex()
                    {
                        Value = EcXmlUtility.ToHexDec(item.Index),
                        DependOnSlot = item.DependOnSlot,
                        DependOnSlotGroup = item.DependOnSlotGroup
                    },
                Entry = item.PdoEntries.Select(ConvertPdoEntryToXsd).ToArray(),
                OverwrittenByModule = item.OverwrittenByModule,
                SRA_Parameter = item.SraParameter == null ? false : (bool)item.SraParameter,
                SRA_ParameterSpecified = item.SraParameter != null,
                SafetyPdoType = item.SafetyPdoType != EcEniEngine.Xml.Esi.EcEsiSafetyPdoType.None ? EcEniEngine.Xml.Esi.EcEsiSafetyPdoTypeHelper.GetName(item.SafetyPdoType) : null,
                SafetyConnNumber = item.SafetyConnNumber == null ? 0 : (int)item.SafetyConnNumber,
                SafetyConnNumberSpecified = item.SafetyConnNumber != null,
                Exclude = EsiXsdConverter.ConvertExcludesToXsd(item.Exclude),
                OSFac = item.OsFac == null ? 0 : (int)item.OsFac,
                OSFacSpecified = item.OsFac != null,
                ExcludedSm = item.ExcludedSm == null ? null : item.ExcludedSm.Select(e => (int)e).ToArray(),
                OSIndexInc = item.OsIndexInc == null ? 0 : (int)item.OsIndexInc,
                OSIndexIncSpecified = item.OsIndexInc != null,
            };
            return xmlLoadedElement;
        }

        /// <summary>
        /// Map a list of ESI PDO exclude items to an xml list.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private static Xsd.Generated.PdoTypeExclude[] ConvertExcludesToXsd(List<EcEsiInfoPdoExclude> p)
        {
            if (p == null)
                return null;

            List<EcEniEngine.Xsd.Generated.PdoTypeExclude> allExcludes = new List<EcEniEngine.Xsd.Generated.PdoTypeExclude>();
            foreach (EcEsiInfoPdoExclude item in p)
            {
                EcEniEngine.Xsd.Generated.PdoTypeExclude xmlExcl = new EcEniEngine.Xsd.Generated.PdoTypeExclude()
                {
                    DependOnSlot = item.DependOnSlot,
                    DependOnSlotGroup = item.DependOnSlotGroup,
                    Value = EcXmlUtility.ToHexDec(item.Index)
                };
                allExcludes.Add(xmlExcl);
            }
            return allExcludes.ToArray();
        }

        /// <summary>
        /// Map an xml list of ESI PDO exclude items to a list.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private static List<EcEsiInfoPdoExclude> ConvertExcludesFromXsd(EcEniEngine.Xsd.Generated.PdoTypeExclude[] p)
        {
            if (p == null)
                return new List<EcEsiInfoPdoExclude>();

            List<EcEsiInfoPdoExclude> allExcludes = new List<EcEsiInfoPdoExclude>();
            foreach (EcEniEngine.Xsd.Generated.PdoTypeExclude item in p)
            {
                EcEsiInfoPdoExclude map = new EcEsiInfoPdoExclude()
                {
                    DependOnSlot = item.DependOnSlot,
                    DependOnSlotGroup = item.DependOnSlotGroup,
                    Index = EcEniEngine.EcXmlUtility.ParseHexUInt32(item.Value)
                };
                allExcludes.Add(map);
            }
            return allExcludes;
        }

        /// <summary>
        /// Maps the ESI entry type to the EcEniEngine.Xsd.Generated.PdoTypeEntry type.
        /// </summary>
        /// <param name="esiEntry">The entry to map to EcEniEngine.Xsd.Generated.PdoTypeEntry.</param>
        /// <returns>Returns the EcEniEngine.Xsd.Generated.PdoTypeEntry type.</returns>
        private static Xsd.Generated.PdoTypeEntry ConvertPdoEntryToXsd(EcEsiInfoPdoEntry esiEntry)
        {
            EcEniEngine.Xsd.Generated.PdoTypeEntry xmlLoaded = new EcEniEngine.Xsd.Generated.PdoTypeEntry()
                {
                    FixedSpecified = esiEntry.Fixed != null,
                    Fixed = esiEntry.Fixed == null ? false : (bool)esiEntry.Fixed,
                    Name = EsiXsdConverter.ConvertTextToNames(esiEntry.Name),
                    Index = new Xsd.Generated.EntryTypeIndex()
                        {
                            Value = EcXmlUtility.ToHexDec(esiEntry.Index),
                            DependOnSlot = esiEntry.DependOnSlot,
                            DependOnSlotGroup = esiEntry.DependOnSlotGroup
                        },
                    SubIndex = (esiEntry.Subindex == null) ? null : ((uint)esiEntry.Subindex).ToString(),
                    BitLen = (int)esiEntry.BitLen,
                    Comment = esiEntry.Comment
                };

            // The DataType element is created only for a non-empty data type name, so DScale and
            // SwapData are dropped whenever Datatype is null or empty.
            if(!String.IsNullOrEmpty(esiEntry.Datatype))
                xmlLoaded.DataType = new Xsd.Generated.EntryTypeDataType()
                {
                    Value = esiEntry.Datatype,
                    DScaleSpecified = (esiEntry.DScale != null),
                    DScale = ElementConverter<Xsd.Generated.EntryTypeDataTypeDScale>.ParseXmlName(esiEntry.DScale),
                    SwapDataSpecified = ((int)esiEntry.SwapData != 0),
                    SwapData = EsiXsdConverter.ToSwapDataTypeXsd(esiEntry.SwapData)
                };
            return xmlLoaded;
        }

        /// <summary>
        /// Maps EcEniEngine.Xml.Esi.EcEsiPdoEntrySwapDataType to EcEniEngine.Xsd.Generated.EntryTypeDataTypeSwapData.
        /// </summary>
        /// <param name="eniDt">Value to be mapped to EcEniEngine.Xsd.Generated.EntryTypeDataTypeSwapData.</param>
        /// <returns>Returns EcEniEngine.Xsd.Generated.EntryTypeDataTypeSwapData.</returns>
        private static EcEniEngine.Xsd.Generated.EntryTypeDataTypeSwapData ToSwapDataTypeXsd(EcEniEngine.Xml.Esi.EcEsiPdoEntrySwapDataType eniDt)
        {
            switch (eniDt)
            {
                case EcEsiPdoEntrySwapDataType.Byte:
                    return Xsd.Generated.EntryTypeDataTypeSwapData.Byte;
                case EcEsiPdoEntrySwapDataType.Word:
                    return Xsd.Generated.EntryTypeDataTypeSwapData.Word;
                case EcEsiPdoEntrySwapDataType.Dword:
                    return Xsd.Generated.EntryTypeDataTypeSwapData.DWord;
                default:
                    return Xsd.Generated.EntryTypeDataTypeSwapData.Byte;
            }
        }

        /// <summary>
        /// Takes an xml loaded PDO and converts to an EcEniEngine.Xml.Esi.EcEsiInfoPdo. The type is set from
        /// the source parameter.
        /// </summary>
        /// <param name="xmlLoadedPdo">The PDO loaded from XML.</param>
        /// <param name="source">Identifies the source of the PDO. The value is written into the EcEniEngine.Xml.Esi.EcEsiInfoPdo.Source property.</param>
        /// <returns>Returns an EcEniEngine.Xml.Esi.EcEsiInfoPdo.</returns>
        private static EcEsiInfoPdo ConvertXsdToPdo(Xsd.Generated.PdoType xmlLoadedPdo, EcEsiPdoType source)
        {
            EcEsiInfoPdo ret = new EcEsiInfoPdo(source)
            {
                Name = EsiXsdConverter.ConvertNamesToText(xmlLoadedPdo.Name),
                Fixed = (xmlLoadedPdo.FixedSpecified) ? xmlLoadedPdo.Fixed : (bool?)null,
                Mandatory = (xmlLoadedPdo.MandatorySpecified) ? xmlLoadedPdo.Mandatory : (bool?)null,
                Virtual = (xmlLoadedPdo.VirtualSpecified) ? xmlLoadedPdo.Virtual : (bool?)null,
                Sm = (xmlLoadedPdo.SmSpecified) ? (uint?)xmlLoadedPdo.Sm : (uint?)null,
                Su = (xmlLoadedPdo.SuSpecified) ? (uint?)xmlLoadedPdo.Su : (uint?)null,
                Index = (uint)((xmlLoadedPdo.Index == null) ? 0 : EcXmlUtility.ParseHexUInt32(xmlLoadedPdo.Index.Value)),
                DependOnSlot = (xmlLoadedPdo.Index == null) ? false : xmlLoadedPdo.Index.DependOnSlot,
                DependOnSlotGroup = (xmlLoadedPdo.Index == null) ? false : xmlLoadedPdo.Index.DependOnSlotGroup,
                OverwrittenByModule = xmlLoadedPdo.OverwrittenByModule,
                SraParameter = xmlLoadedPdo.SRA_ParameterSpecified ? xmlLoadedPdo.SRA_Parameter : (bool?)null,
                SafetyPdoType = EcEniEngine.Xml.Esi.EcEsiSafetyPdoTypeHelper.Parse(EcEniEngine.Xml.Esi.EcEsiSafetyPdoType.None, xmlLoadedPdo.SafetyPdoType),
                SafetyConnNumber = xmlLoadedPdo.SafetyConnNumberSpecified ? xmlLoadedPdo.SafetyConnNumber : (int?)null,
                Exclude = ConvertExcludesFromXsd(xmlLoadedPdo.Exclude),
                OsFac = xmlLoadedPdo.OSFacSpecified ? xmlLoadedPdo.OSFac : (int?)null,
                ExcludedSm = (xmlLoadedPdo.ExcludedSm == null) ? new List<uint>() : xmlLoadedPdo.ExcludedSm.Select(e => (uint)e).ToList(),
                OsIndexInc = xmlLoadedPdo.OSIndexIncSpecified ? xmlLoadedPdo.OSIndexInc : (int?)null,
            };
            // When the XML has no entries, PdoEntries keeps whatever the constructor gave it
            // rather than being set to an empty list.
            if (xmlLoadedPdo.Entry != null)
                ret.PdoEntries = xmlLoadedPdo.Entry.Select(EsiXsdConverter.ConvertPdoEntryFromXsd).ToList();

            return ret;
        }

        /// <summary>
        /// Takes XML loaded PDO entry (note some attributes may be null) and converts to an EcEniEngine.Xml.Esi.EcEsiInfoPdoEntry class. 
        /// </summary>
        /// <param name="xmlPdoEntry">The XML loaded PDO entry</param>
        /// <returns>Returns an EcEniEngine.Xml.Esi.EcEsiInfoPdoEntry class.</returns>
        private static EcEsiInfoPdoEntry ConvertPdoEntryFromXsd(Xsd.Generated.PdoTypeEntry xmlPdoEntry)
        {
            EcEsiInfoPdoEntry ret = new EcEsiInfoPdoEntry()
            {
                Fixed = (xmlPdoEntry.FixedSpecified) ? xmlPdoEntry.Fixed : (bool?)null,
                Name = EsiXsdConverter.ConvertNamesToText(xmlPdoEntry.Name),
                Index = (uint)((xmlPdoEntry.Index == null) ? 0 : EcXmlUtility.ParseHexUInt32(xmlPdoEntry.Index.Value)),
                DependOnSlot = (xmlPdoEntry.Index == null) ? false : xmlPdoEntry.Index.DependOnSlot,
                DependOnSlotGroup = (xmlPdoEntry.Index == null) ? false : xmlPdoEntry.Index.DependOnSlotGroup,
                Subindex = (xmlPdoEntry.SubIndex == null) ? (uint?)null : EcXmlUtility.ParseHexUInt32(xmlPdoEntry.SubIndex),
                BitLen = (uint)xmlPdoEntry.BitLen,
                Datatype = (xmlPdoEntry.DataType == null) ? null : xmlPdoEntry.DataType.Value,
                DScale = (xmlPdoEntry.DataType == null || !xmlPdoEntry.DataType.DScaleSpecified) ? null : ElementConverter<Xsd.Generated.EntryTypeDataTypeDScale>.GetXmlName(xmlPdoEntry.DataType.DScale),
                SwapData = (xmlPdoEntry.DataType == null || !xmlPdoEntry.DataType.SwapDataSpecified) ? Xml.Esi.EcEsiPdoEntrySwapDataType.None : EsiXsdConverter.ToSwapDataType(xmlPdoEntry.DataType.SwapData),
                Comment = xmlPdoEntry.Comment
            };

            return ret;
        }

        /// <summary>
        /// Maps EcEniEngine.Xsd.Generated.EntryTypeDataTypeSwapData to EcEniEngine.Xml.Esi.EcEsiPdoEntrySwapDataType.
        /// </summary>
        /// <param name="eniDt">Value to be mapped to EcEniEngine.Xml.Esi.EcEsiPdoEntrySwapDataType.</param>
        /// <returns>Returns EcEniEngine.Xml.Esi.EcEsiPdoEntrySwapDataType.</returns>
        private static Xml.Esi.EcEsiPdoEntrySwapDataType ToSwapDataType(Xsd.Generated.EntryTypeDataTypeSwapData eniDt)
        {
            switch (eniDt)
            {
                case Xsd.Generated.EntryTypeDataTypeSwapData.Byte:
                    return Xml.Esi.EcEsiPdoEntrySwapDataType.Byte;
                case Xsd.Generated.EntryTypeDataTypeSwapData.Word:
                    return Xml.Esi.EcEsiPdoEntrySwapDataType.Word;
                case Xsd.Generated.EntryTypeDataTypeSwapData.DWord:
                    return Xml.Esi.EcEsiPdoEntrySwapDataType.Dword;
                default:
                    return Xml.Esi.EcEsiPdoEntrySwapDataType.None;
            }
        }
        #endregion
        #endregion

        #region Profile
        /// <summary>
        /// Turns a profile enum into its number by parsing the helper's name for it as an int.
        /// int.Parse throws if that name is not a plain integer.
        /// </summary>
        private static int ProfileNoToInt(EcEniEngine.Xml.Esi.EcEsiInfoProfileNo profile)
        {
            return int.Parse(EcEniEngine.Xml.Esi.EcEsiInfoProfileNoHelper.GetName(profile));
        }

        /// <summary>
        /// Reverses ProfileNoToInt by parsing the decimal text of the number, for example 5 becomes
        /// "5". A number the helper does not recognize falls back to NotAssigned.
        /// </summary>
        private static EcEniEngine.Xml.Esi.EcEsiInfoProfileNo IntToProfileNo(int profile)
        {
            return EcEniEngine.Xml.Esi.EcEsiInfoProfileNoHelper.Parse(EcEniEngine.Xml.Esi.EcEsiInfoProfileNo.NotAssigned, profile.ToString());
        }
        #endregion
    }
}
