// Hidden string tables of the older project classes: like Localization.Messages, every entry
// is its own name.
namespace EcResources
{
    internal static partial class Resources
    {
        /// <summary>
        /// Each value comes from nameof, so it is exactly the constant's own name. Renaming a
        /// constant changes the string it stands for, and any text keyed by the old name no longer
        /// matches it.
        /// </summary>
        public const string EMIS_LOAD_ERROR = nameof(EMIS_LOAD_ERROR);
        public const string EMI_DEFAULT_DESCRIPTION = nameof(EMI_DEFAULT_DESCRIPTION);
        public const string EMI_DEFAULT_NAME = nameof(EMI_DEFAULT_NAME);
        public const string EMI_EXPORT_ERROR = nameof(EMI_EXPORT_ERROR);
        public const string EMI_LOAD_ERROR = nameof(EMI_LOAD_ERROR);
        public const string EMI_PROPERTY_NOT_FOUND_EXCEPTION = nameof(EMI_PROPERTY_NOT_FOUND_EXCEPTION);
        public const string EMI_SAVE_ERROR = nameof(EMI_SAVE_ERROR);
        public const string RK_CORE_ECINVALIDPARAM = nameof(RK_CORE_ECINVALIDPARAM);
        public const string RK_CORE_IGUI_ALPHANUM = nameof(RK_CORE_IGUI_ALPHANUM);
        public const string RK_CORE_IGUI_AL_NUM = nameof(RK_CORE_IGUI_AL_NUM);
        public const string XML_DESCRIPTION_FIELD = nameof(XML_DESCRIPTION_FIELD);
        public const string XML_EMI_NAME = nameof(XML_EMI_NAME);
        public const string XML_EMI_SCHEMA_URI = nameof(XML_EMI_SCHEMA_URI);
        public const string XML_FIXED_FIELD = nameof(XML_FIXED_FIELD);
        public const string XML_GROUP_NAME = nameof(XML_GROUP_NAME);
        public const string XML_HASH_FIELD = nameof(XML_HASH_FIELD);
        public const string XML_IMAGEDATA_FIELD = nameof(XML_IMAGEDATA_FIELD);
        public const string XML_IS_READONLY_FILE_FIELD = nameof(XML_IS_READONLY_FILE_FIELD);
        public const string XML_LANGUAGE_ID = nameof(XML_LANGUAGE_ID);
        public const string XML_NAME_FIELD = nameof(XML_NAME_FIELD);
        public const string XML_PROPERTY_NAME = nameof(XML_PROPERTY_NAME);
        public const string XML_SORTID_FIELD = nameof(XML_SORTID_FIELD);
        public const string XML_VISIBLE_FIELD = nameof(XML_VISIBLE_FIELD);
        public const string XML_XMLNS_FIELD = nameof(XML_XMLNS_FIELD);
    }
}

namespace SeldaLor.UpgradeV30.SeldaLor
{
    /// <summary>
    /// Same pattern as Resources: every value is its member name, so a rename is also a change of
    /// value.
    /// </summary>
    internal static class EcStrings
    {
        public const string Deserialize = nameof(Deserialize);
        public const string GenerateHash_EcTypeSerializer_Passed_Object_is_null = nameof(GenerateHash_EcTypeSerializer_Passed_Object_is_null);
    }
}

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    /// <summary>
    /// Values equal the member names. Entries are used as keys by their text, so spelling and case
    /// are part of each value.
    /// </summary>
    internal static class CmStringResources
    {
        public const string CannotExportEmi = nameof(CannotExportEmi);
        public const string CannotLoadEmi = nameof(CannotLoadEmi);
        public const string CannotSaveEmi = nameof(CannotSaveEmi);
        public const string DefaultEmiDescription = nameof(DefaultEmiDescription);
        public const string DefaultEmiName = nameof(DefaultEmiName);
        public const string ErrorMessageEmiPropertyNotFound = nameof(ErrorMessageEmiPropertyNotFound);
        public const string ExceptionDescription = nameof(ExceptionDescription);
        public const string XmlGDefaultValue = nameof(XmlGDefaultValue);
        public const string XmlGFixed = nameof(XmlGFixed);
        public const string XmlGVisible = nameof(XmlGVisible);
        public const string XmlTDescription = nameof(XmlTDescription);
        public const string XmlTEmi = nameof(XmlTEmi);
        public const string XmlTEmiReadOnly = nameof(XmlTEmiReadOnly);
        public const string XmlTGroup = nameof(XmlTGroup);
        public const string XmlTHash = nameof(XmlTHash);
        public const string XmlTImageData16x14 = nameof(XmlTImageData16x14);
        public const string XmlTLanguageId = nameof(XmlTLanguageId);
        public const string XmlTMaximum = nameof(XmlTMaximum);
        public const string XmlTMinimum = nameof(XmlTMinimum);
        public const string XmlTName = nameof(XmlTName);
        public const string XmlTProperty = nameof(XmlTProperty);
        public const string XmlTSortId = nameof(XmlTSortId);
        public const string XmlTValue = nameof(XmlTValue);
        public const string XmlTxType = nameof(XmlTxType);
        public const string XmlTxVersion = nameof(XmlTxVersion);
        public const string XmlValue4 = nameof(XmlValue4);
    }

    /// <summary>
    /// The members are used as they stand, each value being its own name, including spelling.
    /// </summary>
    internal static class EcConstStrings
    {
        public const string B_I = nameof(B_I);
        public const string I_B = nameof(I_B);
        public const string I_I = nameof(I_I);
        public const string I_P = nameof(I_P);
        public const string NA = nameof(NA);
        public const string O_I = nameof(O_I);
        public const string O_P = nameof(O_P);
        public const string O_S = nameof(O_S);
        public const string P_I = nameof(P_I);
        public const string P_P = nameof(P_P);
        public const string P_S = nameof(P_S);
        public const string S_I = nameof(S_I);
        public const string S_O = nameof(S_O);
        public const string S_P = nameof(S_P);
        public const string S_S = nameof(S_S);
        public const string Unkown = nameof(Unkown);
    }

    /// <summary>
    /// As in the other tables, each value is the identifier itself, not a display text.
    /// </summary>
    internal static class AliasTokenResources
    {
        public const string TokenBoolean = nameof(TokenBoolean);
        public const string TokenString = nameof(TokenString);
        public const string TokenUint32 = nameof(TokenUint32);
        public const string ValueOne = nameof(ValueOne);
        public const string ValueTrue = nameof(ValueTrue);
    }

    /// <summary>
    /// Each value is the member's name; renaming a member alters the string a lookup receives.
    /// </summary>
    internal static class EniMaster
    {
        public const string CI = nameof(CI);
        public const string INIT_CMD_RETRIES = nameof(INIT_CMD_RETRIES);
    }

    /// <summary>
    /// The value is the name of the constant.
    /// </summary>
    internal static class LocalSystem
    {
        public const string EC_ADAPTER = nameof(EC_ADAPTER);
    }

    /// <summary>
    /// Each constant holds its own name as its value.
    /// </summary>
    internal static class DCGrp
    {
        public const string CONTINUOUS_RUNTIME = nameof(CONTINUOUS_RUNTIME);
        public const string REF_CLK = nameof(REF_CLK);
        public const string SYNC_WINDOW = nameof(SYNC_WINDOW);
    }
}
