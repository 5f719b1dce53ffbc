using System;
using System.Linq;
using System.Xml.Serialization;

namespace EniImport
{
    internal partial class EsiXsdConverter
    {
        /// <summary>
        /// Folds the eight XSD safety values into four ESI values, because the ESI side has no
        /// SrcMapping variants: AllowedSrcMapping becomes Allowed, ForbiddenSrcMapping becomes
        /// Forbidden, xSRCMappingOnly becomes SrcMappingOnly and xSRCforbiddenSrcMapping becomes
        /// xSRCForbidden.
        /// </summary>
        private EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping? ObjectTypeSafetyToEsi(EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping mapping)
        {
            switch (mapping)
            {
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.Allowed:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.Allowed;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.AllowedSrcMapping:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.Allowed;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.Forbidden:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.Forbidden;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.ForbiddenSrcMapping:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.Forbidden;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.SrcMappingOnly:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.SrcMappingOnly;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.xSRCMappingOnly:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.SrcMappingOnly;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.xSRCforbidden:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.xSRCForbidden;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.xSRCforbiddenSrcMapping:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.xSRCForbidden;
                // Any value not listed maps to NotSet rather than null, so callers always receive
                // a value even though the return type is nullable.
                default:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.NotSet;
            }
        }
        /// <summary>
        /// Same folding as the object-type version, applied to sub-item flags; keep the two in step
        /// when either enum changes.
        /// </summary>
        private EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping? SubItemSafetyToEsi(EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping mapping)
        {
            switch (mapping)
            {
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.Allowed:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.Allowed;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.AllowedSrcMapping:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.Allowed;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.Forbidden:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.Forbidden;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.ForbiddenSrcMapping:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.Forbidden;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.SrcMappingOnly:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.SrcMappingOnly;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.xSRCMappingOnly:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.SrcMappingOnly;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.xSRCforbidden:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.xSRCForbidden;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.xSRCforbiddenSrcMapping:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.xSRCForbidden;
                default:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.NotSet;
            }
        }
        /// <summary>
        /// Reverse direction of the safety folding: a round trip loses the SrcMapping variants, so
        /// ForbiddenSrcMapping comes back as Forbidden.
        /// </summary>
        internal static EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping EsiCategoryToObjectType(EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping? mapping)
        {
            switch (mapping)
            {
                case EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.Allowed:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.Allowed;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.Forbidden:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.Forbidden;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.SrcMappingOnly:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.SrcMappingOnly;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.xSRCForbidden:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.xSRCforbidden;
                // Null and NotSet both fall here and become Allowed, not an unset value.
                default:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.Allowed;
            }
        }
        /// <summary>
        /// Sub-item counterpart of the reverse safety mapping, with the same loss and the same
        /// Allowed default for null and NotSet.
        /// </summary>
        internal static EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping EsiCategoryToSubItem(EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping? mapping)
        {
            switch (mapping)
            {
                case EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.Allowed:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.Allowed;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.Forbidden:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.Forbidden;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.SrcMappingOnly:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.SrcMappingOnly;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdSafetyMapping.xSRCForbidden:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.xSRCforbidden;
                default:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.Allowed;
            }
        }
        private EcEniEngine.Xml.Esi.EcEsiInfoOdCategory? ObjectTypeCategoryToEsi(EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory category)
        {

            switch (category)
            {
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory.Mandatory:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdCategory.Mandatory;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory.Optional:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdCategory.Optional;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory.Conditional:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdCategory.Conditional;

                // Unknown categories are reported as Mandatory, so a round trip can turn an
                // undefined value into Mandatory.
                default:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdCategory.Mandatory;
            }
        }
        private EcEniEngine.Xml.Esi.EcEsiInfoOdSdoAccess? ObjectTypeSdoAccessToEsi(EcEniEngine.Xsd.Generated.ObjectTypeFlagsSdoAccess access)
        {
            switch (access)
            {
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSdoAccess.Single:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSdoAccess.Single;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSdoAccess.Array:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSdoAccess.Array;
                // RecordItem and any other value become NotSet; the reverse method turns NotSet or
                // null back into RecordItem, so RecordItem survives a round trip.
                default:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdSdoAccess.NotSet;
            }
        }
        private EcEniEngine.Xml.Esi.EcEsiInfoOdCategory? SubItemCategoryToEsi(EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory category)
        {
            switch (category)
            {
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory.Mandatory:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdCategory.Mandatory;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory.Optional:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdCategory.Optional;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory.Conditional:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdCategory.Conditional;
                default:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdCategory.Mandatory;
            }
        }
        /// <summary>
        /// Overload chosen by argument type: a nullable category selects this one, a nullable SDO
        /// access selects the next. Null falls to the default, Mandatory.
        /// </summary>
        private static EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory EsiCategoryToObjectType(EcEniEngine.Xml.Esi.EcEsiInfoOdCategory? category)
        {
            switch (category)
            {
                case EcEniEngine.Xml.Esi.EcEsiInfoOdCategory.Mandatory:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory.Mandatory;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdCategory.Optional:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory.Optional;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdCategory.Conditional:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory.Conditional;
                default:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory.Mandatory;
            }
        }  
        private static EcEniEngine.Xsd.Generated.ObjectTypeFlagsSdoAccess EsiCategoryToObjectType(EcEniEngine.Xml.Esi.EcEsiInfoOdSdoAccess? access)
        {
            switch (access)
            {
                case EcEniEngine.Xml.Esi.EcEsiInfoOdSdoAccess.Single:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSdoAccess.Single;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdSdoAccess.Array:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSdoAccess.Array;
                default:
                    // Null or NotSet becomes RecordItem, mirroring the NotSet produced by
                    // ObjectTypeSdoAccessToEsi.
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSdoAccess.RecordItem;
            }
        }  
           
        /// <summary>
        /// Null yields Mandatory, matching the object-type category mapping.
        /// </summary>
        private static EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory EsiCategoryToSubItem(EcEniEngine.Xml.Esi.EcEsiInfoOdCategory? category)
        {

            switch (category)
            {
                case EcEniEngine.Xml.Esi.EcEsiInfoOdCategory.Mandatory:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory.Mandatory;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdCategory.Optional:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory.Optional;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdCategory.Conditional:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory.Conditional;
                default:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory.Mandatory;
            }
        }
        /// <summary>
        /// Maps enum members to and from the Name given in their XmlEnumAttribute, the text
        /// XmlSerializer writes.
        /// </summary>
        private static class ElementConverter<T0> where T0 : struct, System.IConvertible
        {
            /// <summary>
            /// Returns null when T0 is not an enum, when the value has no named member, for example
            /// a combined or out-of-range number, or when the member has no XmlEnumAttribute.
            /// </summary>
            public static string GetXmlName(T0 value)
            {
                System.Type enumType = typeof(T0);
                if (!enumType.IsEnum)
                {
                    return null;
                }
                // ToString gives the member name for a defined value; an undefined one yields its
                // number and finds no member.
                System.Reflection.MemberInfo member = enumType.GetMember(value.ToString()).FirstOrDefault();
                if (member == null)
                {
                    return null;
                }
                XmlEnumAttribute attribute = member.GetCustomAttributes(false).OfType<XmlEnumAttribute>().FirstOrDefault();
                if (attribute == null)
                {
                    return null;
                }
                return attribute.Name;
            }
            /// <summary>
            /// Returns the first member whose XML name matches exactly, case-sensitive; a null or
            /// unmatched name gives the first declared value.
            /// </summary>
            public static T0 ParseXmlName(string xmlName)
            {
                System.Array values = System.Enum.GetValues(typeof(T0));
                if (xmlName != null)
                {
                    foreach (T0 value in values)
                    {
                        if (xmlName.Equals(GetXmlName(value)))
                        {
                            return value;
                        }
                    }
                }
                // The loop only yields the first value in the order GetValues returns.
                foreach (T0 value in values)
                {
                    return value;
                }
                // Reached only when T0 has no values at all.
                throw new System.InvalidOperationException();
            }
        }
        /// <summary>
        /// Writes the short access codes "wo", "rw" and "ro"; any flag outside these three is
        /// written as "ro".
        /// </summary>
        private static string AccessFlagsToString(EcEniEngine.Xml.Esi.EcEsiInfoOdAccessFlags flags)
        {
            switch (flags)
            {
                case EcEniEngine.Xml.Esi.EcEsiInfoOdAccessFlags.WriteOnly:
                    return "wo";
                case EcEniEngine.Xml.Esi.EcEsiInfoOdAccessFlags.ReadWrite:
                    return "rw";
                case EcEniEngine.Xml.Esi.EcEsiInfoOdAccessFlags.ReadOnly:
                    return "ro";
                default:
                    return "ro";
            }
        }
        /// <summary>
        /// Reverse of AccessFlagsToString. Matching is exact and case-sensitive, so "RW", null or
        /// an empty string all read as ReadOnly.
        /// </summary>
        private EcEniEngine.Xml.Esi.EcEsiInfoOdAccessFlags StringToAccessFlags(string text)
        {
            if (text == "wo")
            {
                return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessFlags.WriteOnly;
            }
            else if (text == "ro")
            {
                return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessFlags.ReadOnly;
            }
            else if (text == "rw")
            {
                return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessFlags.ReadWrite;
            }
            else
            {
                return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessFlags.ReadOnly;
            }
        }
        /// <summary>
        /// Write and read restriction enums share the six parameter levels; anything else,
        /// including NoRestriction, maps to NoRestriction.
        /// </summary>
        private static EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions RestrictionsToWriteRestrictions(EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions restrictions)
        {
            switch (restrictions)
            {
                case EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._1stParameter:
                    return EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._1stParameter;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._2ndParameter:
                    return EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._2ndParameter;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._3rdParameter:
                    return EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._3rdParameter;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._4thParameter:
                    return EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._4thParameter;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._5thParameter:
                    return EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._5thParameter;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._6thParameter:
                    return EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._6thParameter;
                default:
                    return EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions.NoRestriction;
            }
        }  
        /// <summary>
        /// Inverse of RestrictionsToWriteRestrictions; the six levels keep their order and unknown
        /// values become NoRestriction.
        /// </summary>
        private EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions WriteRestrictionsToEsi(EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions restrictions)
        {
            switch (restrictions)
            {
                case EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._1stParameter:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._1stParameter;
                case EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._2ndParameter:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._2ndParameter;
                case EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._3rdParameter:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._3rdParameter;
                case EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._4thParameter:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._4thParameter;
                case EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._5thParameter:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._5thParameter;
                case EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._6thParameter:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._6thParameter;
                default:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions.NoRestriction;
            }
        }  
        /// <summary>
        /// Read-side twin of the write mapping; both use the same ESI restrictions enum, so a
        /// change to that enum must update all four methods.
        /// </summary>
        private static EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions RestrictionsToReadRestrictions(EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions restrictions)
        {
            switch (restrictions)
            {
                case EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._1stParameter:
                    return EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._1stParameter;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._2ndParameter:
                    return EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._2ndParameter;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._3rdParameter:
                    return EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._3rdParameter;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._4thParameter:
                    return EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._4thParameter;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._5thParameter:
                    return EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._5thParameter;
                case EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._6thParameter:
                    return EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._6thParameter;
                default:
                    return EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions.NoRestriction;
            }
        }  
        /// <summary>
        /// Inverse of RestrictionsToReadRestrictions; unlisted values become NoRestriction.
        /// </summary>
        private EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions ReadRestrictionsToEsi(EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions restrictions)
        {
            switch (restrictions)
            {
                case EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._1stParameter:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._1stParameter;
                case EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._2ndParameter:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._2ndParameter;
                case EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._3rdParameter:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._3rdParameter;
                case EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._4thParameter:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._4thParameter;
                case EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._5thParameter:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._5thParameter;
                case EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._6thParameter:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions._6thParameter;
                default:
                    return EcEniEngine.Xml.Esi.EcEsiInfoOdAccessRestrictions.NoRestriction;
            }
        }
    }
}
