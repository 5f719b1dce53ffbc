/*
 * Translates object-dictionary settings between the engine's enums and the XSD-generated enums of
 * the ESI XML, in both directions: safety mapping, category, SDO access, access flags and read and
 * write restrictions. The XSD-to-engine methods fold several XSD values onto one engine value. The
 * engine-to-XSD static methods map back and pick a fallback for anything unlisted, so a round trip
 * is not always the identity. ElementConverter uses reflection over XmlEnumAttribute to turn enum
 * members into their XML spellings and back. No state is shared; each method is a stateless switch
 * or lookup.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace EniImport
{
    internal partial class EsiXsdConverter
    {
        /// <summary>
        /// Folds the eight listed XSD object safety values onto four engine values: each plain
        /// value and its SrcMapping variant give the same result, e.g. both Forbidden and
        /// ForbiddenSrcMapping give Forbidden. The xSRC spellings merge the same way,
        /// xSRCMappingOnly with SrcMappingOnly and xSRCforbiddenSrcMapping with xSRCForbidden. The
        /// return type is nullable, but every branch returns a value.
        /// </summary>
        private EcEniEngine.EcInfoOdSafetyMapping? ObjectTypeSafetyToEsi(EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping mapping)
        {
            switch (mapping)
            {
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.Allowed:
                    return EcEniEngine.EcInfoOdSafetyMapping.Allowed;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.AllowedSrcMapping:
                    return EcEniEngine.EcInfoOdSafetyMapping.Allowed;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.Forbidden:
                    return EcEniEngine.EcInfoOdSafetyMapping.Forbidden;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.ForbiddenSrcMapping:
                    return EcEniEngine.EcInfoOdSafetyMapping.Forbidden;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.SrcMappingOnly:
                    return EcEniEngine.EcInfoOdSafetyMapping.SrcMappingOnly;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.xSRCMappingOnly:
                    return EcEniEngine.EcInfoOdSafetyMapping.SrcMappingOnly;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.xSRCforbidden:
                    return EcEniEngine.EcInfoOdSafetyMapping.xSRCForbidden;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.xSRCforbiddenSrcMapping:
                    return EcEniEngine.EcInfoOdSafetyMapping.xSRCForbidden;
                // Any value outside the eight cases, including an undefined number cast to the
                // enum, becomes NotSet rather than null.
                default:
                    return EcEniEngine.EcInfoOdSafetyMapping.NotSet;
            }
        }
        /// <summary>
        /// Sub-item counterpart of ObjectTypeSafetyToEsi, with the same eight cases folded the same
        /// way and the same NotSet fallback.
        /// </summary>
        private EcEniEngine.EcInfoOdSafetyMapping? SubItemSafetyToEsi(EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping mapping)
        {
            switch (mapping)
            {
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.Allowed:
                    return EcEniEngine.EcInfoOdSafetyMapping.Allowed;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.AllowedSrcMapping:
                    return EcEniEngine.EcInfoOdSafetyMapping.Allowed;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.Forbidden:
                    return EcEniEngine.EcInfoOdSafetyMapping.Forbidden;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.ForbiddenSrcMapping:
                    return EcEniEngine.EcInfoOdSafetyMapping.Forbidden;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.SrcMappingOnly:
                    return EcEniEngine.EcInfoOdSafetyMapping.SrcMappingOnly;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.xSRCMappingOnly:
                    return EcEniEngine.EcInfoOdSafetyMapping.SrcMappingOnly;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.xSRCforbidden:
                    return EcEniEngine.EcInfoOdSafetyMapping.xSRCForbidden;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.xSRCforbiddenSrcMapping:
                    return EcEniEngine.EcInfoOdSafetyMapping.xSRCForbidden;
                default:
                    return EcEniEngine.EcInfoOdSafetyMapping.NotSet;
            }
        }
        /// <summary>
        /// Reverse of ObjectTypeSafetyToEsi: each engine value goes back to the plain XSD value, so
        /// SrcMapping variants do not survive a round trip, e.g. AllowedSrcMapping reads as Allowed
        /// and writes back as Allowed. Null and NotSet reach the default and come out as Allowed,
        /// so an unknown XSD value read as NotSet is written back as Allowed.
        /// </summary>
        internal static EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping EsiCategoryToObjectType(EcEniEngine.EcInfoOdSafetyMapping? mapping)
        {
            switch (mapping)
            {
                case EcEniEngine.EcInfoOdSafetyMapping.Allowed:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.Allowed;
                case EcEniEngine.EcInfoOdSafetyMapping.Forbidden:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.Forbidden;
                case EcEniEngine.EcInfoOdSafetyMapping.SrcMappingOnly:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.SrcMappingOnly;
                case EcEniEngine.EcInfoOdSafetyMapping.xSRCForbidden:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.xSRCforbidden;
                default:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSafetyMapping.Allowed;
            }
        }
        /// <summary>
        /// Sub-item counterpart of the safety overload above, with the same lossy reverse mapping
        /// and the same Allowed result for null or NotSet.
        /// </summary>
        internal static EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping EsiCategoryToSubItem(EcEniEngine.EcInfoOdSafetyMapping? mapping)
        {
            switch (mapping)
            {
                case EcEniEngine.EcInfoOdSafetyMapping.Allowed:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.Allowed;
                case EcEniEngine.EcInfoOdSafetyMapping.Forbidden:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.Forbidden;
                case EcEniEngine.EcInfoOdSafetyMapping.SrcMappingOnly:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.SrcMappingOnly;
                case EcEniEngine.EcInfoOdSafetyMapping.xSRCForbidden:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.xSRCforbidden;
                default:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsSafetyMapping.Allowed;
            }
        }
        /// <summary>
        /// Maps the XSD object category to the engine category; any unlisted value falls back to
        /// EMandatory, so the result is never null.
        /// </summary>
        private EcEniEngine.EcInfoOdCategory? ObjectTypeCategoryToEsi(EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory category)
        {

            switch (category)
            {
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory.Mandatory:
                    return EcEniEngine.EcInfoOdCategory.EMandatory;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory.Optional:
                    return EcEniEngine.EcInfoOdCategory.EOptional;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory.Conditional:
                    return EcEniEngine.EcInfoOdCategory.EConditional;

                default:
                    return EcEniEngine.EcInfoOdCategory.EMandatory;
            }
        }
        /// <summary>
        /// Only Single and Array have engine counterparts. Every other XSD access value, such as
        /// RecordItem, which the reverse overload produces, comes back as NotSet.
        /// </summary>
        private EcEniEngine.EcInfoOdSdoAccess? ObjectTypeSdoAccessToEsi(EcEniEngine.Xsd.Generated.ObjectTypeFlagsSdoAccess access)
        {
            switch (access)
            {
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSdoAccess.Single:
                    return EcEniEngine.EcInfoOdSdoAccess.Single;
                case EcEniEngine.Xsd.Generated.ObjectTypeFlagsSdoAccess.Array:
                    return EcEniEngine.EcInfoOdSdoAccess.Array;
                default:
                    return EcEniEngine.EcInfoOdSdoAccess.NotSet;
            }
        }
        /// <summary>
        /// Sub-item version of ObjectTypeCategoryToEsi, with the same EMandatory fallback.
        /// </summary>
        private EcEniEngine.EcInfoOdCategory? SubItemCategoryToEsi(EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory category)
        {
            switch (category)
            {
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory.Mandatory:
                    return EcEniEngine.EcInfoOdCategory.EMandatory;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory.Optional:
                    return EcEniEngine.EcInfoOdCategory.EOptional;
                case EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory.Conditional:
                    return EcEniEngine.EcInfoOdCategory.EConditional;
                default:
                    return EcEniEngine.EcInfoOdCategory.EMandatory;
            }
        }
        /// <summary>
        /// Overload chosen by a nullable category argument. Null or any unlisted engine value is
        /// written as Mandatory, matching the import fallback, so Mandatory round-trips unchanged.
        /// </summary>
        private static EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory EsiCategoryToObjectType(EcEniEngine.EcInfoOdCategory? category)
        {
            switch (category)
            {
                case EcEniEngine.EcInfoOdCategory.EMandatory:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory.Mandatory;
                case EcEniEngine.EcInfoOdCategory.EOptional:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory.Optional;
                case EcEniEngine.EcInfoOdCategory.EConditional:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory.Conditional;
                default:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsCategory.Mandatory;
            }
        }  
        /// <summary>
        /// Overload chosen by a nullable SDO access argument. Anything other than Single or Array,
        /// including null and NotSet, becomes RecordItem. So RecordItem, read as NotSet by
        /// ObjectTypeSdoAccessToEsi, is written back as RecordItem.
        /// </summary>
        private static EcEniEngine.Xsd.Generated.ObjectTypeFlagsSdoAccess EsiCategoryToObjectType(EcEniEngine.EcInfoOdSdoAccess? access)
        {
            switch (access)
            {
                case EcEniEngine.EcInfoOdSdoAccess.Single:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSdoAccess.Single;
                case EcEniEngine.EcInfoOdSdoAccess.Array:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSdoAccess.Array;
                default:
                    return EcEniEngine.Xsd.Generated.ObjectTypeFlagsSdoAccess.RecordItem;
            }
        }  
           
        /// <summary>
        /// Sub-item category writer; null or unlisted values become Mandatory, as in the object
        /// overload.
        /// </summary>
        private static EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory EsiCategoryToSubItem(EcEniEngine.EcInfoOdCategory? category)
        {

            switch (category)
            {
                case EcEniEngine.EcInfoOdCategory.EMandatory:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory.Mandatory;
                case EcEniEngine.EcInfoOdCategory.EOptional:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory.Optional;
                case EcEniEngine.EcInfoOdCategory.EConditional:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory.Conditional;
                default:
                    return EcEniEngine.Xsd.Generated.SubItemTypeFlagsCategory.Mandatory;
            }
        }
        /// <summary>
        /// Generic helper for enums whose members carry XmlEnumAttribute, converting between a
        /// member and its XML name. The struct and IConvertible constraint admits any enum but does
        /// not exclude other structs, so GetXmlName checks IsEnum at run time.
        /// </summary>
        private static class ElementConverter<T0> where T0 : struct, System.IConvertible
        {
            /// <summary>
            /// Returns the XmlEnumAttribute name of the member equal to value. It returns null when
            /// T0 is not an enum, when value has no single named member, or when that member has no
            /// such attribute.
            /// </summary>
            public static string GetXmlName(T0 value)
            {
                System.Type enumType = typeof(T0);
                if (!enumType.IsEnum)
                {
                    return null;
                }
                // ToString gives the member name for a defined value. An undefined number or a
                // combined flags value prints as text that names no member, so GetMember finds
                // nothing and FirstOrDefault yields null.
                System.Reflection.MemberInfo member = enumType.GetMember(value.ToString()).FirstOrDefault();
                if (member == null)
                {
                    return null;
                }
                // Only attributes declared on the member itself are read (inherit is false), and
                // the first XmlEnumAttribute found supplies the name.
                XmlEnumAttribute attribute = member.GetCustomAttributes(false).OfType<XmlEnumAttribute>().FirstOrDefault();
                if (attribute == null)
                {
                    return null;
                }
                return attribute.Name;
            }
            /// <summary>
            /// Finds the member whose XML name equals xmlName. string.Equals compares ordinally and
            /// is case-sensitive, so a name that differs only in letter case does not match.
            /// </summary>
            public static T0 ParseXmlName(string xmlName)
            {
                // Enum.GetValues throws ArgumentException when T0 is not an enum, unlike
                // GetXmlName, which returns null in that case.
                System.Array values = System.Enum.GetValues(typeof(T0));
                // A null name skips the search, since calling Equals on it would throw, and goes
                // straight to the fallback.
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
                // Fallback for a null or unmatched name: the loop returns the first element of
                // GetValues. GetValues sorts values by their unsigned numeric value, so the member
                // with the smallest value wins, not necessarily the first one declared.
                foreach (T0 value in values)
                {
                    return value;
                }
                // Reached only when the enum defines no members, because otherwise the loop above
                // returns.
                throw new System.InvalidOperationException();
            }
        }
        /// <summary>
        /// Writes the engine access flags as the lowercase tokens wo, rw or ro. Any other flag
        /// value, including combinations, is written as ro, the same token used for ERo.
        /// </summary>
        private static string AccessFlagsToString(EcEniEngine.EcInfoOdAccessFlags flags)
        {
            switch (flags)
            {
                case EcEniEngine.EcInfoOdAccessFlags.EWo:
                    return "wo";
                case EcEniEngine.EcInfoOdAccessFlags.ERw:
                    return "rw";
                case EcEniEngine.EcInfoOdAccessFlags.ERo:
                    return "ro";
                default:
                    return "ro";
            }
        }
        /// <summary>
        /// Reads the tokens written by AccessFlagsToString. Matching is exact and case-sensitive:
        /// null, an empty string or a different spelling such as RW all yield ERo, so a read-only
        /// result looks the same as unrecognized text.
        /// </summary>
        private EcEniEngine.EcInfoOdAccessFlags StringToAccessFlags(string text)
        {
            if (text == "wo")
            {
                return EcEniEngine.EcInfoOdAccessFlags.EWo;
            }
            else if (text == "ro")
            {
                return EcEniEngine.EcInfoOdAccessFlags.ERo;
            }
            else if (text == "rw")
            {
                return EcEniEngine.EcInfoOdAccessFlags.ERw;
            }
            else
            {
                return EcEniEngine.EcInfoOdAccessFlags.ERo;
            }
        }
        /// <summary>
        /// Converts an engine restriction to the XSD write restriction by a fixed pairing: EPreOp,
        /// ESafeOp, EOp, EPreOpSafeOp, EPreOpOp and ESafeOpOp take _1stParameter through
        /// _6thParameter, in that order. Every other value, including ENoRestrictions, gives
        /// NoRestriction.
        /// </summary>
        private static EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions RestrictionsToWriteRestrictions(EcEniEngine.EcInfoOdAccessRestrictions restrictions)
        {
            switch (restrictions)
            {
                case EcEniEngine.EcInfoOdAccessRestrictions.EPreOp:
                    return EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._1stParameter;
                case EcEniEngine.EcInfoOdAccessRestrictions.ESafeOp:
                    return EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._2ndParameter;
                case EcEniEngine.EcInfoOdAccessRestrictions.EOp:
                    return EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._3rdParameter;
                case EcEniEngine.EcInfoOdAccessRestrictions.EPreOpSafeOp:
                    return EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._4thParameter;
                case EcEniEngine.EcInfoOdAccessRestrictions.EPreOpOp:
                    return EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._5thParameter;
                case EcEniEngine.EcInfoOdAccessRestrictions.ESafeOpOp:
                    return EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._6thParameter;
                default:
                    return EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions.NoRestriction;
            }
        }  
        /// <summary>
        /// Inverse of RestrictionsToWriteRestrictions over the same six pairs, e.g. _5thParameter
        /// becomes EPreOpOp. NoRestriction and any unlisted value give ENoRestrictions, so those
        /// six plus the no-restriction case round-trip unchanged.
        /// </summary>
        private EcEniEngine.EcInfoOdAccessRestrictions WriteRestrictionsToEsi(EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions restrictions)
        {
            switch (restrictions)
            {
                case EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._1stParameter:
                    return EcEniEngine.EcInfoOdAccessRestrictions.EPreOp;
                case EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._2ndParameter:
                    return EcEniEngine.EcInfoOdAccessRestrictions.ESafeOp;
                case EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._3rdParameter:
                    return EcEniEngine.EcInfoOdAccessRestrictions.EOp;
                case EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._4thParameter:
                    return EcEniEngine.EcInfoOdAccessRestrictions.EPreOpSafeOp;
                case EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._5thParameter:
                    return EcEniEngine.EcInfoOdAccessRestrictions.EPreOpOp;
                case EcEniEngine.Xsd.Generated.AccessTypeWriteRestrictions._6thParameter:
                    return EcEniEngine.EcInfoOdAccessRestrictions.ESafeOpOp;
                default:
                    return EcEniEngine.EcInfoOdAccessRestrictions.ENoRestrictions;
            }
        }  
        /// <summary>
        /// Read-side twin of RestrictionsToWriteRestrictions with the same six pairings. Both
        /// directions share one engine restriction enum, so the same value can feed either writer.
        /// </summary>
        private static EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions RestrictionsToReadRestrictions(EcEniEngine.EcInfoOdAccessRestrictions restrictions)
        {
            switch (restrictions)
            {
                case EcEniEngine.EcInfoOdAccessRestrictions.EPreOp:
                    return EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._1stParameter;
                case EcEniEngine.EcInfoOdAccessRestrictions.ESafeOp:
                    return EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._2ndParameter;
                case EcEniEngine.EcInfoOdAccessRestrictions.EOp:
                    return EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._3rdParameter;
                case EcEniEngine.EcInfoOdAccessRestrictions.EPreOpSafeOp:
                    return EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._4thParameter;
                case EcEniEngine.EcInfoOdAccessRestrictions.EPreOpOp:
                    return EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._5thParameter;
                case EcEniEngine.EcInfoOdAccessRestrictions.ESafeOpOp:
                    return EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._6thParameter;
                default:
                    return EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions.NoRestriction;
            }
        }  
        /// <summary>
        /// Inverse of RestrictionsToReadRestrictions; like WriteRestrictionsToEsi, it maps
        /// NoRestriction and any unlisted XSD value to ENoRestrictions.
        /// </summary>
        private EcEniEngine.EcInfoOdAccessRestrictions ReadRestrictionsToEsi(EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions restrictions)
        {
            switch (restrictions)
            {
                case EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._1stParameter:
                    return EcEniEngine.EcInfoOdAccessRestrictions.EPreOp;
                case EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._2ndParameter:
                    return EcEniEngine.EcInfoOdAccessRestrictions.ESafeOp;
                case EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._3rdParameter:
                    return EcEniEngine.EcInfoOdAccessRestrictions.EOp;
                case EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._4thParameter:
                    return EcEniEngine.EcInfoOdAccessRestrictions.EPreOpSafeOp;
                case EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._5thParameter:
                    return EcEniEngine.EcInfoOdAccessRestrictions.EPreOpOp;
                case EcEniEngine.Xsd.Generated.AccessTypeReadRestrictions._6thParameter:
                    return EcEniEngine.EcInfoOdAccessRestrictions.ESafeOpOp;
                default:
                    return EcEniEngine.EcInfoOdAccessRestrictions.ENoRestrictions;
            }
        }
    }
}
