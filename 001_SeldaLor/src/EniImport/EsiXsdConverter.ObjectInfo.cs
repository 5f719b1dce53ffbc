/*
 * Translates object-dictionary descriptions between the engine's EcInfoOd model and the
 * XSD-generated serialization types, in both directions. Read methods build EcInfoOd values from
 * Xsd objects, and Write methods do the reverse. ReadObjectInfo and WriteObjectInfo recurse
 * through subitems, each of which carries its own object info. Object info values travel in the
 * generated type's parallel Items and ItemsElementName arrays, where the entry at each index names
 * the kind of item stored at the same index. For flags, a null in the model becomes an unspecified
 * XSD field by clearing its Specified switch, and is read back as null the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Security.Cryptography;

using EcEniEngine;
using Xsd = EcEniEngine.Xsd.Generated;
using EcEniEngine.Xml.Esi;

#pragma warning disable 168


namespace EniImport
{
	internal partial class EsiXsdConverter
	{
        #region Static Methods for Xml Serialization - OD

        /// <summary>
        /// Builds one Xsd.PropertyType per model property, keeping order; an empty input list
        /// yields null rather than an empty array, so the caller can omit the element entirely.
        /// </summary>
        private static Xsd.PropertyType[] PropertiesToXsd(
            List<EcInfoOdProperty>                properties
            )
        {
            List<Xsd.PropertyType> result = new List<Xsd.PropertyType>();

            foreach (EcInfoOdProperty property in properties)
            {
                Xsd.NameType[]            desc;

                // The description may hold several names, but only the first survives in the XSD
                // property; any others are dropped here.
                desc = ConvertTextToNames(property.Desc);

                Xsd.PropertyType propertyType;

                propertyType = new Xsd.PropertyType
                {
                    Value  = property.Value, 
                    Desc   = ((desc != null) && (desc.Length != 0))? desc[0]: null,
                    Name   = property.Name,
                };

                result.Add(propertyType);
            }

            // Null is returned for an empty result, while ConvertPropertiesFromXsd returns an
            // empty list on null, so a write then read of no properties ends as an empty list.
            if (result.Count <= 0)
            {
                return null;
            }

            return result.ToArray();
        }

        /// <summary>
        /// Reverse of PropertiesToXsd; a null array gives an empty list, never null, so callers can
        /// iterate without a check.
        /// </summary>
        private static List<EcInfoOdProperty> ConvertPropertiesFromXsd(
            Xsd.PropertyType[]    propertyTypes
            )
        {
            var result = new List<EcInfoOdProperty>();

            if (propertyTypes == null) {return result;}

            foreach (Xsd.PropertyType propertyType in propertyTypes)
            {
                EcEsiText desc;

                // The single XSD Desc name is wrapped in a one-element array for
                // ConvertNamesToText; a missing Desc leaves the model description null.
                desc = (propertyType.Desc != null)? ConvertNamesToText(new Xsd.NameType[] { propertyType.Desc } ): null;

                var property = new EcInfoOdProperty
                {
                    Value   = propertyType.Value,
                    Desc    = desc, 
                    Name    = propertyType.Name
                };

                result.Add(property);
            }

            return result;
        }

        /// <summary>
        /// Recursively rebuilds a model object info. objectInfo must be non-null, since its members
        /// are read at once; a SubItem whose Info is null would reach here as null.
        /// </summary>
        private EcInfoOdObjectInfo ReadObjectInfo(
            Xsd.ObjectInfoType    objectInfo
            ) 
        {
            EcInfoOdObjectInfo result;

            result = new EcInfoOdObjectInfo
            {
                DisplayName   = objectInfo.DisplayName,
                Unit          = EcXmlUtility.ParseHexUInt32B(objectInfo.Unit)
            };

            // Items is walked by index and its kind looked up in ItemsElementName at the same
            // index, so both arrays must have matching length and order.
            if (objectInfo.Items != null)
            {
                for (int index = 0; index < objectInfo.Items.Length; index++)
                {
                    Xsd.ItemsChoiceType1 choice;

                    choice = objectInfo.ItemsElementName[index];

                    switch (choice)
                    {
                        case Xsd.ItemsChoiceType1.DefaultData:
                        {
                            // Data items arrive as byte arrays and are cast directly; the cast
                            // throws InvalidCastException if the item holds any other type.
                            result.DefaultData = (byte[])(objectInfo.Items[index]);

                            break;
                        }

                        case Xsd.ItemsChoiceType1.DefaultString:
                        {
                            result.DefaultString = (objectInfo.Items[index]).ToString();

                            break;
                        }

                        case Xsd.ItemsChoiceType1.DefaultValue:
                        {
                            // Numeric limits and defaults come through as text and are parsed with
                            // EcXmlUtility.ParseHexUInt64; a repeated kind simply overwrites the
                            // earlier value.
                            result.DefaultValue = EcXmlUtility.ParseHexUInt64(objectInfo.Items[index].ToString());

                            break;
                        }

                        case Xsd.ItemsChoiceType1.MaxData:
                        {
                            result.MaxData = (byte[])(objectInfo.Items[index]);

                            break;
                        }

                        case Xsd.ItemsChoiceType1.MaxValue:
                        {
                            result.MaxValue = EcXmlUtility.ParseHexUInt64(objectInfo.Items[index].ToString());

                            break;
                        }

                        case Xsd.ItemsChoiceType1.MinData:
                        {
                            result.MinData = (byte[])(objectInfo.Items[index]);

                            break;
                        }

                        case Xsd.ItemsChoiceType1.MinValue:
                        {
                            result.MinValue = EcXmlUtility.ParseHexUInt64(objectInfo.Items[index].ToString());

                            break;
                        }

                        // An item tagged SubItem but not of type ObjectInfoTypeSubItem is skipped
                        // silently, as is any kind not matched by a case.
                        case Xsd.ItemsChoiceType1.SubItem:
                        {
                            Xsd.ObjectInfoTypeSubItem subItemType;

                            subItemType = objectInfo.Items[index] as Xsd.ObjectInfoTypeSubItem;
                            
                            if (subItemType != null)
                            {
                                // The new subitem receives the enclosing result in its
                                // constructor, and its Info is read by recursion, so nesting depth
                                // is bounded only by the input.
                                var subItem = new EcInfoOdSubItem(result)
                                {
                                    Name    = subItemType.Name,
                                    Info    = ReadObjectInfo(subItemType.Info)
                                };

                                result.SubItems.Add(subItem);
                            }
                            
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the XSD object info from the model, filling Items and ItemsElementName in step so
        /// every index pairs a value with its kind.
        /// </summary>
        private static Xsd.ObjectInfoType WriteObjectInfo(EcInfoOdObjectInfo objectInfo)
        {
            Xsd.ObjectInfoType objectInfoType;

            // Unit is written with ToString, while ReadObjectInfo parses it with
            // EcXmlUtility.ParseHexUInt32B.
            objectInfoType = new Xsd.ObjectInfoType
            {
                DisplayName   = objectInfo.DisplayName,
                Unit          = (objectInfo.Unit == null)? null : objectInfo.Unit.ToString()
            };

            // target is the same instance as objectInfoType; the arrays collected below are
            // assigned to it and the original reference is returned.
            Xsd.ObjectInfoType   target;
            List<Xsd.ItemsChoiceType1> elementNames;
            List<object> items;
            
            target = objectInfoType;
            elementNames = new List<Xsd.ItemsChoiceType1>();
            items = new List<object>();
            
            // Items are appended in a fixed order: DefaultString, MinData, MaxData, DefaultData,
            // MinValue, MaxValue, DefaultValue, then all subitems. Only set values are added, so
            // absent ones leave no entry.
            if (objectInfo.DefaultString != null)
            {
                elementNames.Add(Xsd.ItemsChoiceType1.DefaultString);
                items.Add(objectInfo.DefaultString);
            }

            if (objectInfo.MinData != null)
            {
                elementNames.Add(Xsd.ItemsChoiceType1.MinData);
                items.Add(objectInfo.MinData);
            }

            if (objectInfo.MaxData != null)
            {
                elementNames.Add(Xsd.ItemsChoiceType1.MaxData);
                items.Add(objectInfo.MaxData);
            }

            if (objectInfo.DefaultData != null)
            {
                elementNames.Add(Xsd.ItemsChoiceType1.DefaultData);
                items.Add(objectInfo.DefaultData);
            }

            if (objectInfo.MinValue.HasValue)
            {
                elementNames.Add(Xsd.ItemsChoiceType1.MinValue );
                // Numeric values are turned into text with EcXmlUtility.ToHexDec before being
                // stored, matching the text parse done on read.
                items.Add(EcXmlUtility.ToHexDec(objectInfo.MinValue.Value));
            }

            if (objectInfo.MaxValue.HasValue)
            {
                elementNames.Add(Xsd.ItemsChoiceType1.MaxValue);
                items.Add(EcXmlUtility.ToHexDec(objectInfo.MaxValue.Value));
            }

            if (objectInfo.DefaultValue.HasValue)
            {
                elementNames.Add(Xsd.ItemsChoiceType1.DefaultValue);
                items.Add(EcXmlUtility.ToHexDec(objectInfo.DefaultValue.Value));
            }

            // Each subitem is converted recursively and appended after all scalar items, so
            // subitems always come last in the arrays.
            foreach (EcInfoOdSubItem subItem in objectInfo.SubItems)
            {
                Xsd.ObjectInfoTypeSubItem subItemType;

                subItemType = new Xsd.ObjectInfoTypeSubItem
                {
                    Name    = subItem.Name,
                    Info    = WriteObjectInfo(subItem.Info)
                };

                elementNames.Add(Xsd.ItemsChoiceType1.SubItem);
                items.Add(subItemType);
            }

            // Both arrays are assigned even when empty, so a model with nothing set gives
            // zero-length arrays rather than null.
            target.Items        = items.ToArray();
            target.ItemsElementName    = elementNames.ToArray();

            return objectInfoType;
		}

        /// <summary>
        /// Converts model flags to object-level XSD flags; null gives null. flags.Access is read
        /// without a check, so it must be set when flags is non-null.
        /// </summary>
        private static Xsd.ObjectTypeFlags WriteObjectTypeFlags(
            EcInfoOdFlags    flags
            )
        {
            if (flags == null) {return null;}

            var result = new Xsd.ObjectTypeFlags();

            result.Access = new Xsd.ObjectTypeFlagsAccess
            {
                Value               = AccessFlagsToString(flags.Access.AccessFlags),
                ReadRestrictions    = RestrictionsToReadRestrictions(flags.Access.ReadRestrictions),
                WriteRestrictions   = RestrictionsToWriteRestrictions(flags.Access.WriteRestrictions)
            };

            result.Attribute        = (null == flags.Attribute)? null : flags.Attribute.ToString();
            result.Category         = EsiCategoryToObjectType(flags.Category);
            result.CategorySpecified = (flags.Category != null);

            // PDO mapping is marked specified only when non-null and non-zero. Example: ETxPdo
            // becomes InitializedByTxpdo with the switch on, while null still writes
            // InitializedByAll with the switch off, so the value is ignored.
            result.PdoMapping = EsiCategoryToObjectType(flags.PdoMapping);

            result.PdoMappingSpecified = (flags.PdoMapping != null && flags.PdoMapping != 0);

            result.SafetyMapping = EsiCategoryToObjectType(flags.SafetyMapping);

            result.SafetyMappingSpecified = (flags.SafetyMapping != null && flags.SafetyMapping != 0);

            // The nullable bool becomes 1 or 0; null writes 0 with BackupSpecified false, which
            // ReadObjectTypeFlags turns back into null.
            result.Backup           = (flags.Backup == null)? 0: Convert.ToInt32(flags.Backup);
            result.BackupSpecified  = (flags.Backup != null);
            result.SdoAccess = EsiCategoryToObjectType(flags.SdoAccess);
            result.SdoAccessSpecified = (flags.SdoAccess != null);
            result.Setting          = (flags.Setting == null)? 0: Convert.ToInt32(flags.Setting);
            result.SettingSpecified = (flags.Setting != null);
            
            return result;
        }

        /// <summary>
        /// Same mapping as WriteObjectTypeFlags for subitem flags, except that no SdoAccess is
        /// written and Access is emitted only when present.
        /// </summary>
        private static Xsd.SubItemTypeFlags WriteSubItemTypeFlags(
            EcInfoOdFlags    flags
            )
        {
            if (flags == null) {return null;}

            var result = new Xsd.SubItemTypeFlags();

            result.Attribute = (null == flags.Attribute)? null: flags.Attribute.ToString();
            result.Category = EsiCategoryToSubItem(flags.Category);
            result.CategorySpecified = (flags.Category != null);

            result.PdoMapping = EsiCategoryToSubItem(flags.PdoMapping);

            result.PdoMappingSpecified = (flags.PdoMapping != null && flags.PdoMapping != 0);

            result.SafetyMapping = EsiCategoryToSubItem(flags.SafetyMapping);

            result.SafetyMappingSpecified = (flags.SafetyMapping != null && flags.SafetyMapping != 0);

            result.Backup = (flags.Backup == null)? 0: Convert.ToInt32(flags.Backup);
            result.BackupSpecified = (flags.Backup != null);
            result.Setting = (flags.Setting == null)? 0: Convert.ToInt32(flags.Setting);
            result.SettingSpecified = (flags.Setting != null);
            
            // Access is optional here, so subitem flags without access rights serialize without an
            // Access element.
            if (flags.Access != null)
            {
                result.Access = new Xsd.SubItemTypeFlagsAccess
                {
                    Value               = AccessFlagsToString(flags.Access.AccessFlags),
                    ReadRestrictions    = RestrictionsToReadRestrictions(flags.Access.ReadRestrictions),
                    WriteRestrictions   = RestrictionsToWriteRestrictions(flags.Access.WriteRestrictions)
                };
            }

            return result;
        }

        /// <summary>
        /// Each field is read only when its Specified switch is set, otherwise it becomes null.
        /// Attribute is parsed from decimal text by Convert.ToUInt32, so "5" gives 5 and text that
        /// is not a decimal number throws FormatException.
        /// </summary>
        private EcInfoOdFlags ReadObjectTypeFlags(Xsd.ObjectTypeFlags    flags)
        {
			if (flags == null) {return null;}

            var result = new EcInfoOdFlags
            {
                Category         = ((flags.CategorySpecified)? (ObjectTypeCategoryToEsi(flags.Category)): (EcInfoOdCategory?)null),
                PdoMapping        = ((flags.PdoMappingSpecified)? (ReadObjectTypePdoMapping(flags.PdoMapping)): (EcInfoOdPdoMapping?)null),
                SafetyMapping    = ((flags.SafetyMappingSpecified)? (ObjectTypeSafetyToEsi(flags.SafetyMapping)): (EcInfoOdSafetyMapping?)null),
                Backup            = ((flags.BackupSpecified)? ((bool?)Convert.ToBoolean(flags.Backup)): null),
                Setting            = ((flags.SettingSpecified)? ((bool?)Convert.ToBoolean(flags.Setting)): null),
                Attribute        = (flags.Attribute == null)? null: ((uint?)Convert.ToUInt32(flags.Attribute)),
                SdoAccess = ((flags.SdoAccessSpecified) ? (ObjectTypeSdoAccessToEsi(flags.SdoAccess)) : (EcInfoOdSdoAccess?)null),
            };

            // Access rights are rebuilt only when the element is present; otherwise result.Access
            // keeps whatever the EcInfoOdFlags constructor gives it.
            if (flags.Access != null) {result.Access = new EcInfoOdAccess    {AccessFlags = StringToAccessFlags(flags.Access.Value), ReadRestrictions = ReadRestrictionsToEsi(flags.Access.ReadRestrictions), WriteRestrictions = WriteRestrictionsToEsi(flags.Access.WriteRestrictions)};}

            return result;
		}
		
		/// <summary>
		/// Subitem counterpart of ReadObjectTypeFlags; it has no SdoAccess, so that field is left
		/// at its initial value.
		/// </summary>
		private EcInfoOdFlags ReadSubItemTypeFlags(Xsd.SubItemTypeFlags    flags)
		{
			if (flags == null) {return null;}

            var result = new EcInfoOdFlags
            {
                Category         = ((flags.CategorySpecified)? (SubItemCategoryToEsi(flags.Category)): (EcInfoOdCategory?)null),
                PdoMapping        = ((flags.PdoMappingSpecified)? (ReadSubItemTypePdoMapping(flags.PdoMapping)): (EcInfoOdPdoMapping?)null),
                SafetyMapping    = ((flags.SafetyMappingSpecified)? (SubItemSafetyToEsi(flags.SafetyMapping)): (EcInfoOdSafetyMapping?)null),
                Backup            = ((flags.BackupSpecified)? ((bool?)Convert.ToBoolean(flags.Backup)): (bool?)null),
                Setting            = ((flags.SettingSpecified)? ((bool?)Convert.ToBoolean(flags.Setting)): (bool?)null),
                Attribute        = (flags.Attribute == null)? null: ((uint?)Convert.ToUInt32(flags.Attribute))
            };

            if (flags.Access != null) 
				{result.Access = new EcInfoOdAccess    {AccessFlags = StringToAccessFlags(flags.Access.Value), ReadRestrictions = ReadRestrictionsToEsi(flags.Access.ReadRestrictions), WriteRestrictions = WriteRestrictionsToEsi(flags.Access.WriteRestrictions)};}
			
			return result;
		}

        /// <summary>
        /// Folds the XSD PDO mapping values into three model values; plain and InitializedBy
        /// variants map alike, so that distinction is lost on read.
        /// </summary>
        private EcInfoOdPdoMapping? ReadObjectTypePdoMapping(Xsd.ObjectTypeFlagsPdoMapping pdoMapping)
        {
            switch(pdoMapping)
            {
                case Xsd.ObjectTypeFlagsPdoMapping.Rxpdo:
                case Xsd.ObjectTypeFlagsPdoMapping.InitializedByRxpdo: {return EcInfoOdPdoMapping.ERxPdo;}
                case Xsd.ObjectTypeFlagsPdoMapping.Txpdo:
                case Xsd.ObjectTypeFlagsPdoMapping.InitializedByTxpdo: {return EcInfoOdPdoMapping.ETxPdo;}
                // All and Both, with or without InitializedBy, are treated as one case: mappable
                // in either direction.
                case Xsd.ObjectTypeFlagsPdoMapping.All:
                case Xsd.ObjectTypeFlagsPdoMapping.InitializedByAll:
                case Xsd.ObjectTypeFlagsPdoMapping.Both:
                case Xsd.ObjectTypeFlagsPdoMapping.InitializedByBoth: {return EcInfoOdPdoMapping.ETxOrRxPdo;}

                // Any other XSD value maps to ENone, so this method never returns null despite its
                // nullable type.
                default: return EcInfoOdPdoMapping.ENone;
            }
        }

        private EcInfoOdPdoMapping? ReadSubItemTypePdoMapping(Xsd.SubItemTypeFlagsPdoMapping pdoMapping)
        {
            switch(pdoMapping)
            {
                case Xsd.SubItemTypeFlagsPdoMapping.Rxpdo:
                case Xsd.SubItemTypeFlagsPdoMapping.InitializedByRxpdo: {return EcInfoOdPdoMapping.ERxPdo;}
                case Xsd.SubItemTypeFlagsPdoMapping.Txpdo:
                case Xsd.SubItemTypeFlagsPdoMapping.InitializedByTxpdo: {return EcInfoOdPdoMapping.ETxPdo;}
                case Xsd.SubItemTypeFlagsPdoMapping.All:
                case Xsd.SubItemTypeFlagsPdoMapping.InitializedByAll:
                case Xsd.SubItemTypeFlagsPdoMapping.Both:
                case Xsd.SubItemTypeFlagsPdoMapping.InitializedByBoth: {return EcInfoOdPdoMapping.ETxOrRxPdo;}

                default: return EcInfoOdPdoMapping.ENone;
            }
        }

        /// <summary>
        /// Writes the InitializedBy variant for each mapping. Example: ERxPdo gives
        /// InitializedByRxpdo, which ReadObjectTypePdoMapping reads back as ERxPdo.
        /// </summary>
        private static Xsd.ObjectTypeFlagsPdoMapping EsiCategoryToObjectType(EcInfoOdPdoMapping? pdoMapping)
        {
            switch(pdoMapping)
            {
                case EcInfoOdPdoMapping.ERxPdo: {return Xsd.ObjectTypeFlagsPdoMapping.InitializedByRxpdo;}
                case EcInfoOdPdoMapping.ETxPdo: {return Xsd.ObjectTypeFlagsPdoMapping.InitializedByTxpdo;}
                case EcInfoOdPdoMapping.ETxOrRxPdo: {return Xsd.ObjectTypeFlagsPdoMapping.InitializedByAll;}

                // Null, ENone and any other value fall back to InitializedByAll; the writers pair
                // this with PdoMappingSpecified false when the mapping is null or zero.
                default: return Xsd.ObjectTypeFlagsPdoMapping.InitializedByAll;
            }
        }

        /// <summary>
        /// Subitem twin of EsiCategoryToObjectType with the same mapping and the same
        /// InitializedByAll fallback.
        /// </summary>
        private static Xsd.SubItemTypeFlagsPdoMapping EsiCategoryToSubItem(EcInfoOdPdoMapping? pdoMapping)
        {
            switch(pdoMapping)
            {
                case EcInfoOdPdoMapping.ERxPdo: {return Xsd.SubItemTypeFlagsPdoMapping.InitializedByRxpdo;}
                case EcInfoOdPdoMapping.ETxPdo: {return Xsd.SubItemTypeFlagsPdoMapping.InitializedByTxpdo;}
                case EcInfoOdPdoMapping.ETxOrRxPdo: {return Xsd.SubItemTypeFlagsPdoMapping.InitializedByAll;}

                default: return Xsd.SubItemTypeFlagsPdoMapping.InitializedByAll;
            }
        }

        #endregion  //#region Static Methods for Xml Serialization - OD
	}
}
