namespace EcEniEngine
{
    /// <summary>
    /// Element names and values of the configuration parts the engine writes in XML: each name is
    /// the constant's name without its leading E; the comparison operators also have their
    /// symbols. Two default names return their own names.
    /// </summary>
    public static class EcSchemaConstants
    {
        /// <summary>
        /// Lower-case literals, the form XML Schema uses for booleans.
        /// </summary>
        public const string EBooleanFalse = "false";
        public const string EBooleanTrue = "true";
        public const string ECount = "Count";
        public const string ECycleCounter = "CycleCounter";
        public const string ECycleTimeUs = "CycleTimeUs";
        public const string EDaq = "Daq";
        public const string EDuration = "Duration";
        /// <summary>
        /// nameof yields the identifier itself, so renaming this constant changes the text written
        /// to XML.
        /// </summary>
        public const string EEciLinkLayerNameDefault = nameof(EEciLinkLayerNameDefault);
        public const string EEnable = "Enable";
        /// <summary>
        /// Also nameof: the stored text changes whenever the identifier is renamed.
        /// </summary>
        public const string EEniMotionPath = nameof(EEniMotionPath);
        public const string EFile = "File";
        public const string EFormat = "Format";
        public const string EFormatCsv = "Csv";
        public const string EFormatMdf = "Mdf";
        /// <summary>
        /// Same text as EUnknown, so a comparison by value cannot tell the two apart.
        /// </summary>
        public const string EFormatUnknown = "Unknown";
        public const string ELeftVariable = "LeftVariable";
        public const string EName = "Name";
        public const string EOperator = "Operator";
        public const string ERealTimestamp = "RealTimestamp";
        public const string ERightValue = "RightValue";
        public const string ERightVariable = "RightVariable";
        public const string ESampleRate = "SampleRate";
        public const string ESettings = "Settings";
        public const string EStart = "Start";
        public const string ETriggerEqual = "Equal";
        /// <summary>
        /// Each Cmp constant holds the operator symbol for the trigger name declared just above it.
        /// </summary>
        public const string ETriggerEqualCmp = "==";
        public const string ETriggerGreater = "Greater";
        public const string ETriggerGreaterCmp = ">";
        public const string ETriggerGreaterOrEqual = "GreaterOrEqual";
        public const string ETriggerGreaterOrEqualCmp = ">=";
        public const string ETriggerNotEqual = "NotEqual";
        public const string ETriggerNotEqualCmp = "!=";
        public const string ETriggerSmaller = "Smaller";
        public const string ETriggerSmallerCmp = "<";
        public const string ETriggerSmallerOrEqual = "SmallerOrEqual";
        public const string ETriggerSmallerOrEqualCmp = "<=";
        public const string ETriggers = "s";
        public const string EUnknown = "Unknown";
        public const string EVariable = "Variable";
        public const string EVariableTrigger = "VariableTrigger";
        public const string EVariableVariableTrigger = "VariableVariableTrigger";
        public const string EVariables = "Variables";
    }
}
