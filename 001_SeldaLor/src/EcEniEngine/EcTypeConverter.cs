using System;
using System.Globalization;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using EcResources;

namespace EcEniEngine
{
    /// <summary>
    /// Stateless converter between object dictionary values for the two dictionary kinds (Coe and
    /// Soe) and their byte, index, text and hex forms. Each Coe method has a Soe twin with the same
    /// logic, so a change to one usually belongs in the other too.
    /// </summary>
    public class EcTypeConverter
    {
        #region Constants, Fields

        /// <summary>
        /// The order matters: "true" is index 0 and "false" is index 1. The bool branches of
        /// ConvertCoeOdEntry and EnumConversion depend on that order, so reordering these entries
        /// swaps every displayed and written boolean.
        /// </summary>
        public static readonly List<EcEniCoeOdEnumConstant> BoolConstants = 
            new List<EcEniCoeOdEnumConstant>() 
            { 
                new EcEniCoeOdEnumConstant() { Name = Ec.Css("<CRAB.IORecipeMapping.true>"), Value = 1 } ,
                new EcEniCoeOdEnumConstant() { Name = Ec.Css("<CRAB.IORecipeMapping.false>"), Value = 0 }
            };

        /// <summary>
        /// Same order as BoolConstants: "true" first at index 0 and "false" at index 1. The Soe
        /// bool paths rely on those positions.
        /// </summary>
        public static readonly List<EcEniSoeOdEnumConstant> BoolConstantsSoe =
            new List<EcEniSoeOdEnumConstant>() 
            { 
                new EcEniSoeOdEnumConstant() { Name = Ec.Css("<CRAB.IORecipeMapping.true>"), Value = 1 } ,
                new EcEniSoeOdEnumConstant() { Name = Ec.Css("<CRAB.IORecipeMapping.false>"), Value = 0 }
            };


        #endregion

        #region Value conversions

        /// <summary>
        /// Retrieves a list with possible Enum Constants for a certain COE OD entry.
        /// </summary>
        /// <param name="coeEntry">A COE OD entry.</param>
        /// <returns>A list with possible Enum Constants.</returns>
        public static IEnumerable<EcEniCoeOdEnumConstant> ConvertEnumConstants(EcEniCoeOdEntry coeEntry)
        {
            // Stays null when the entry has neither an enum description nor a bool/bit type, so
            // such entries return null rather than an empty list.
            List<EcEniCoeOdEnumConstant> constants = null;
            if (null == coeEntry)
            {
                return null;
            }
            // An explicit enum description wins over the bool fallback, even when the entry's type
            // is boolean or bit.
            if (null != coeEntry.CoeOdEnumDescription)
            {
                constants = coeEntry.CoeOdEnumDescription.Constants;
            }
            else if (coeEntry.Value.Type == EcEniCoeOdDataType.EBoolean || coeEntry.Value.Type == EcEniCoeOdDataType.EBit)
            {
                constants = BoolConstants;
            }
            if (null != constants)
            {
                // The caller gets fresh copies of the constants. Editing a returned item does not
                // touch the entry's description or the shared BoolConstants list.
                return (from c in constants select new EcEniCoeOdEnumConstant() { Name = c.Name, Value = c.Value }).ToList();
            }
            return null;
        }


        /// <summary>
        /// Retrieves a list with possible Enum Constants for a certain SOE OD entry.
        /// </summary>
        /// <param name="soeEntry">A SOE OD entry.</param>
        /// <returns>A list with possible Enum Constants.</returns>
        public static IEnumerable<EcEniSoeOdEnumConstant> ConvertEnumConstants(EcEniSoeOdObject soeEntry)
        {
            List<EcEniSoeOdEnumConstant> constants = null;
            if (null == soeEntry)
            {
                return null;
            }
            // An explicit enum description wins over the bool fallback, even for boolean or bit
            // types.
            if (null != soeEntry.SoeOdEnumDescription)
            {
                constants = soeEntry.SoeOdEnumDescription.Constants;
            }
            else if (soeEntry.Value.Type == EcEniSoeOdDataType.EBoolean || soeEntry.Value.Type == EcEniSoeOdDataType.EBit)
            {
                constants = BoolConstantsSoe;
            }
            if (null != constants)
            {
                // The caller gets fresh copies, so neither the description nor BoolConstantsSoe
                // can be changed through the result.
                return (from c in constants select new EcEniSoeOdEnumConstant() { Name = c.Name, Value = c.Value }).ToList();
            }
            return null;
        }

        /// <summary>
        /// Converts an COE OD entry to its "readable" value which may be a special representation of the raw value like text
        /// strings for enum values.
        /// </summary>
        /// <param name="coeEntry">A COE OD entry.</param>
        /// <returns>The "readable" value or <b>null</b> if the input is <b>null</b>.</returns>
        public static object ConvertCoeOdEntry(EcEniCoeOdEntry coeEntry)
        {
            // For a bool or enum entry the result is a list index into the constants, not the raw
            // value. For other types it is the typed value, a string, or the raw bytes.
            if (null == coeEntry)
            {
                return null;
            }
            // Returns an index into BoolConstants: true gives 0 and false gives 1, matching that
            // list's order.
            if (coeEntry.Value.Type == EcEniCoeOdDataType.EBoolean || coeEntry.Value.Type == EcEniCoeOdDataType.EBit)
            {
                return (coeEntry.Value.BooleanValue) ? 0 : 1;
            }
            else if (null != coeEntry.CoeOdEnumDescription)
            {
                EcEniCoeOdValue value = coeEntry.Value;
                List<EcEniCoeOdEnumConstant> constants = coeEntry.CoeOdEnumDescription.Constants;
                long longValue;
                // The read width depends on how many constants exist, not on the entry's bit size.
                // Up to 255 constants reads one byte, up to 65535 reads two, and more reads four.
                // For example, a 3-constant enum stored in 2 bytes is still read as its low byte
                // only.
                if (constants.Count <= 255)
                {
                    longValue = value.Uint8Value;
                }
                else if (constants.Count <= 65535)
                {
                    longValue = value.Uint16Value;
                }
                else
                {
                    longValue = value.Uint32Value;
                }
                // If no constant matches the stored value, i keeps its start value and the index
                // one past the last constant is returned, so an unknown value stays recognizable.
                int i = constants.Count;
                int k = 0;
                foreach (EcEniCoeOdEnumConstant c in constants)
                {
                    if (c.Value == longValue)
                    {
                        i = k;
                        break;
                    }
                    ++k;
                }
                return i;
            }
            else if (null == coeEntry.Value.RawValue)
            {
                // No raw bytes yet. For scalar types, the value shown is the one a freshly built
                // zero value would have, so the editor starts from a type default.
                if (coeEntry.Value.Type >= EcEniCoeOdDataType.EBit1 && coeEntry.Value.Type <= EcEniCoeOdDataType.EReal64)
                {
                    // create a value with a type default value
                    EcEniCoeOdValue value = CreateNewCoeOdValue(coeEntry, 0);
                    if (null != value)
                    {
                        return value.Value;
                    }
                }
                // String and array types without data show as empty text rather than null.
                if (coeEntry.Value.Type >= EcEniCoeOdDataType.EVisibleString && coeEntry.Value.Type <= EcEniCoeOdDataType.EArrayOfInteger32)
                {
                    // these are all raw values
                    return string.Empty;
                }
            }
            else
            {
                // These range checks depend on the declaration order of EcEniCoeOdDataType.
                // Inserting a member between the bounds changes which types take this path.
                if (coeEntry.Value.Type >= EcEniCoeOdDataType.EByte && coeEntry.Value.Type <= EcEniCoeOdDataType.EReal64)
                {
                    return coeEntry.Value.Value;
                }
                if (coeEntry.Value.Type == EcEniCoeOdDataType.EVisibleString || coeEntry.Value.Type == EcEniCoeOdDataType.EUnicodeString)
                {
                    // Text types are decoded from the raw bytes. The flag selects Unicode decoding
                    // for EUnicodeString only.
                    return coeEntry.ConvertMasterString(coeEntry.Value.RawValue, coeEntry.Value.Type == EcEniCoeOdDataType.EUnicodeString);
                }
            }
            // Reached for types no branch handles, and for missing raw data outside both ranges.
            // In the second case this returns null.
            return coeEntry.Value.RawValue;
        }

        /// <summary>
        /// Converts an SOE OD entry to its "readable" value which may be a special representation of the raw value like text
        /// strings for enum values.
        /// </summary>
        /// <param name="soeEntry">A SOE OD entry.</param>
        /// <returns>The "readable" value or <b>null</b> if the input is <b>null</b>.</returns>
        public static object ConvertSoeOdEntry(EcEniSoeOdObject soeEntry)
        {
            if (null == soeEntry)
            {
                return null;
            }
            // Index into BoolConstantsSoe: true gives 0 and false gives 1.
            if (soeEntry.Value.Type == EcEniSoeOdDataType.EBoolean || soeEntry.Value.Type == EcEniSoeOdDataType.EBit)
            {
                return (soeEntry.Value.BooleanValue) ? 0 : 1;
            }
            else if (null != soeEntry.SoeOdEnumDescription)
            {
                EcEniSoeOdValue value = soeEntry.Value;
                List<EcEniSoeOdEnumConstant> constants = soeEntry.SoeOdEnumDescription.Constants;
                long longValue;
                // The width is chosen from the constant count, not the bit size: one byte up to
                // 255 constants, two bytes up to 65535, four bytes beyond that.
                if (constants.Count <= 255)
                {
                    longValue = value.Uint8Value;
                }
                else if (constants.Count <= 65535)
                {
                    longValue = value.Uint16Value;
                }
                else
                {
                    longValue = value.Uint32Value;
                }
                // An unmatched value gives the index one past the last constant, so it stays
                // recognizable.
                int i = constants.Count;
                int k = 0;
                foreach (EcEniSoeOdEnumConstant c in constants)
                {
                    if (c.Value == longValue)
                    {
                        i = k;
                        break;
                    }
                    ++k;
                }
                return i;
            }
            else if (null == soeEntry.Value.RawValue)
            {
                // No raw bytes: scalar types show the value of a freshly built zero value.
                if (soeEntry.Value.Type >= EcEniSoeOdDataType.EBit1 && soeEntry.Value.Type <= EcEniSoeOdDataType.EReal64)
                {
                    // create a value with a type default value
                    EcEniSoeOdValue value = CreateNewSoeOdValue(soeEntry, 0);
                    if (null != value)
                    {
                        return value.Value;
                    }
                }
                // String and array types without data show as empty text.
                if (soeEntry.Value.Type >= EcEniSoeOdDataType.EVisibleString && soeEntry.Value.Type <= EcEniSoeOdDataType.EArrayOfInteger32)
                {
                    // these are all raw values
                    return string.Empty;
                }
            }
            else
            {
                // These range checks depend on the declaration order of EcEniSoeOdDataType.
                if (soeEntry.Value.Type >= EcEniSoeOdDataType.EByte && soeEntry.Value.Type <= EcEniSoeOdDataType.EReal64)
                {
                    return soeEntry.Value.Value;
                }
                if (soeEntry.Value.Type == EcEniSoeOdDataType.EVisibleString || soeEntry.Value.Type == EcEniSoeOdDataType.EUnicodeString)
                {
                    return soeEntry.ConvertMasterString(soeEntry.Value.RawValue, soeEntry.Value.Type == EcEniSoeOdDataType.EUnicodeString);
                }
            }
            // For missing raw data outside both ranges, this returns null.
            return soeEntry.Value.RawValue;
        }

        /// <summary>
        /// Converts a number to a string using the configured number format.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The formatted value.</returns>
        private static string Number2StringConversion(object value)
        {
            // The smart and plain format strings are both resource lookups. Flipping
            // EnableSmartNumberToStringConversion changes every number that goes through here.
            if (EcEniEngineDefaults.EnableSmartNumberToStringConversion)
            {
                return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.formatSmart>"), value);
            }
            return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.formatPlain>"), value);
        }

        /// <summary>
        /// Converts an COE OD entry to its string representation.
        /// </summary>
        /// <param name="coeEntry">A COE OD entry.</param>
        /// <returns>The string representation or <b>null</b> if the input is <b>null</b>.</returns>
        public static string ConvertCoeOdEntryToString(EcEniCoeOdEntry coeEntry)
        {
            // A missing entry, value or raw data gives "-" in smart mode and an empty string
            // otherwise, never null.
            if (null == coeEntry || null == coeEntry.Value || null == coeEntry.Value.RawValue)
            {
                return EcEniEngineDefaults.EnableSmartNumberToStringConversion ? "-" : string.Empty;
            }
            if (null != coeEntry.CoeOdEnumDescription)
            {
                // ConvertCoeOdEntry gives the constant's list index here, not its numeric value.
                int i = (int)ConvertCoeOdEntry(coeEntry);

                if (i >= coeEntry.CoeOdEnumDescription.Constants.Count)
                {
                    // value out of range of enum constant; this check and return here is necessary because server sometimes returns
                    // unexpected/wrong values (e.g. value 2 for 2-byte unsigned enum) -> do not throw exception/crash but show string instead
                    return Ec.Css("<CRAB.CommonTypeConverter.unknownValue>");
                }

                // The numeric value of the constant is shown, not its name.
                // ConvertCoeOdEntryToStringForInitCmds is the method that maps to names.
                return coeEntry.CoeOdEnumDescription.Constants[(int)i].Value.ToString();
            }
            // Each case group must read the accessor whose width and sign match its type. A 24-bit
            // type goes through a 32-bit accessor and a 40-to-56-bit type through the 64-bit one.
            switch (coeEntry.Value.Type)
            {
                // Integers, which we have to force to be signed
                case EcEniCoeOdDataType.EInteger8:
                case EcEniCoeOdDataType.EInteger16:
                case EcEniCoeOdDataType.EInteger24:
                case EcEniCoeOdDataType.EInteger32:
                case EcEniCoeOdDataType.EInteger40:
                case EcEniCoeOdDataType.EInteger48:
                case EcEniCoeOdDataType.EInteger56:
                case EcEniCoeOdDataType.EInteger64:
                    {
                        #region Integers signed
                        // the conversion from +128 to -128 is a bit awkward, but it seems to work
                        if (coeEntry.Value.Type == EcEniCoeOdDataType.EInteger8)
                        {
                            // The signed accessor is used so that a stored byte 0x80 prints as
                            // -128, not 128.
                            return Number2StringConversion(coeEntry.Value.Int8Value);
                        }
                        if (coeEntry.Value.Type == EcEniCoeOdDataType.EInteger16)
                        {
                            return Number2StringConversion(coeEntry.Value.Int16Value);
                        }
                        if (coeEntry.Value.Type == EcEniCoeOdDataType.EInteger24 || coeEntry.Value.Type == EcEniCoeOdDataType.EInteger32)
                        {
                            return Number2StringConversion(coeEntry.Value.Int32Value);
                        }
                        if (coeEntry.Value.Type == EcEniCoeOdDataType.EInteger40 ||
                            coeEntry.Value.Type == EcEniCoeOdDataType.EInteger48 ||
                            coeEntry.Value.Type == EcEniCoeOdDataType.EInteger56 ||
                            coeEntry.Value.Type == EcEniCoeOdDataType.EInteger64)
                        {
                            return Number2StringConversion(coeEntry.Value.Int64Value);
                        }
                        // Not reached by the eight types above, because each of them returns
                        // earlier.
                        string val2 = coeEntry.Value.ToString();
                        long signedVal = long.Parse(val2);
                        return Number2StringConversion(signedVal);
                        #endregion Integers signed
                    }
                case EcEniCoeOdDataType.EUnsigned8:
                case EcEniCoeOdDataType.EUnsigned16:
                case EcEniCoeOdDataType.EUnsigned24:
                case EcEniCoeOdDataType.EUnsigned32:
                case EcEniCoeOdDataType.EUnsigned40:
                case EcEniCoeOdDataType.EUnsigned48:
                case EcEniCoeOdDataType.EUnsigned56:
                case EcEniCoeOdDataType.EUnsigned64:
                case EcEniCoeOdDataType.EByte:
                case EcEniCoeOdDataType.EWord:
                case EcEniCoeOdDataType.EDword:
                case EcEniCoeOdDataType.EBitArr8:
                case EcEniCoeOdDataType.EBitArr16:
                case EcEniCoeOdDataType.EBitArr32:
                case EcEniCoeOdDataType.ETimeOfDay:
                case EcEniCoeOdDataType.ETimeDifference:
                    {
                        #region Integers unsigned
                        // The value's default text is parsed back as ulong. Text that is not a
                        // plain unsigned integer throws FormatException out of this method.
                        string val2 = coeEntry.Value.ToString();
                        ulong unsignedVal = ulong.Parse(val2);
                        return Number2StringConversion(unsignedVal);
                        #endregion Integers unsigned
                    }
                case EcEniCoeOdDataType.EReal32:
                case EcEniCoeOdDataType.EReal64:
                    {
                        #region Reals
                        // NaN gets a resource text only in smart mode. Plain mode prints the
                        // value's own text.
                        if (EcEniEngineDefaults.EnableSmartNumberToStringConversion)
                        {
                            if ((coeEntry.Value.Type == EcEniCoeOdDataType.EReal32 && Single.IsNaN(coeEntry.Value.Real32Value)) ||
                                (coeEntry.Value.Type == EcEniCoeOdDataType.EReal64 && Double.IsNaN(coeEntry.Value.Real64Value)))
                            {
                                return Ec.Csn("<CRAB.CommonTypeConverter.NaN>");
                            }
                        }
                        return coeEntry.Value.ToString();
                        #endregion Reals
                    }
                case EcEniCoeOdDataType.EVisibleString:
                case EcEniCoeOdDataType.EUnicodeString:
                    {
                        #region Strings
                        return coeEntry.ConvertMasterString(coeEntry.Value.RawValue, coeEntry.Value.Type == EcEniCoeOdDataType.EUnicodeString);
                        #endregion Strings
                    }
                case EcEniCoeOdDataType.EBit1:
                case EcEniCoeOdDataType.EBit2:
                case EcEniCoeOdDataType.EBit3:
                case EcEniCoeOdDataType.EBit4:
                case EcEniCoeOdDataType.EBit5:
                case EcEniCoeOdDataType.EBit6:
                case EcEniCoeOdDataType.EBit7:
                case EcEniCoeOdDataType.EBit8:
                    {
                        #region Bits
                        // Bit fields of 1 to 8 bits all sit in a single byte and are shown as that
                        // byte's value.
                        byte b = coeEntry.Value.Uint8Value;
                        return Number2StringConversion(b);
                        #endregion Bits
                    }
                case EcEniCoeOdDataType.EOctetString:
                case EcEniCoeOdDataType.EArrayOfInteger16:
                case EcEniCoeOdDataType.EArrayOfInteger32:
                case EcEniCoeOdDataType.EArrayOfInteger8:
                case EcEniCoeOdDataType.EArrayOfUnsigned32:
                    {
                        #region Arrays
                        // Array and octet types print as space-separated two-digit hex. For
                        // example, bytes 0x0A and 0xFF give "0A FF".
                        byte[] raw = coeEntry.Value.RawValue;
                        string result = string.Empty;
                        foreach (byte item in raw)
                        {
                            result += item.ToString("X2");
                            result += " ";
                        }
                        return result.Trim();
                        #endregion
                    }
            }
            return coeEntry.Value.ToString();
        }

        /// <summary>
        /// Converts an SOE OD entry to its string representation.
        /// </summary>
        /// <param name="soeEntry">A SOE OD entry.</param>
        /// <returns>The string representation or <b>null</b> if the input is <b>null</b>.</returns>
        public static string ConvertSoeOdEntryToString(EcEniSoeOdObject soeEntry)
        {
            // Unlike the Coe version, this always returns "-" for missing data, whatever the smart
            // setting.
            if (null == soeEntry || null == soeEntry.Value || null == soeEntry.Value.RawValue)
            {
                return "-";
            }
            if (null != soeEntry.SoeOdEnumDescription)
            {
                // Enum index, not value (see ConvertSoeOdEntry).
                int i = (int)ConvertSoeOdEntry(soeEntry);

                if (i >= soeEntry.SoeOdEnumDescription.Constants.Count)
                {
                    // value out of range of enum constant; this check and return here is necessary because server sometimes returns
                    // unexpected/wrong values (e.g. value 2 for 2-byte unsigned enum) -> do not throw exception/crash but show string instead
                    return Ec.Css("<CRAB.CommonTypeConverter.unknownValue>");
                }

                return soeEntry.SoeOdEnumDescription.Constants[(int)i].Value.ToString();
            }
            // Soe output uses the formatDecHex resource with the same argument twice, so the text
            // can show one value in two notations.
            switch (soeEntry.Value.Type)
            {
                // Integers, which we have to force to be signed
                case EcEniSoeOdDataType.EInteger8:
                case EcEniSoeOdDataType.EInteger16:
                case EcEniSoeOdDataType.EInteger24:
                case EcEniSoeOdDataType.EInteger32:
                case EcEniSoeOdDataType.EInteger40:
                case EcEniSoeOdDataType.EInteger48:
                case EcEniSoeOdDataType.EInteger56:
                case EcEniSoeOdDataType.EInteger64:
                    {
                        #region Integers signed
                        // the conversion from +128 to -128 is a bit awkward, but it seems to work
                        if (soeEntry.Value.Type == EcEniSoeOdDataType.EInteger8)
                        {
                            // The Int8 accessor makes byte 0x80 format as -128.
                            return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.formatDecHex>"), soeEntry.Value.Int8Value, soeEntry.Value.Int8Value);
                        }
                        if (soeEntry.Value.Type == EcEniSoeOdDataType.EInteger16)
                        {
                            return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.formatDecHex>"), soeEntry.Value.Int16Value, soeEntry.Value.Int16Value);
                        }
                        if (soeEntry.Value.Type == EcEniSoeOdDataType.EInteger24 || soeEntry.Value.Type == EcEniSoeOdDataType.EInteger32)
                        {
                            return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.formatDecHex>"), soeEntry.Value.Int32Value, soeEntry.Value.Int32Value);
                        }
                        if (soeEntry.Value.Type == EcEniSoeOdDataType.EInteger40 ||
                            soeEntry.Value.Type == EcEniSoeOdDataType.EInteger48 ||
                            soeEntry.Value.Type == EcEniSoeOdDataType.EInteger56 ||
                            soeEntry.Value.Type == EcEniSoeOdDataType.EInteger64)
                        {
                            return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.formatDecHex>"), soeEntry.Value.Int64Value, soeEntry.Value.Int64Value);
                        }
                        string val2 = soeEntry.Value.ToString();
                        long signedVal = Int64.Parse(val2);
                        // Not reached by the signed types above, because each returns earlier.
                        return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.formatDecHex>"), val2, signedVal);
                        #endregion Integers signed
                    }
                case EcEniSoeOdDataType.EUnsigned8:
                case EcEniSoeOdDataType.EUnsigned16:
                case EcEniSoeOdDataType.EUnsigned24:
                case EcEniSoeOdDataType.EUnsigned32:
                case EcEniSoeOdDataType.EUnsigned40:
                case EcEniSoeOdDataType.EUnsigned48:
                case EcEniSoeOdDataType.EUnsigned56:
                case EcEniSoeOdDataType.EUnsigned64:
                case EcEniSoeOdDataType.EByte:
                case EcEniSoeOdDataType.EWord:
                case EcEniSoeOdDataType.EDword:
                case EcEniSoeOdDataType.EBitArr8:
                case EcEniSoeOdDataType.EBitArr16:
                case EcEniSoeOdDataType.EBitArr32:
                    {
                        #region Integers unsigned
                        // The unsigned types have no per-width accessor here. The value's text is
                        // parsed back as ulong and throws if it is not an unsigned integer.
                        string val2 = soeEntry.Value.ToString();
                        ulong unsignedVal = ulong.Parse(val2);
                        return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.formatDecHex>"), val2, unsignedVal);
                        #endregion Integers unsigned
                    }
                case EcEniSoeOdDataType.EVisibleString:
                case EcEniSoeOdDataType.EUnicodeString:
                    {
                        #region Strings
                        return soeEntry.ConvertMasterString(soeEntry.Value.RawValue, soeEntry.Value.Type == EcEniSoeOdDataType.EUnicodeString);
                        #endregion Strings
                    }
                case EcEniSoeOdDataType.EBit1:
                case EcEniSoeOdDataType.EBit2:
                case EcEniSoeOdDataType.EBit3:
                case EcEniSoeOdDataType.EBit4:
                case EcEniSoeOdDataType.EBit5:
                case EcEniSoeOdDataType.EBit6:
                case EcEniSoeOdDataType.EBit7:
                case EcEniSoeOdDataType.EBit8:
                    {
                        #region Bits
                        // A 1-to-8-bit field is read from a single byte.
                        byte b = soeEntry.Value.Uint8Value;
                        return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.formatDecHex>"), b, b);
                        #endregion Bits
                    }
                case EcEniSoeOdDataType.EOctetString:
                case EcEniSoeOdDataType.EArrayOfInteger16:
                case EcEniSoeOdDataType.EArrayOfInteger8:
                case EcEniSoeOdDataType.EArrayOfInteger32:
                case EcEniSoeOdDataType.EArrayOfUnsigned32:
                    {
                        #region Arrays
                        // Hex bytes separated by spaces, for example "0A FF".
                        byte[] raw = soeEntry.Value.RawValue;
                        string result = string.Empty;
                        foreach (byte item in raw)
                        {
                            result += item.ToString("X2");
                            result += " ";
                        }
                        return result.Trim();
                        #endregion
                    }
                // For types not listed, a value whose text starts with the DataF012String resource
                // text is treated as raw bytes and shown in hex. Anything else uses the value's
                // own text.
                default:
                {
                    #region Arrays
                    if (soeEntry.Value.ToString().StartsWith(Ec.Ccs("<SOE.SOE_DataType.DataF012String>")))
                    {
                        byte[] raw = soeEntry.Value.RawValue;
                        string result = string.Empty;
                        foreach (byte item in raw)
                        {
                            result += item.ToString("X2");
                            result += " ";
                        }
                        return result.Trim();
                    }
                    return soeEntry.Value.ToString();
                    #endregion
                }
            }
        }

        /// <summary>
        /// Looks  up a string representation for an enum value.
        /// </summary>
        /// <param name="d">The value to look up.</param>
        /// <param name="constants">The enum definition.</param>
        /// <returns>If a string representation is available; otherwise just the numerical value.</returns>
        private static string ConstantsValueMap(int d, IEnumerable<EcEniCoeOdEnumConstant> constants)
        {
            // The first constant with a matching value wins. Duplicate values map to the earliest
            // name.
            foreach (EcEniCoeOdEnumConstant item in constants)
            {
                if (item.Value == d)
                {
                    return item.Name;
                }
            }
            // An unknown value prints as its decimal number instead of failing.
            return d.ToString();
        }

        /// <summary>
        /// Looks  up a string representation for an enum value.
        /// </summary>
        /// <param name="d">The value to look up.</param>
        /// <param name="constants">The enum definition.</param>
        /// <returns>If a string representation is available; otherwise just the numerical value.</returns>
        private static string ConstantsValueMap(int d, IEnumerable<EcEniSoeOdEnumConstant> constants)
        {
            // The first matching constant wins, and an unmatched value prints as its decimal
            // number.
            foreach (EcEniSoeOdEnumConstant item in constants)
            {
                if (item.Value == d)
                {
                    return item.Name;
                }
            }
            return d.ToString();
        }

        /// <summary>
        /// Converts an COE OD entry to its string representation that can be entered in the
        /// initialization cmds.
        /// Differences to the normal string representation are e.g. that numbers are represented
        /// in normal and not scientific notation and enums are converted to their numerical values.
        /// </summary>
        /// <param name="coeEntry">A COE OD entry.</param>
        /// <param name="coeOdValue">The value to convert; has to have the same datatype as <paramref name="coeEntry"/>.</param>
        /// <returns>The string representation or <b>null</b> if the input is <b>null</b>.</returns>
        public static string ConvertCoeOdEntryToStringForInitCmds(EcEniCoeOdEntry coeEntry, EcEniCoeOdValue coeOdValue)
        {
            // Assert returns true when the condition fails, which is why the method bails out with
            // null on a true result.
            if (EcResources.Logger.InternalError.Assert(null != coeOdValue, Ec.Csn("<CRAB.CommonTypeConverter.valueNull>")))
            {
                return null;
            }
            if (null == coeEntry)
            {
                return null;
            }
            // The entry decides the type, but the data comes from coeOdValue. The two must share a
            // type, as the parameter doc requires.
            if (coeEntry.Value.Type == EcEniCoeOdDataType.EBoolean || coeEntry.Value.Type == EcEniCoeOdDataType.EBit)
            {
                // True maps to value 1 and false to 0 here, so the result is a name from
                // BoolConstants, not its index.
                return ConstantsValueMap(coeOdValue.BooleanValue ? 1 : 0, BoolConstants);
            }
            else if (null != coeEntry.CoeOdEnumDescription)
            {
                List<EcEniCoeOdEnumConstant> constants = coeEntry.CoeOdEnumDescription.Constants;
                long longValue;
                // The same count-based width rule as ConvertCoeOdEntry: up to 255 constants reads
                // one byte, up to 65535 reads two, more reads four.
                if (constants.Count <= 255)
                {
                    longValue = coeOdValue.Uint8Value;
                }
                else if (constants.Count <= 65535)
                {
                    longValue = coeOdValue.Uint16Value;
                }
                else
                {
                    longValue = coeOdValue.Uint32Value;
                }
                // The cast to int keeps a Uint32 value above int.MaxValue only as a negative
                // number, which then matches no constant and prints as that negative number.
                return ConstantsValueMap((int)longValue, constants);
            }
            else if (coeEntry.Value.Type == EcEniCoeOdDataType.EOctetString ||
                coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger16 ||
                coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger8 ||
                coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger32 ||
                coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfUnsigned32)
            {
                // Arrays become space-separated hex here. A null RawValue gives an empty string.
                return ConvertByteArrayToString(coeOdValue.RawValue);
            }
            return coeOdValue.ToString();
        }

        /// <summary>
        /// Converts an SOE OD entry to its string representation that can be entered in the
        /// initialization cmds.
        /// Differences to the normal string representation are e.g. that numbers are represented
        /// in normal and not scientific notation and enums are converted to their numerical values.
        /// </summary>
        /// <param name="soeEntry">A SOE OD entry.</param>
        /// <param name="soeOdValue">The value to convert; has to have the same datatype as <paramref name="soeEntry"/>.</param>
        /// <returns>The string representation or <b>null</b> if the input is <b>null</b>.</returns>
        public static string ConvertSoeOdEntryToStringForInitCmds(EcEniSoeOdObject soeEntry, EcEniSoeOdValue soeOdValue)
        {
            // Assert returns true on failure, so null comes back when soeOdValue is missing.
            if (EcResources.Logger.InternalError.Assert(null != soeOdValue, Ec.Csn("<CRAB.CommonTypeConverter.valueNull>")))
            {
                return null;
            }
            if (null == soeEntry)
            {
                return null;
            }
            if (soeEntry.Value.Type == EcEniSoeOdDataType.EBoolean || soeEntry.Value.Type == EcEniSoeOdDataType.EBit)
            {
                // The Soe bool path maps against the Coe BoolConstants list. The names are built
                // from the same resource keys as BoolConstantsSoe.
                return ConstantsValueMap(soeOdValue.BooleanValue ? 1 : 0, BoolConstants);
            }
            else if (null != soeEntry.SoeOdEnumDescription)
            {
                List<EcEniSoeOdEnumConstant> constants = soeEntry.SoeOdEnumDescription.Constants;
                long longValue;
                // Count-based width rule: up to 255 constants reads one byte, up to 65535 reads
                // two, more reads four.
                if (constants.Count <= 255)
                {
                    longValue = soeOdValue.Uint8Value;
                }
                else if (constants.Count <= 65535)
                {
                    longValue = soeOdValue.Uint16Value;
                }
                else
                {
                    longValue = soeOdValue.Uint32Value;
                }
                // Values beyond int.MaxValue arrive negative after the cast and fall through to
                // their number text.
                return ConstantsValueMap((int)longValue, constants);
            }
            else if (soeEntry.Value.Type == EcEniSoeOdDataType.EOctetString || 
                soeEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger16 || 
                soeEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger8 || 
                soeEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger32 || 
                soeEntry.Value.Type == EcEniSoeOdDataType.EArrayOfUnsigned32)
            {
                return ConvertByteArrayToString(soeOdValue.RawValue);
            }
            return soeOdValue.ToString();
        }

        /// <summary>
        /// Converts the given COE  OD entry to a descriptive string of the data type.
        /// </summary>
        /// <param name="coeEntry">A COE  OD entry.</param>
        /// <returns>The type of the given entry as string.</returns>
        public static string ConvertCoeOdEntryToType(EcEniCoeOdEntry coeEntry)
        {
            if (null == coeEntry)
            {
                return string.Empty;
            }
            // Any enum entry gets the single coeType resource text, whatever its storage type.
            if (null != coeEntry.CoeOdEnumDescription)
            {
                return Ec.Csn("<CRAB.CommonTypeConverter.coeType>");
            }
            if (null != coeEntry.Value)
            {
                if (coeEntry.Value.Type == EcEniCoeOdDataType.EVisibleString ||
                coeEntry.Value.Type == EcEniCoeOdDataType.EOctetString ||
                coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger8)
                {
                    // These types have one byte per element, so the element count is BitSize / 8.
                    // For example, a 64-bit octet string gives 8.
                    return EcEniCoeOdDataTypeHelper.GetName(coeEntry.Value.Type, (int)coeEntry.BitSize / 8);
                }
                if (coeEntry.Value.Type == EcEniCoeOdDataType.EUnicodeString ||
                    coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger16)
                {
                    // Two bytes per element. For example, BitSize 64 gives 64 / 8 / 2 = 4
                    // elements.
                    return EcEniCoeOdDataTypeHelper.GetName(coeEntry.Value.Type, (int)coeEntry.BitSize / 8 / 2);
                }
                if (coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger32 ||
                    coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfUnsigned32)
                {
                    // Four bytes per element. For example, BitSize 128 gives 128 / 8 / 4 = 4
                    // elements.
                    return EcEniCoeOdDataTypeHelper.GetName(coeEntry.Value.Type, (int)coeEntry.BitSize / 8 / 4);
                }
            }
            if (null == coeEntry.Value)
            {
                return string.Empty;
            }
            // Scalar types pass 0 as the length argument.
            return EcEniCoeOdDataTypeHelper.GetName(coeEntry.Value.Type, 0);
        }

        #endregion Value conversions

        #region Value creation

        /// <summary>
        /// Creates a new value, which is valid for the given COE OD entry.
        /// </summary>
        /// <remarks>Internal function for <see cref="CreateNewCoeOdValue"/></remarks>
        /// <param name="d">The COE OD entry.</param>
        /// <param name="f">The value to write.</param>
        /// <returns>The new  value or <b>null</b> if no value could be created.</returns>
        private static EcEniCoeOdValue NumberConversion(EcEniCoeOdEntry d, object f)
        {
            // Builds a new value of the entry's type and never changes the entry itself.
            // Convert.ToX throws OverflowException for out-of-range input and FormatException for
            // bad text. CreateNewCoeOdValue catches only the FormatException.
            EcEniCoeOdValue g = new EcEniCoeOdValue { Type = d.Value.Type };
            bool success = false;
            #region Unsigned
            // The type blocks below are independent ifs, not an else chain. Each relies on the
            // enum order, so the ranges must not overlap.
            if (d.Value.Type >= EcEniCoeOdDataType.EByte &&
                d.Value.Type <= EcEniCoeOdDataType.EDword)
            {
                if (d.Value.Type == EcEniCoeOdDataType.EByte)
                {
                    success = g.SetUint(Convert.ToByte(f), 1);
                }
                if (d.Value.Type == EcEniCoeOdDataType.EWord)
                {
                    success = g.SetUint(Convert.ToUInt16(f), 2);
                }
                if (d.Value.Type == EcEniCoeOdDataType.EDword)
                {
                    success = g.SetUint(Convert.ToUInt32(f), 4);
                }
            }

            // ETimeOfDay and ETimeDifference are added explicitly because they lie outside the
            // EUnsigned8 to EUnsigned64 range. Both are stored as 8 bytes.
            if ((d.Value.Type >= EcEniCoeOdDataType.EUnsigned8 &&
                d.Value.Type <= EcEniCoeOdDataType.EUnsigned64) ||
                d.Value.Type == EcEniCoeOdDataType.ETimeOfDay ||
                d.Value.Type == EcEniCoeOdDataType.ETimeDifference)
            {
                if (d.Value.Type == EcEniCoeOdDataType.EUnsigned8)
                {
                    success = g.SetUint(Convert.ToByte(f), 1);
                }
                if (d.Value.Type == EcEniCoeOdDataType.EUnsigned16)
                {
                    success = g.SetUint(Convert.ToUInt16(f), 2);
                }
                // 24-bit types are stored in 4 bytes. A value of 0x1000000 still converts, because
                // only ToUInt32's range is checked.
                if (d.Value.Type == EcEniCoeOdDataType.EUnsigned24 ||
                    d.Value.Type == EcEniCoeOdDataType.EUnsigned32)
                {
                    success = g.SetUint(Convert.ToUInt32(f), 4);
                }
                // 40-to-56-bit types are stored in 8 bytes and range-checked as 64-bit only.
                if (d.Value.Type == EcEniCoeOdDataType.EUnsigned40 ||
                    d.Value.Type == EcEniCoeOdDataType.EUnsigned48 ||
                    d.Value.Type == EcEniCoeOdDataType.EUnsigned56 ||
                    d.Value.Type == EcEniCoeOdDataType.EUnsigned64 ||
                    d.Value.Type == EcEniCoeOdDataType.ETimeOfDay ||
                    d.Value.Type == EcEniCoeOdDataType.ETimeDifference)
                {
                    success = g.SetUint(Convert.ToUInt64(f), 8);
                }
            }

            if (d.Value.Type >= EcEniCoeOdDataType.EBitArr8 &&
                d.Value.Type <= EcEniCoeOdDataType.EBitArr32)
            {
                if (d.Value.Type == EcEniCoeOdDataType.EBitArr8)
                {
                    success = g.SetUint(Convert.ToByte(f), 1);
                }
                if (d.Value.Type == EcEniCoeOdDataType.EBitArr16)
                {
                    success = g.SetUint(Convert.ToUInt16(f), 2);
                }
                if (d.Value.Type == EcEniCoeOdDataType.EBitArr32)
                {
                    success = g.SetUint(Convert.ToUInt32(f), 4);
                }
            }
            #endregion Unsigned

            #region Signed
            if (d.Value.Type >= EcEniCoeOdDataType.EInteger8 &&
                d.Value.Type <= EcEniCoeOdDataType.EInteger64)
            {
                if (d.Value.Type == EcEniCoeOdDataType.EInteger8)
                {
                    success = g.SetInt(Convert.ToSByte(f), 1);
                }
                if (d.Value.Type == EcEniCoeOdDataType.EInteger16)
                {
                    success = g.SetInt(Convert.ToInt16(f), 2);
                }
                // A 24-bit signed value takes 4 bytes and accepts any int, not just the 24-bit
                // range.
                if (d.Value.Type == EcEniCoeOdDataType.EInteger24 ||
                    d.Value.Type == EcEniCoeOdDataType.EInteger32)
                {
                    success = g.SetInt(Convert.ToInt32(f), 4);
                }
                if (d.Value.Type == EcEniCoeOdDataType.EInteger40 ||
                    d.Value.Type == EcEniCoeOdDataType.EInteger48 ||
                    d.Value.Type == EcEniCoeOdDataType.EInteger56 ||
                    d.Value.Type == EcEniCoeOdDataType.EInteger64)
                {
                    success = g.SetInt(Convert.ToInt64(f), 8);
                }
                    
            }
            #endregion Signed

            #region Floating point
            if (d.Value.Type >= EcEniCoeOdDataType.EReal32 &&
                d.Value.Type <= EcEniCoeOdDataType.EReal64)
            {
                if (d.Value.Type == EcEniCoeOdDataType.EReal32)
                {
                    // A boxed float is taken directly. Any other input goes through its text and
                    // the current culture's float parsing. For example, "1,5" parses as 1.5 only
                    // where the comma is the decimal separator.
                    if (f is float)
                    {
                        g.Real32Value = (float)f;
                        success = true;
                    }
                    else
                    {
                        float result;
                        // A failed parse leaves success false, so the method returns null instead
                        // of throwing.
                        if (float.TryParse(f.ToString(), out result))
                        {
                            g.Real32Value = result;
                            success = true;
                        }
                    }
                }
                if (d.Value.Type == EcEniCoeOdDataType.EReal64)
                {
                    // A boxed double is used directly. Everything else is parsed from its text
                    // with the current culture.
                    if (f is double)
                    {
                        g.Real64Value = (double)f;
                        success = true;
                    }
                    else
                    {
                        double result;
                        if (double.TryParse(f.ToString(), out result))
                        {
                            g.Real64Value = result;
                            success = true;
                        }
                    }
                }
            }
            #endregion Floating point

            #region Bits
            // Bit types arrive here from CreateNewCoeOdValue, which routes them to this method.
            if (d.Value.Type >= EcEniCoeOdDataType.EBit1 &&
                d.Value.Type <= EcEniCoeOdDataType.EBit8)
            {
                // Convert.ToByte already rejects values above 255 by throwing. The checks below
                // narrow the range to the field width, for example at most 7 for EBit3.
                byte newVal = Convert.ToByte(f);
                bool make = false;
                if (d.Value.Type == EcEniCoeOdDataType.EBit1 && newVal <= 1)
                {
                    make = true;
                }
                else if (d.Value.Type == EcEniCoeOdDataType.EBit2 && newVal <= 3)
                {
                    make = true;
                }
                else if (d.Value.Type == EcEniCoeOdDataType.EBit3 && newVal <= 7)
                {
                    make = true;
                }
                else if (d.Value.Type == EcEniCoeOdDataType.EBit4 && newVal <= 15)
                {
                    make = true;
                }
                else if (d.Value.Type == EcEniCoeOdDataType.EBit5 && newVal <= 31)
                {
                    make = true;
                }
                else if (d.Value.Type == EcEniCoeOdDataType.EBit6 && newVal <= 63)
                {
                    make = true;
                }
                else if (d.Value.Type == EcEniCoeOdDataType.EBit7 && newVal <= 127)
                {
                    make = true;
                }
                else if (d.Value.Type == EcEniCoeOdDataType.EBit8 && newVal <= 255)
                {
                    make = true;
                }
                if (make)
                {
                    success = g.SetUint(newVal, 1);
                }
            }
            #endregion Bits

            // Types that no block handles also end up here and give null.
            if(!success)
            {
                return null;
            }
            return g;
        }

        /// <summary>
        /// Creates a new value, which is valid for the given SOE OD entry.
        /// </summary>
        /// <remarks>Internal function for <see cref="CreateNewSoeOdValue"/></remarks>
        /// <param name="d">The SOE OD entry.</param>
        /// <param name="f">The value to write.</param>
        /// <returns>The new  value or <b>null</b> if no value could be created.</returns>
        private static EcEniSoeOdValue NumberConversion(EcEniSoeOdObject d, object f)
        {
            // Soe twin of the Coe NumberConversion. It has no time types. The Convert calls throw
            // on overflow or bad text.
            EcEniSoeOdValue g = new EcEniSoeOdValue { Type = d.Value.Type };
            bool success = false;
            #region Unsigned
            // These are independent type blocks that depend on the order of EcEniSoeOdDataType.
            if (d.Value.Type >= EcEniSoeOdDataType.EByte &&
                d.Value.Type <= EcEniSoeOdDataType.EDword)
            {
                if (d.Value.Type == EcEniSoeOdDataType.EByte)
                {
                    success = g.SetUint(Convert.ToByte(f), 1);
                }
                if (d.Value.Type == EcEniSoeOdDataType.EWord)
                {
                    success = g.SetUint(Convert.ToUInt16(f), 2);
                }
                if (d.Value.Type == EcEniSoeOdDataType.EDword)
                {
                    success = g.SetUint(Convert.ToUInt32(f), 4);
                }
            }

            if (d.Value.Type >= EcEniSoeOdDataType.EUnsigned8 &&
                d.Value.Type <= EcEniSoeOdDataType.EUnsigned64)
            {
                if (d.Value.Type == EcEniSoeOdDataType.EUnsigned8)
                {
                    success = g.SetUint(Convert.ToByte(f), 1);
                }
                if (d.Value.Type == EcEniSoeOdDataType.EUnsigned16)
                {
                    success = g.SetUint(Convert.ToUInt16(f), 2);
                }
                // 24-bit types are stored in 4 bytes.
                if (d.Value.Type == EcEniSoeOdDataType.EUnsigned24 ||
                    d.Value.Type == EcEniSoeOdDataType.EUnsigned32)
                {
                    success = g.SetUint(Convert.ToUInt32(f), 4);
                }
                // 40-to-56-bit types are stored in 8 bytes.
                if (d.Value.Type == EcEniSoeOdDataType.EUnsigned40 ||
                    d.Value.Type == EcEniSoeOdDataType.EUnsigned48 ||
                    d.Value.Type == EcEniSoeOdDataType.EUnsigned56 ||
                    d.Value.Type == EcEniSoeOdDataType.EUnsigned64)
                {
                    success = g.SetUint(Convert.ToUInt64(f), 8);
                }
            }

            if (d.Value.Type >= EcEniSoeOdDataType.EBitArr8 &&
                d.Value.Type <= EcEniSoeOdDataType.EBitArr32)
            {
                if (d.Value.Type == EcEniSoeOdDataType.EBitArr8)
                {
                    success = g.SetUint(Convert.ToByte(f), 1);
                }
                if (d.Value.Type == EcEniSoeOdDataType.EBitArr16)
                {
                    success = g.SetUint(Convert.ToUInt16(f), 2);
                }
                if (d.Value.Type == EcEniSoeOdDataType.EBitArr32)
                {
                    success = g.SetUint(Convert.ToUInt32(f), 4);
                }
            }
            #endregion Unsigned

            #region Signed
            if (d.Value.Type >= EcEniSoeOdDataType.EInteger8 &&
                d.Value.Type <= EcEniSoeOdDataType.EInteger64)
            {
                if (d.Value.Type == EcEniSoeOdDataType.EInteger8)
                {
                    success = g.SetInt(Convert.ToSByte(f), 1);
                }
                if (d.Value.Type == EcEniSoeOdDataType.EInteger16)
                {
                    success = g.SetInt(Convert.ToInt16(f), 2);
                }
                // A 24-bit signed value takes 4 bytes.
                if (d.Value.Type == EcEniSoeOdDataType.EInteger24 ||
                    d.Value.Type == EcEniSoeOdDataType.EInteger32)
                {
                    success = g.SetInt(Convert.ToInt32(f), 4);
                }
                if (d.Value.Type == EcEniSoeOdDataType.EInteger40 ||
                    d.Value.Type == EcEniSoeOdDataType.EInteger48 ||
                    d.Value.Type == EcEniSoeOdDataType.EInteger56 ||
                    d.Value.Type == EcEniSoeOdDataType.EInteger64)
                {
                    success = g.SetInt(Convert.ToInt64(f), 8);
                }

            }
            #endregion Signed

            #region Floating point
            if (d.Value.Type >= EcEniSoeOdDataType.EReal32 &&
                d.Value.Type <= EcEniSoeOdDataType.EReal64)
            {
                if (d.Value.Type == EcEniSoeOdDataType.EReal32)
                {
                    // A boxed float is used directly. Otherwise its text is parsed with the
                    // current culture.
                    if (f is float)
                    {
                        g.Real32Value = (float)f;
                        success = true;
                    }
                    else
                    {
                        float result;
                        // A failed parse leaves success false, so the result is null.
                        if (float.TryParse(f.ToString(), out result))
                        {
                            g.Real32Value = result;
                            success = true;
                        }
                    }
                }
                if (d.Value.Type == EcEniSoeOdDataType.EReal64)
                {
                    // A boxed double is used directly. Otherwise its text is parsed with the
                    // current culture.
                    if (f is double)
                    {
                        g.Real64Value = (double)f;
                        success = true;
                    }
                    else
                    {
                        double result;
                        if (double.TryParse(f.ToString(), out result))
                        {
                            g.Real64Value = result;
                            success = true;
                        }
                    }
                }
            }
            #endregion Floating point

            #region Bits
            if (d.Value.Type >= EcEniSoeOdDataType.EBit1 &&
                d.Value.Type <= EcEniSoeOdDataType.EBit8)
            {
                // Values above 255 throw here. The width checks below limit the value to 2^n - 1
                // for an n-bit field.
                byte newVal = Convert.ToByte(f);
                bool make = false;
                if (d.Value.Type == EcEniSoeOdDataType.EBit1 && newVal <= 1)
                {
                    make = true;
                }
                else if (d.Value.Type == EcEniSoeOdDataType.EBit2 && newVal <= 3)
                {
                    make = true;
                }
                else if (d.Value.Type == EcEniSoeOdDataType.EBit3 && newVal <= 7)
                {
                    make = true;
                }
                else if (d.Value.Type == EcEniSoeOdDataType.EBit4 && newVal <= 15)
                {
                    make = true;
                }
                else if (d.Value.Type == EcEniSoeOdDataType.EBit5 && newVal <= 31)
                {
                    make = true;
                }
                else if (d.Value.Type == EcEniSoeOdDataType.EBit6 && newVal <= 63)
                {
                    make = true;
                }
                else if (d.Value.Type == EcEniSoeOdDataType.EBit7 && newVal <= 127)
                {
                    make = true;
                }
                else if (d.Value.Type == EcEniSoeOdDataType.EBit8 && newVal <= 255)
                {
                    make = true;
                }
                if (make)
                {
                    success = g.SetUint(newVal, 1);
                }
            }
            #endregion Bits

            // Unhandled types also end here and give null.
            if (!success)
            {
                return null;
            }
            return g;
        }

        /// <summary>
        /// Creates a new value, which is valid for the given COE OD entry.
        /// </summary>
        /// <remarks>Internal function for <see cref="CreateNewCoeOdValue"/></remarks>
        /// <param name="d">The COE OD entry.</param>
        /// <param name="f">The value to write.</param>
        /// <returns>The new  value or <b>null</b> if no value could be created.</returns>
        private static EcEniCoeOdValue StringConversion(EcEniCoeOdEntry d, object f)
        {
            // Handles strings and byte-array types. Other types fall through with success false
            // and give null. The (string) casts throw InvalidCastException when f is not a string.
            EcEniCoeOdValue g = new EcEniCoeOdValue { Type = d.Value.Type };
            bool success = false;
            #region Strings
            if (d.Value.Type == EcEniCoeOdDataType.EVisibleString)
            {
                // A null f leaves AsciiStringValue null, and the Length check below then throws.
                g.AsciiStringValue = (string)f;
                // strings don't allow empty strings, even if there is nothing to show or you
                // don't want to type, just put a single space in there
                if (g.AsciiStringValue.Length == 0) 
                {
                    g.AsciiStringValue = " ";
                }
                success = true;
            }

            if (d.Value.Type == EcEniCoeOdDataType.EUnicodeString)
            {
                g.UnicodeStringValue = (string)f;
                success = true;
            }
            #endregion Strings
            #region Arrays
            if (d.Value.Type == EcEniCoeOdDataType.EOctetString ||
                d.Value.Type == EcEniCoeOdDataType.EArrayOfInteger16 ||
                d.Value.Type == EcEniCoeOdDataType.EArrayOfInteger8 ||
                d.Value.Type == EcEniCoeOdDataType.EArrayOfInteger32 ||
                d.Value.Type == EcEniCoeOdDataType.EArrayOfUnsigned32)
            {
                // The output buffer always has BitSize / 8 bytes, whatever the input length. For
                // example, BitSize 32 with input "0A" gives 0A 00 00 00, because unfilled bytes
                // stay zero.
                byte[] newRaw = new byte[(int)d.BitSize / 8];
                bool parseError = false;
                string data = string.Empty;
                uint arrayPos = 0;
                // byte[] input is turned into hex text first so that both input kinds share the
                // parser below.
                if (f is byte[])
                {
                    data = ConvertByteArrayToString((byte[])f);
                }
                if (f is string)
                {
                    data = (string)f;
                }
                // Splitting on single spaces yields empty fields for repeated spaces. Those are
                // skipped below rather than treated as errors.
                string[] fields = data.Trim().Split(' ');
                foreach (string field in fields)
                {
                    if (field.Length > 0)
                    {
                        int result;
                        try
                        {
                            // this should be a byte string in hex, but sometimes NPs return something different
                            // (signed?), so don't cause exception but reject the input
                            result = Convert.ToInt32(field, 16);
                        }
                        catch(FormatException)
                        {
                            parseError = true;
                            break;
                        }

                        // only accept real byte types
                        if (result < 0 || result > 255 || arrayPos >= newRaw.Length)
                        {
                            parseError = true;
                            break;
                        }
                        // The field counter only grows, and each field fills the next byte in
                        // order.
                        newRaw[arrayPos++] = byte.Parse(result.ToString());
                    }
                }
                // Any bad field rejects the whole input, so no partly parsed array is ever stored.
                if (!parseError)
                {
                    g.RawValue = newRaw;
                    success = true;
                }
            }
            #endregion Arrays

            if (!success)
            {
                return null;
            }
            return g;
        }

        /// <summary>
        /// Creates a new value, which is valid for the given SOE OD entry.
        /// </summary>
        /// <remarks>Internal function for <see cref="CreateNewSoeOdValue"/></remarks>
        /// <param name="d">The SOE OD entry.</param>
        /// <param name="f">The value to write.</param>
        /// <returns>The new  value or <b>null</b> if no value could be created.</returns>
        private static EcEniSoeOdValue StringConversion(EcEniSoeOdObject d, object f)
        {
            // Soe twin of the string and array conversion. The (string) casts throw on input that
            // is not a string.
            EcEniSoeOdValue g = new EcEniSoeOdValue { Type = d.Value.Type };
            bool success = false;
            #region Strings
            if (d.Value.Type == EcEniSoeOdDataType.EVisibleString)
            {
                // A null f leaves AsciiStringValue null, and the Length check below then throws.
                g.AsciiStringValue = (string)f;
                // strings don't allow empty strings, even if there is nothing to show or you
                // don't want to type, just put a single space in there
                if (g.AsciiStringValue.Length == 0)
                {
                    g.AsciiStringValue = " ";
                }
                success = true;
            }

            if (d.Value.Type == EcEniSoeOdDataType.EUnicodeString)
            {
                g.UnicodeStringValue = (string)f;
                success = true;
            }
            #endregion Strings
            #region Arrays
            if (d.Value.Type == EcEniSoeOdDataType.EOctetString ||
                d.Value.Type == EcEniSoeOdDataType.EArrayOfInteger16 ||
                d.Value.Type == EcEniSoeOdDataType.EArrayOfInteger8 ||
                d.Value.Type == EcEniSoeOdDataType.EArrayOfInteger32 ||
                d.Value.Type == EcEniSoeOdDataType.EArrayOfUnsigned32)
            {
                // The buffer is always BitSize / 8 bytes long. Input shorter than that leaves
                // trailing zero bytes.
                byte[] newRaw = new byte[(int)d.BitSize / 8];
                bool parseError = false;
                string data = string.Empty;
                uint arrayPos = 0;
                if (f is byte[])
                {
                    data = ConvertByteArrayToString((byte[])f);
                }
                if (f is string)
                {
                    data = (string)f;
                }
                // Empty fields from repeated spaces are skipped below.
                string[] fields = data.Trim().Split(' ');
                foreach (string field in fields)
                {
                    if (field.Length > 0)
                    {
                        int result;
                        try
                        {
                            // this should be a byte string in hex, but sometimes NPs return something different
                            // (signed?), so don't cause exception but reject the input
                            result = Convert.ToInt32(field, 16);
                        }
                        catch (FormatException)
                        {
                            parseError = true;
                            break;
                        }

                        // only accept real byte types
                        if (result < 0 || result > 255 || arrayPos >= newRaw.Length)
                        {
                            parseError = true;
                            break;
                        }
                        newRaw[arrayPos++] = byte.Parse(result.ToString());
                    }
                }
                // One bad field rejects the whole array.
                if (!parseError)
                {
                    g.RawValue = newRaw;
                    success = true;
                }
            }
            #endregion Arrays

            if (!success)
            {
                return null;
            }
            return g;
        }

        /// <summary>
        /// Creates a new value, which is valid for the given COE OD entry.
        /// </summary>
        /// <remarks>Internal function for <see cref="CreateNewCoeOdValue"/></remarks>
        /// <param name="d">The COE OD entry.</param>
        /// <param name="enumDefinition">The enum definition.</param>
        /// <param name="f">The value to write.</param>
        /// <returns>The new  value or <b>null</b> if no value could be created.</returns>
        private static EcEniCoeOdValue EnumConversion(EcEniCoeOdEntry d, List<EcEniCoeOdEnumConstant> enumDefinition, object f)
        {
            // f must be a list index (int), not the enum's numeric value. For bool and bit types
            // the index follows BoolConstants order.
            EcEniCoeOdValue g = new EcEniCoeOdValue { Type = d.Value.Type };
            bool success = false;
            // AssertArgument returns true when f is not an int, which is why the method then
            // returns null.
            if (EcResources.Logger.InternalError.AssertArgument(f is int, "internal input value must be int"))
            {
                return null;
            }
            if (d.Value.Type == EcEniCoeOdDataType.EBoolean || d.Value.Type == EcEniCoeOdDataType.EBit)
            {
                // Index 0 is "true" in BoolConstants, so 0 means true and any other index means
                // false.
                g.BooleanValue = (int)f == 0;
                success = true;
            }
            else
            {
                int newValue = (int)f;
                // Negative or too-large indexes give null and are never clamped.
                if (newValue < 0 || newValue >= enumDefinition.Count)
                {
                    return null;
                }

                // try to create a value matching the size/interpretation of the existing value
                int enumValue = enumDefinition[newValue].Value;
                bool auto = true;
                // The size of the existing raw value wins first, so a rewrite keeps the device's
                // byte width. For example, an existing 2-byte value gives a 2-byte result even if
                // BitSize says otherwise. An existing value longer than 4 bytes skips this step.
                if (d.Value.RawValue != null && d.Value.RawValue.Length > 0)
                {
                    if (d.Value.RawValue.Length <= 1)
                    {
                        // Convert.ToByte throws OverflowException when the constant's value
                        // exceeds 255 or is negative. Nothing here catches it.
                        success = g.SetUint(Convert.ToByte(enumValue), 1);
                        auto = false;
                    }
                    else if (d.Value.RawValue.Length <= 2)
                    {
                        success = g.SetUint(Convert.ToUInt16(enumValue), 2);
                        auto = false;
                    }
                    else if (d.Value.RawValue.Length <= 4)
                    {
                        success = g.SetUint(Convert.ToUInt32(enumValue), 4);
                        auto = false;
                    }
                }
                // Second choice is the declared BitSize: up to 8 bits gives 1 byte, up to 16 gives
                // 2 bytes, anything larger gives 4 bytes.
                if (auto && d.BitSize > 0)
                {
                    auto = false;
                    if (d.BitSize <= 8)
                    {
                        success = g.SetUint(Convert.ToByte(enumValue), 1);
                    }
                    else if (d.BitSize <= 16)
                    {
                        success = g.SetUint(Convert.ToUInt16(enumValue), 2);
                    }
                    else
                    {
                        success = g.SetUint(Convert.ToUInt32(enumValue), 4);
                    }
                }
                // no better idea? just use some value
                if (auto)
                {
                    if (enumDefinition.Count <= 65535)
                    {
                        success = g.SetUint(Convert.ToUInt16(enumValue), 2);
                    }
                    else
                    {
                        success = g.SetUint(Convert.ToUInt32(enumValue), 4);
                    }
                }
            }
            if (!success)
            {
                return null;
            }
            return g;
        }

        /// <summary>
        /// Creates a new value, which is valid for the given SOE OD entry.
        /// </summary>
        /// <remarks>Internal function for <see cref="CreateNewSoeOdValue"/></remarks>
        /// <param name="d">The SOE OD entry.</param>
        /// <param name="enumDefinition">The enum definition.</param>
        /// <param name="f">The value to write.</param>
        /// <returns>The new  value or <b>null</b> if no value could be created.</returns>
        private static EcEniSoeOdValue EnumConversion(EcEniSoeOdObject d, List<EcEniSoeOdEnumConstant> enumDefinition, object f)
        {
            // Soe twin. f is a list index, and for bool and bit types it follows BoolConstants
            // order.
            EcEniSoeOdValue g = new EcEniSoeOdValue { Type = d.Value.Type };
            bool success = false;
            // A true result from AssertArgument means f is not an int.
            if (EcResources.Logger.InternalError.AssertArgument(f is int, "internal input value must be int"))
            {
                return null;
            }
            if (d.Value.Type == EcEniSoeOdDataType.EBoolean || d.Value.Type == EcEniSoeOdDataType.EBit)
            {
                // Index 0 means true.
                g.BooleanValue = (int)f == 0;
                success = true;
            }
            else
            {
                int newValue = (int)f;
                // Out-of-range indexes give null.
                if (newValue < 0 || newValue >= enumDefinition.Count)
                {
                    return null;
                }

                // try to create a value matching the size/interpretation of the existing value
                int enumValue = enumDefinition[newValue].Value;
                bool auto = true;
                // The existing raw width wins first (1, 2 or 4 bytes). Longer raw values fall
                // through to BitSize.
                if (d.Value.RawValue != null && d.Value.RawValue.Length > 0)
                {
                    if (d.Value.RawValue.Length <= 1)
                    {
                        // Convert.ToByte throws when the constant's value does not fit into a
                        // byte.
                        success = g.SetUint(Convert.ToByte(enumValue), 1);
                        auto = false;
                    }
                    else if (d.Value.RawValue.Length <= 2)
                    {
                        success = g.SetUint(Convert.ToUInt16(enumValue), 2);
                        auto = false;
                    }
                    else if (d.Value.RawValue.Length <= 4)
                    {
                        success = g.SetUint(Convert.ToUInt32(enumValue), 4);
                        auto = false;
                    }
                }
                // Fallback to BitSize: up to 8 bits gives 1 byte, up to 16 gives 2, larger gives
                // 4.
                if (auto && d.BitSize > 0)
                {
                    auto = false;
                    if (d.BitSize <= 8)
                    {
                        success = g.SetUint(Convert.ToByte(enumValue), 1);
                    }
                    else if (d.BitSize <= 16)
                    {
                        success = g.SetUint(Convert.ToUInt16(enumValue), 2);
                    }
                    else
                    {
                        success = g.SetUint(Convert.ToUInt32(enumValue), 4);
                    }
                }
                // no better idea? just use some value
                if (auto)
                {
                    if (enumDefinition.Count <= 65535)
                    {
                        success = g.SetUint(Convert.ToUInt16(enumValue), 2);
                    }
                    else
                    {
                        success = g.SetUint(Convert.ToUInt32(enumValue), 4);
                    }
                }
            }
            if (!success)
            {
                return null;
            }
            return g;
        }

        /// <summary>
        /// Creates a new value, which is valid for the given COE OD entry.
        /// </summary>
        /// <remarks>This conversion uses some assumptions including "reasonable behavior" of NPs.</remarks>
        /// <param name="coeOdEntry">The COE OD entry.</param>
        /// <param name="valueToWrite">The value to write.</param>
        /// <returns>The new  value or <b>null</b> if no value could be created.</returns>
        public static EcEniCoeOdValue CreateNewCoeOdValue(EcEniCoeOdEntry coeOdEntry, object valueToWrite)
        {
            // Entry point for turning user input into a new value. The branch order matters:
            // scalar number types are checked first, then string, bit and array types, then bool
            // and enum.
            if (EcResources.Logger.InternalError.Assert(null != coeOdEntry, Ec.Csn("<CRAB.CommonTypeConverter.entryNull>")))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.Assert(null != valueToWrite, Ec.Csn("<CRAB.CommonTypeConverter.writeValueNull>")))
            {
                return null;
            }
            List<EcEniCoeOdEnumConstant> enumDefinition = null;
            if (null != coeOdEntry.CoeOdEnumDescription)
            {
                enumDefinition = coeOdEntry.CoeOdEnumDescription.Constants;
            }
            // The Byte-to-Real64 range is tested before the enum description. A numeric type that
            // also has enum constants is therefore written as a plain number, not through its
            // index.
            if (coeOdEntry.Value.Type >= EcEniCoeOdDataType.EByte && 
                coeOdEntry.Value.Type <= EcEniCoeOdDataType.EReal64)
            {
                // Only FormatException becomes null. Overflow and cast exceptions from the
                // conversions still reach the caller.
                try
                {
                    return NumberConversion(coeOdEntry, valueToWrite);
                }
                catch (FormatException)
                {
                    return null;
                }
            }
            // Because of operator precedence, the Bit1-to-Bit8 range is grouped by && inside the
            // ||-chain. Bit types are already handled by NumberConversion above, so they do not
            // reach this branch.
            if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EVisibleString ||
                coeOdEntry.Value.Type == EcEniCoeOdDataType.EUnicodeString ||
                coeOdEntry.Value.Type >= EcEniCoeOdDataType.EBit1 && 
                coeOdEntry.Value.Type <= EcEniCoeOdDataType.EBit8 ||
                coeOdEntry.Value.Type == EcEniCoeOdDataType.EOctetString ||
                coeOdEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger16 ||
                coeOdEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger8 ||
                coeOdEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger32 ||
                coeOdEntry.Value.Type == EcEniCoeOdDataType.EArrayOfUnsigned32)
            {
                // this currently also handles the byte array values
                return StringConversion(coeOdEntry, valueToWrite);
            }

            // bool and enums cover pretty much the same scope, so we can put them together here
            if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EBoolean || 
                coeOdEntry.Value.Type == EcEniCoeOdDataType.EBit || 
                coeOdEntry.CoeOdEnumDescription != null)
            {
                // Reached for bool and bit types and for enum entries whose type lies outside the
                // ranges above. For bool without enum constants, enumDefinition is null, which
                // EnumConversion does not read on that path.
                return EnumConversion(coeOdEntry, enumDefinition, valueToWrite);
            }
            // Any other type cannot be written and gives null.
            return null;
        }

        /// <summary>
        /// Creates a new value, which is valid for the given SOE OD entry.
        /// </summary>
        /// <remarks>This conversion uses some assumptions including "reasonable behavior" of FSPs.</remarks>
        /// <param name="soeOdEntry">The SOE OD entry.</param>
        /// <param name="valueToWrite">The value to write.</param>
        /// <returns>The new  value or <b>null</b> if no value could be created.</returns>
        public static EcEniSoeOdValue CreateNewSoeOdValue(EcEniSoeOdObject soeOdEntry, object valueToWrite)
        {
            // Soe entry point. It uses the same branch order as the Coe version: numbers, then
            // strings, bits and arrays, then bool and enums.
            if (EcResources.Logger.InternalError.Assert(null != soeOdEntry, Ec.Csn("<CRAB.CommonTypeConverter.entryNull>")))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.Assert(null != valueToWrite, Ec.Csn("<CRAB.CommonTypeConverter.writeValueNull>")))
            {
                return null;
            }
            List<EcEniSoeOdEnumConstant> enumDefinition = null;
            if (null != soeOdEntry.SoeOdEnumDescription)
            {
                enumDefinition = soeOdEntry.SoeOdEnumDescription.Constants;
            }
            // Numeric types take this path even when enum constants exist.
            if (soeOdEntry.Value.Type >= EcEniSoeOdDataType.EByte &&
                soeOdEntry.Value.Type <= EcEniSoeOdDataType.EReal64)
            {
                // Only FormatException is turned into null.
                try
                {
                    return NumberConversion(soeOdEntry, valueToWrite);
                }
                catch (FormatException)
                {
                    return null;
                }
            }
            // Because && binds tighter than ||, the bit range is grouped here, but bit types are
            // already handled by NumberConversion above.
            if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EVisibleString ||
                soeOdEntry.Value.Type == EcEniSoeOdDataType.EUnicodeString ||
                soeOdEntry.Value.Type >= EcEniSoeOdDataType.EBit1 &&
                soeOdEntry.Value.Type <= EcEniSoeOdDataType.EBit8 ||
                soeOdEntry.Value.Type == EcEniSoeOdDataType.EOctetString ||
                soeOdEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger16 ||
                soeOdEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger8 ||
                soeOdEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger32 ||
                soeOdEntry.Value.Type == EcEniSoeOdDataType.EArrayOfUnsigned32)
            {
                // this currently also handles the byte array values
                return StringConversion(soeOdEntry, valueToWrite);
            }

            // bool and enums cover pretty much the same scope, so we can put them together here
            if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EBoolean ||
                soeOdEntry.Value.Type == EcEniSoeOdDataType.EBit ||
                soeOdEntry.SoeOdEnumDescription != null)
            {
                // Bool, bit, and enum entries outside the numeric range end up here.
                return EnumConversion(soeOdEntry, enumDefinition, valueToWrite);
            }
            return null;
        }

        #endregion Value creation

        #region Byte arrays

        /// <summary>
        /// Converts the given byte array to a string with bytes as 2-digit hex values space separated.
        /// </summary>
        /// <param name="data">The data to convert.</param>
        /// <returns>A string representation of the byte data or an empty string if the input is null.</returns>
        public static string ConvertByteArrayToString(byte[] data)
        {
            // Null gives an empty string, not null. Callers can treat "" as "no data".
            if (null == data)
            {
                return string.Empty;
            }
            // BitConverter output "0A-1B" becomes "0A 1B", the same format
            // ConvertStringToByteArray reads back.
            return BitConverter.ToString(data).Replace("-", " ");
        }

        /// <summary>
        /// Converts a string of hex byte values without separators to a byte array.
        /// </summary>
        /// <param name="data">The data to convert; two characters per byte.</param>
        /// <returns>The input data represented as byte array or null if some issues occur.</returns>
        public static byte[] ConvertStringToByteArrayNoBlanks(string data)
        {
            // AssertArgument returns true for a null input, hence the null result.
            if (EcResources.Logger.InternalError.AssertArgument(null != data, Ec.Csn("<CRAB.CommonTypeConverter.dataNull>")))
            {
                return null;
            }
            try
            {
                string spacedData = string.Empty;
                // The input is split into two-character pairs. For example, "0A1B" becomes "0A 1B
                // ". With an odd length, Substring throws on the last pair, and the catch turns
                // that into null.
                for (int i = 0; i < data.Length; i += 2)
                {
                    spacedData += data.Substring(i, 2);
                    spacedData += " ";
                }
                // The trailing space is removed by the Trim in ConvertStringToByteArray.
                return ConvertStringToByteArray(spacedData);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the given string to an byte array. The input string is an assumption of one of the
        /// formats returned from <see cref="ConvertByteArrayToString"/>.
        /// </summary>
        /// <returns>The input data represented as byte array or null if some issues occur.</returns>
        public static byte[] ConvertStringToByteArray(string data)
        {
            // Null or empty text gives null, never an empty array.
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }
            string trimmedData = data.Trim();
            // Only single spaces separate fields. With "0A  1B" the empty middle field fails to
            // parse, so the whole result is null.
            string[] fields = trimmedData.Split(' ');
            if (fields.Length > 0)
            {
                // The array has exactly one byte per field. For example, "0A FF" gives 2 bytes.
                byte[] newRaw = new byte[fields.Length];
                for (int i = 0; i < fields.Length; i++)
                {
                    int result;
                    try
                    {
                        // Convert.ToInt32 with base 16 also accepts a leading "0x" and values up
                        // to 8 hex digits. The range check below then rejects anything above FF.
                        result = Convert.ToInt32(fields[i], 16);
                    }
                    catch (Exception)
                    {
                        return null;
                    }

                    // only accept real byte types
                    if (result < 0 || result > 255)
                    {
                        return null;
                    }
                    newRaw[i] = byte.Parse(result.ToString());
                }
                return newRaw;
            }
            return null;
        }

        /// <summary>
        /// Converts the given byte data to a string with bytes as 2-digit hex values space separated.
        /// </summary>
        /// <param name="data">The data to convert.</param>
        /// <returns>A string representation of the byte data or an empty string if the input is not valid.</returns>
        public static string ConvertToByteArrayAsString(object data)
        {
            try
            {
                // Any input that is not a string gives an empty string.
                string hex = data as string;
                if (null == hex)
                {
                    return string.Empty;
                }
                if (hex.Length > 0)
                {
                    byte[] newRaw;
                    // assume pasted MAC addresses; try to convert all formats
                    if (hex.Length >= 4 && hex.IndexOf(' ') == -1)
                    {
                        newRaw = ConvertStringToByteArrayNoBlanks(hex);
                    }
                    else
                    {
                        newRaw = ConvertStringToByteArray(hex);
                    }
                    // Unparsable input gives an empty string, never null, so the result can always
                    // be shown.
                    if (null != newRaw)
                    {
                        return ConvertByteArrayToString(newRaw);
                    }
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Converts a given new value for the COE OD entry to a hex string for e.g. offline write.
        /// </summary>
        /// <remarks>This conversion uses some assumptions including "reasonable behavior" of NPs.</remarks>
        /// <param name="coeOdObject">The COE OD entry.</param>
        /// <param name="newValue">The value to write.</param>
        /// <returns>The string representation for the new byte array.</returns>
        public static string CoeOdEntryValueToByteArrayString(EcEniCoeOdEntry coeOdObject, object newValue)
        {
            // The assert paths return null, but a value that cannot be converted gives an empty
            // string. Callers can tell bad arguments from bad input this way.
            if (EcResources.Logger.InternalError.Assert(null != coeOdObject, Ec.Csn("<CRAB.CommonTypeConverter.entryNull>")))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.Assert(null != newValue, Ec.Csn("<CRAB.CommonTypeConverter.newValueNull>")))
            {
                return null;
            }
            // Exceptions other than FormatException from value creation reach the caller.
            EcEniCoeOdValue newOdValue = CreateNewCoeOdValue(coeOdObject, newValue);
            if (null == newOdValue)
            {
                return string.Empty;
            }
            return ConvertByteArrayToString(newOdValue.RawValue);
        }

        /// <summary>
        /// Converts a given new value for the SOE OD entry to a hex string for e.g. offline write.
        /// </summary>
        /// <remarks>This conversion uses some assumptions including "reasonable behavior" of FSPs.</remarks>
        /// <param name="soeOdObject">The SOE OD entry.</param>
        /// <param name="newValue">The value to write.</param>
        /// <returns>The string representation for the new byte array.</returns>
        public static string SoeOdEntryValueToByteArrayString(EcEniSoeOdObject soeOdObject, object newValue)
        {
            // The assert paths return null, while an unconvertible value gives an empty string.
            if (EcResources.Logger.InternalError.Assert(null != soeOdObject, Ec.Csn("<CRAB.CommonTypeConverter.entryNull>")))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.Assert(null != newValue, Ec.Csn("<CRAB.CommonTypeConverter.newValueNull>")))
            {
                return null;
            }
            EcEniSoeOdValue newOdValue = CreateNewSoeOdValue(soeOdObject, newValue);
            if (null == newOdValue)
            {
                return string.Empty;
            }
            return ConvertByteArrayToString(newOdValue.RawValue);
        }

        /// <summary>
        /// Converts a given new value for the COE OD entry to a corresponding readable value.
        /// </summary>
        /// <remarks>This conversion uses some assumptions including "reasonable behavior" of NPs.</remarks>
        /// <param name="coeOdObject">The COE OD entry.</param>
        /// <param name="newValue">The renewed byte array.</param>
        /// <returns>The readable value representation for the new byte array.</returns>
        public static object CoeOdEntryByteArrayStringToValue(EcEniCoeOdEntry coeOdObject, string newValue)
        {
            // The assert paths return boxed false rather than null, because the return type is
            // object.
            if (EcResources.Logger.InternalError.Assert(null != coeOdObject, Ec.Csn("<CRAB.CommonTypeConverter.entryNull>")))
            {
                return false;
            }
            if (EcResources.Logger.InternalError.Assert(null != newValue, Ec.Csn("<CRAB.CommonTypeConverter.newValueNull>")))
            {
                return false;
            }
            // The entry's raw data is swapped in temporarily and restored afterwards. On return
            // the entry holds its old bytes again, but during the call it holds the new ones.
            // Malformed hex becomes null raw data, which ConvertCoeOdEntry reports as a type
            // default or as empty text.
            byte[] oldData = coeOdObject.Value.RawValue;
            coeOdObject.Value.RawValue = ConvertStringToByteArray(newValue);
            object newObject = ConvertCoeOdEntry(coeOdObject);
            coeOdObject.Value.RawValue = oldData;
            return newObject;
        }

        /// <summary>
        /// Converts a given new value for the SOE OD entry to a corresponding readable value.
        /// </summary>
        /// <remarks>This conversion uses some assumptions including "reasonable behavior" of FSPs.</remarks>
        /// <param name="soeOdObject">The SOE OD entry.</param>
        /// <param name="newValue">The renewed byte array.</param>
        /// <returns>The readable value representation for the new byte array.</returns>
        public static object SoeOdEntryByteArrayStringToValue(EcEniSoeOdObject soeOdObject, string newValue)
        {
            // The assert paths return boxed false.
            if (EcResources.Logger.InternalError.Assert(null != soeOdObject, Ec.Csn("<CRAB.CommonTypeConverter.entryNull>")))
            {
                return false;
            }
            if (EcResources.Logger.InternalError.Assert(null != newValue, Ec.Csn("<CRAB.CommonTypeConverter.newValueNull>")))
            {
                return false;
            }
            // Temporarily swaps the raw data and restores it. Only the returned object reflects
            // the new bytes.
            byte[] oldData = soeOdObject.Value.RawValue;
            soeOdObject.Value.RawValue = ConvertStringToByteArray(newValue);
            object newObject = ConvertSoeOdEntry(soeOdObject);
            soeOdObject.Value.RawValue = oldData;
            return newObject;
        }

        /// <summary>
        /// Converts a given new value for the COE OD entry to a corresponding readable value.
        /// </summary>
        /// <remarks>This conversion uses some assumptions including "reasonable behavior" of NPs.</remarks>
        /// <param name="coeOdObject">The COE OD entry.</param>
        /// <param name="newValue">The new value.</param>
        /// <returns>The readable value representation for the new value.</returns>
        public static string CoeOdEntryValueToString(EcEniCoeOdEntry coeOdObject, object newValue)
        {
            // Null means bad arguments. An empty string means the value could not be created.
            if (EcResources.Logger.InternalError.Assert(null != coeOdObject, Ec.Csn("<CRAB.CommonTypeConverter.entryNull>")))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.Assert(null != newValue, Ec.Csn("<CRAB.CommonTypeConverter.newValueNull>")))
            {
                return null;
            }

            EcEniCoeOdValue newOdValue = CreateNewCoeOdValue(coeOdObject, newValue);
            if (null == newOdValue)
            {
                return string.Empty;
            }
            // The entry supplies the type and enum description, and the freshly built value
            // supplies the data.
            return ConvertCoeOdEntryToStringForInitCmds(coeOdObject, newOdValue);
        }

        /// <summary>
        /// Converts a given new value for the SOE OD entry to a corresponding readable value.
        /// </summary>
        /// <remarks>This conversion uses some assumptions including "reasonable behavior" of NPs.</remarks>
        /// <param name="soeOdObject">The SOE OD entry.</param>
        /// <param name="newValue">The new value.</param>
        /// <returns>The readable value representation for the new value.</returns>
        public static string SoeOdEntryValueToString(EcEniSoeOdObject soeOdObject, object newValue)
        {
            // Null means bad arguments. An empty string means the value could not be created.
            if (EcResources.Logger.InternalError.Assert(null != soeOdObject, Ec.Csn("<CRAB.CommonTypeConverter.entryNull>")))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.Assert(null != newValue, Ec.Csn("<CRAB.CommonTypeConverter.newValueNull>")))
            {
                return null;
            }

            EcEniSoeOdValue newOdValue = CreateNewSoeOdValue(soeOdObject, newValue);
            if (null == newOdValue)
            {
                return string.Empty;
            }
            return ConvertSoeOdEntryToStringForInitCmds(soeOdObject, newOdValue);
        }

        /// <summary>
        /// Converts a given new value for the COE OD entry to a corresponding readable value.
        /// </summary>
        /// <remarks>This conversion uses some assumptions including "reasonable behavior" of NPs.</remarks>
        /// <param name="coeOdObject">The COE OD entry.</param>
        /// <param name="newValue">The new value.</param>
        /// <returns>The readable value representation for the new value.</returns>
        public static string CoeOdEntryValueToFormattedString(EcEniCoeOdEntry coeOdObject, object newValue)
        {
            if (EcResources.Logger.InternalError.Assert(null != coeOdObject, Ec.Csn("<CRAB.CommonTypeConverter.entryNull>")))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.Assert(null != newValue, Ec.Csn("<CRAB.CommonTypeConverter.newValueNull>")))
            {
                return null;
            }
            // The value is built first so the display formatting can run on real bytes.
            EcEniCoeOdValue newOdValue = CreateNewCoeOdValue(coeOdObject, newValue);
            if (null == newOdValue)
            {
                return string.Empty;
            }
            // The new bytes are swapped into the entry only while the string is formatted, so the
            // display path reuses the entry's enum description and type. The old bytes are put
            // back before returning.
            byte[] oldData = coeOdObject.Value.RawValue;
            coeOdObject.Value.RawValue = newOdValue.RawValue;
            string newObject = ConvertCoeOdEntryToString(coeOdObject);
            coeOdObject.Value.RawValue = oldData;
            return newObject;
        }

        /// <summary>
        /// Converts a given new value for the SOE OD entry to a corresponding readable value.
        /// </summary>
        /// <remarks>This conversion uses some assumptions including "reasonable behavior" of NPs.</remarks>
        /// <param name="soeOdObject">The SOE OD entry.</param>
        /// <param name="newValue">The new value.</param>
        /// <returns>The readable value representation for the new value.</returns>
        public static string SoeOdEntryValueToFormattedString(EcEniSoeOdObject soeOdObject, object newValue)
        {
            if (EcResources.Logger.InternalError.Assert(null != soeOdObject, Ec.Csn("<CRAB.CommonTypeConverter.entryNull>")))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.Assert(null != newValue, Ec.Csn("<CRAB.CommonTypeConverter.newValueNull>")))
            {
                return null;
            }
            // The value is built before the temporary swap below.
            EcEniSoeOdValue newOdValue = CreateNewSoeOdValue(soeOdObject, newValue);
            if (null == newOdValue)
            {
                return string.Empty;
            }
            // The raw data is swapped in only while formatting and restored afterwards.
            byte[] oldData = soeOdObject.Value.RawValue;
            soeOdObject.Value.RawValue = newOdValue.RawValue;
            string newObject = ConvertSoeOdEntryToString(soeOdObject);
            soeOdObject.Value.RawValue = oldData;
            return newObject;
        }

        #endregion Byte arrays

        #region Number/bit conversions

        /// <summary>
        /// Converts the passed string to an 64-bit value using a common method that handles EC string formats.
        /// </summary>
        /// <remarks><b>This should be only used by CoE helper and device control!</b>
        /// For a value with N bits, you probably want to clip the number with
        /// (value = NumericPart(...) % (1 &lt;&lt; N)).</remarks>
        /// <param name="num">The string to convert.</param>
        /// <param name="signed"><b>True</b>, if the result should be a signed value.</param>
        /// <returns>The value, or 0, if conversion fails.</returns>
        public static ulong ConvertNum(string num, bool signed = false)
        {
            // Every failure returns 0, so a result of 0 cannot tell "0" apart from bad input.
            if (null == num)
            {
                return 0;
            }
            // Text with the hex-literal resource prefix is always parsed as unsigned hex, even
            // when signed is true. Every occurrence of the prefix is removed, not only the leading
            // one.
            if (num.StartsWith(Ec.Ccs("<CRAB.IOMonitoring.hexLiteral>")))
            {
                ulong res;
                if (ulong.TryParse(num.Replace(Ec.Ccs("<CRAB.IOMonitoring.hexLiteral>"), string.Empty),
                    NumberStyles.AllowHexSpecifier, null, out res))
                {
                    return res;
                }
            }
            else
            {
                if (signed)
                {
                    long savedValue;
                    if (long.TryParse(num, out savedValue))
                    {
                        // Negative numbers keep their two's-complement bits. For example, "-1"
                        // gives 0xFFFFFFFFFFFFFFFF, and the caller must mask the result to its bit
                        // width.
                        return (ulong)savedValue;
                    }
                }
                else
                {
                    ulong savedValue;
                    // Without signed, "-1" fails to parse and gives 0.
                    if (ulong.TryParse(num, out savedValue))
                    {
                        return savedValue;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Extracts a bit at a given bit number from a byte.
        /// </summary>
        /// <param name="b">The byte field from which to extract a byte..</param>
        /// <param name="bitNumber">The bit number.</param>
        /// <returns>The value of the bit.</returns>
        public static bool GetBit(byte b, int bitNumber)
        {
            // bitNumber is expected to be 0 to 7 for a byte. A larger number makes the mask miss
            // every bit of b, so the result is false.
            return 0 != (b & (1 << bitNumber));
        }

        /// <summary>
        /// Sets a bit in a byte to a new value.
        /// </summary>
        /// <param name="target">The byte to modify.</param>
        /// <param name="bitNumber">The bit position to set.</param>
        /// <param name="value">The new value for the bit position.</param>
        public static void SetBits(ref byte target, int bitNumber, bool value)
        {
            // bitNumber is expected to be 0 to 7. Bits shifted beyond the byte are lost in the
            // cast, and target is then left unchanged.
            if (value)
            {
                target = (byte)(target | (1 << bitNumber));
            }
            else
            {
                target = (byte)(target & ~(1 << bitNumber));
            }
        }

        /// <summary>
        /// Reads an item from a raw byte field value and converts it to is readable string representation.
        /// </summary>
        /// <param name="itemData">The raw byte field.</param>
        /// <param name="itemOffset">The start index where the value lies within the raw byte field.</param>
        /// <param name="subItemOffset">The start bit index where the value lies at the start index within the raw byte field.</param>
        /// <param name="length">The bit length of the value.</param>
        /// <param name="type">The raw data type of the entry.</param>
        /// <returns>The value in readable format.</returns>
        public static string ReadItemValueAsString(byte[] itemData, uint itemOffset, uint subItemOffset, uint length, string type)
        {
            // bitAsBool is false here, so a 1-bit field shows as 0 or 1 rather than True or False.
            object readItemData = ReadItemValue(itemData, itemOffset, subItemOffset, length, type, false);
            return ConvertNumericValueToString(readItemData, length);
        }

        /// <summary>
        /// Converts an integer value to a readable string.
        /// </summary>
        /// <remarks>Either the value can be actually decimal or hexadecimal, so this function tries to put together the
        /// best of the best.</remarks>
        /// <param name="value">The value to convert; this function will call ToString() on this object.</param>
        /// <param name="bitLength">For byte values, specify the size of this variable.</param>
        /// <param name="useHexFormat">Just for internal usage in the function.</param>
        /// <returns>The converted input data.</returns>
        private static string Number2StringConversion(object value, uint bitLength, bool useHexFormat) 
        {
            // A bool is turned into byte 1 or 0 first, so it formats like a one-byte number.
            if (value is bool)
            {
                value = (byte)((bool)value ? 1 : 0);
            }
            if (useHexFormat == true) 
            {
                // Any field of up to 8 bits uses the two-digit format, whatever the boxed type.
                // For example, a 3-bit value held in an int still gets format2.
                if (bitLength <= 8)
                {
                    return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.format2>"), value);
                }
                if (value is byte)
                {
                    return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.format2>"), value);
                }
                if (value is UInt16)
                {
                    return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.format4>"), value);
                }
                if (value is UInt32)
                {
                    return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.format8>"), value);
                }
                // 64-bit values share format8 with 32-bit ones.
                if (value is UInt64)
                {
                    return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.format8>"), value);
                }
                if (value is SByte)
                {
                    return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.format2>"), value);
                }
                if (value is Int16)
                {
                    return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.format4>"), value);
                }
                if (value is Int32)
                {
                    return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.format8>"), value);
                }
                if (value is Int64)
                {
                    return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.format8>"), value);
                }
                // Other types, such as float or the "undefined" text, also go through format8.
                return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.format8>"), value);
            }
            return value.ToString();
        }

        /// <summary>
        /// Converts an integer value to a readable string.
        /// </summary>
        /// <remarks>Either the value can be actually decimal or hexadecimal, so this function tries to put together the
        /// best of the best.</remarks>
        /// <param name="value">The value to convert. Can be <b>null</b>, then this function returns <b>null</b>.</param>
        /// <param name="bitLength">Bit length of the value.</param>
        /// <returns>The decimal and hexadecimal representation of the input value.</returns>
        public static string ConvertNumericValueToString(object value, uint bitLength)
        {
            if (EcResources.Logger.InternalError.Assert(null != value, Ec.Csn("<CRAB.CommonTypeConverter.valueNull>")))
            {
                return null;
            }

            // The same value is formatted twice, as decimal text and in the hex format for its
            // width, and format9 combines the two.
            string _decimal = Number2StringConversion(value, bitLength, false);
            string _hex = Number2StringConversion(value, bitLength, true);

            return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.format9>"), _decimal, _hex);
        }

        /// <summary>
        /// Reads an item from a raw byte field value and converts it to is readable string representation.
        /// </summary>
        /// <param name="itemData">The raw byte field.</param>
        /// <param name="itemOffset">The start index where the value lies within the raw byte field.</param>
        /// <param name="subItemOffset">The start bit index where the value lies at the start index within the raw byte field.</param>
        /// <param name="length">The bit length of the value.</param>
        /// <param name="type">The raw data type of the entry.</param>
        /// <param name="bitAsBool">If a 1 bit length value should be returned as bool value.</param>
        /// <returns>The value in readable format.</returns>
        public static object ReadItemValue(byte[] itemData, uint itemOffset, uint subItemOffset, uint length, string type, bool bitAsBool)
        {
            // Bounds that cannot be read give the "undefined" resource text instead of null. The
            // result is either a number or that text.
            if (null == itemData || itemData.Length <= itemOffset || null == type)
            {
                return Ec.Csn("<CRAB.CommonTypeConverter.undefined>");
            }

            try
            {
                // Fields shorter than 8 bits are read bit by bit from one byte. Longer fields are
                // read as whole bytes.
                if (length < 8)
                {
                    // A bit offset of 8 or more moves into later bytes. For example, itemOffset 2
                    // with subItemOffset 11 becomes itemOffset 3 with subItemOffset 3.
                    if (subItemOffset >= 8)
                    {
                        uint odd = subItemOffset / 8; // add (possible) moved bit fields
                        itemOffset += odd;
                        subItemOffset -= odd * 8;
                    }
                    byte ch1 = itemData[itemOffset]; // get the relevant field
                    int X = 0;
                    // Bits are gathered least significant first. For example, with length 3,
                    // subItemOffset 2 and byte 0x1C, bits 2 to 4 are all set, so X is 7. A field
                    // that crosses into the next byte reads bits beyond 7 as 0.
                    for (int i = 0; i < length; i++)
                    {
                        // expand combined variables from one byte
                        if (GetBit(ch1, (int)subItemOffset + i))
                        {
                            int val = 1 << i;
                            X |= val;
                        }
                    }

                    // convert one bits to bool if this is desired
                    if (1 == length && bitAsBool)
                    {
                        // Only a 1-bit field with bitAsBool set comes back as bool. Every other
                        // short field comes back as an int.
                        return X == 1;
                    }

                    return X;
                }
                else
                {
                    // For fields of 8 bits or more, subItemOffset counts bits. Only whole bytes of
                    // it move the start, via subItemOffset / 8. Any out-of-range index is caught
                    // below and reported as "undefined".
                    if (itemData.Length >= (itemOffset + subItemOffset + length/8))
                    {
                        // Copies length / 8 bytes. For example, a 32-bit field copies 4 bytes
                        // starting at itemOffset + subItemOffset / 8.
                        byte[] data = new byte[length / 8];
                        for (uint i = 0; i < length / 8; i++)
                        {
                            data[i] = itemData[itemOffset + subItemOffset / 8 + i];
                        }
                        EcEniCoeOdValue odValue = new EcEniCoeOdValue() { RawValue = data };
                        // Hex text is the default result when the type string matches none of the
                        // names below.
                        object currentValue = ConvertByteArrayToString(data);
                        if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned8>")))
                        {
                            currentValue = odValue.Uint8Value;
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned16>")))
                        {
                            currentValue = odValue.Uint16Value;
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned32>")) 
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned24>")))
                        {
                            // A 24-bit field copies 3 bytes but is read through the 32-bit
                            // accessor.
                            currentValue = odValue.Uint32Value;
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned40>"))
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned48>"))
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned56>"))
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned64>")))
                        {
                            currentValue = odValue.Uint64Value;
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeByte>")))
                        {
                            currentValue = odValue.Uint8Value;
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeWord>")))
                        {
                            currentValue = odValue.Uint16Value;
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeDword>")))
                        {
                            currentValue = odValue.Uint32Value;
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned8>")))
                        {
                            currentValue = odValue.Int8Value;
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned16>")))
                        {
                            currentValue = odValue.Int16Value;
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned32>")) 
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned24>")))
                        {
                            currentValue = odValue.Int32Value;
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned40>"))
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned48>"))
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned56>"))
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned64>")))
                        {
                            currentValue = odValue.Int64Value;
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeReal32>")))
                        {
                            currentValue = odValue.Real32Value;
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeReal64>")))
                        {
                            currentValue = odValue.Real64Value;
                        }
                        return currentValue;
                    }
                }
            }
            catch
            {
                // Any failure while reading, including a bad index, gives "undefined" instead of
                // an exception.
                return Ec.Csn("<CRAB.CommonTypeConverter.undefined>");
            }
            return Ec.Csn("<CRAB.CommonTypeConverter.undefined>");
        }

        /// <summary>
        /// Writes a value given be End-User to an item within a byte array. The item is exactly specified
        /// by a given type start index within the byte array, the bit index where the start index within
        /// the byte array starts, the type length and the type.
        /// The new value as byte array is then returned.
        /// </summary>
        /// <param name="itemData">The raw byte field.</param>
        /// <param name="itemOffset">The start index where the value lies within the raw byte field.</param>
        /// <param name="subItemOffset">The start bit index where the value lies at the start index within the raw byte field.</param>
        /// <param name="length">The bit length of the value.</param>
        /// <param name="type">The raw data type of the entry.</param>
        /// <param name="newValue">The new value in readable format.</param>
        /// <returns>The new value as byte array.</returns>
        public static byte[] WriteItemValue(byte[] itemData, uint itemOffset, uint subItemOffset, uint length, string type, string newValue)
        {
            // Assert returns true when newValue is null, hence the null result.
            if (EcResources.Logger.InternalError.Assert(null != newValue, Ec.Csn("<CRAB.CommonTypeConverter.valueNull>")))
            {
                return null;
            }
            if (null == itemData || itemData.Length <= itemOffset || null == type)
            {
                return null;
            }

            try
            {
                // Integers are parsed once as unsigned. The signed value is parsed separately
                // below, because "-1" yields 0 in unsigned mode.
                ulong val = ConvertNum(newValue, false);
                byte[] newData = null;
                // Short fields change only their bits inside one byte. The result is that single
                // byte, not the whole buffer.
                if (length < 8)
                {
                    // A bit offset of 8 or more moves into later bytes. For example, subItemOffset
                    // 11 moves one byte on and becomes bit 3.
                    if (subItemOffset >= 8)
                    {
                        uint odd = subItemOffset / 8; // add (possible) moved bit fields
                        itemOffset += odd;
                        subItemOffset -= odd * 8;
                    }
                    byte ch1 = itemData[itemOffset];
                    // Bits of val beyond length are ignored. For example, writing 0x0F into a
                    // 2-bit field at bit 4 sets bits 4 and 5 and keeps the rest of the byte.
                    for (int i = 0; i < length; i++)
                    {
                        if (GetBit((byte)val, i))
                        {
                            SetBits(ref ch1, (byte)(subItemOffset + i), true);
                        }
                        else
                        {
                            SetBits(ref ch1, (byte)(subItemOffset + i), false);
                        }
                    }
                    // The caller must put this byte back at the adjusted itemOffset.
                    newData = new byte[1] { ch1 };
                }
                else
                {
                    // This bound adds length / 8 bytes, like the reader. Any failure below is
                    // caught and gives null.
                    if (itemData.Length >= (itemOffset + subItemOffset + length/8))
                    {
                        // The start value is the input parsed as hex bytes, so types not listed
                        // below return those bytes unchanged. A decimal input such as "12" is read
                        // as one byte 0x12 here before a typed setter replaces it.
                        EcEniCoeOdValue odValue = new EcEniCoeOdValue() { RawValue = ConvertStringToByteArray(newValue) };
                        if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned8>")))
                        {
                            odValue.SetUint(val, 1);
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned16>")))
                        {
                            odValue.SetUint(val, 2);
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned32>"))
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned24>")))
                        {
                            odValue.SetUint(val, 4);
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned40>"))
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned48>"))
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned56>"))
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned64>")))
                        {
                            odValue.SetUint(val, 8);
                        }

                        // This is a separate if-chain, so the Byte, Word and Dword names are
                        // checked even after an unsigned match. Only one name can match, though.
                        if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeByte>")))
                        {
                            odValue.SetUint(val, 1);
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeWord>")))
                        {
                            odValue.SetUint(val, 2);
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeDword>")))
                        {
                            odValue.SetUint(val, 4);
                        }

                        // The signed parse keeps the two's-complement bits. For example, "-1" is
                        // stored as FF for a Signed8 field.
                        long sval = (long)ConvertNum(newValue, true);
                        if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned8>")))
                        {
                            odValue.SetInt(sval, 1);
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned16>")))
                        {
                            odValue.SetInt(sval, 2);
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned32>"))
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned24>")))
                        {
                            odValue.SetInt(sval, 4);
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned40>"))
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned48>"))
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned56>"))
                            || type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeSigned64>")))
                        {
                            odValue.SetInt(sval, 8);
                        }

                        if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeReal32>")))
                        {
                            // Reals are parsed with the current culture and never with the hex
                            // prefix. A parse failure is caught below and gives null.
                            odValue.Real32Value = float.Parse(newValue);
                        }
                        else if (type.Equals(Ec.Ccs("<CRAB.CommonTypeConverter.typeReal64>")))
                        {
                            odValue.Real64Value = double.Parse(newValue);
                        }

                        // This is the encoded field only, not the merged itemData buffer.
                        newData = odValue.RawValue;
                    }
                }
                return newData;
            }
            catch
            {
                return null;
            }
        }

        #endregion Number/bit conversions

        #region Misc

        /// <summary>
        /// Generates a data type string depending on the bit length of a value.
        /// </summary>
        /// <remarks>Use this thing to avoid storing all these redundant values in ENIs.
        /// </remarks>
        /// <param name="c">The length of the data type data type.</param>
        /// <returns>The type string.</returns>
        public static string GenerateTypeByLength(uint c)
        {
            // small optimization: only byte lengths can be used for arrays
            if (c % 8 == 0)
            {
                // Only whole-byte lengths from 8 to 64 get an unsigned type name.
                if (c == 8)
                {
                    return Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned8>");
                }
                else if (c == 16)
                {
                    return Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned16>");
                }
                else if (c == 24)
                {
                    return Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned24>");
                }
                else if (c == 32)
                {
                    return Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned32>");
                }
                else if (c == 40)
                {
                    return Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned40>");
                }
                else if (c == 48)
                {
                    return Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned48>");
                }
                else if (c == 56)
                {
                    return Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned56>");
                }
                else if (c == 64)
                {
                    return Ec.Ccs("<CRAB.CommonTypeConverter.typeUnsigned64>");
                }
            }
            // Any other length, such as 12 or 72, falls back to the strInt format with the length
            // as its argument.
            return string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.strInt>"), c);
        }

        /// <summary>
        /// Like GenerateTypeByLength(c); a value that does not start on a byte boundary
        /// (unaligned) cannot take a whole-byte type and is named by its length alone.
        /// </summary>
        public static string GenerateTypeByLength(uint c, bool unaligned)
        {
            return unaligned ? string.Format(Ec.Ccs("<CRAB.CommonTypeConverter.strInt>"), c) : GenerateTypeByLength(c);
        }

        /// <summary>
        /// Computes a hash of a given string.
        /// </summary>
        /// <remarks>This function can be used to evaluate "will this COE OD change" in an ENI editor compared to a self-defined
        /// project COE OD.</remarks>
        /// <param name="data">The string to compute a hash from.</param>
        /// <returns>The hash as string.</returns>
        public static string GenerateHash(string data)
        {
            // AssertArgument returns true for null input, so null input gives null rather than a
            // hash.
            if (EcResources.Logger.InternalError.AssertArgument(null != data, Ec.Csn("<CRAB.CommonTypeConverter.stringNull>")))
            {
                return null;
            }
            // Equal strings must give equal hashes for the change check to work. That comparison
            // only holds if both sides are hashed through this same method.
            return EcHash.Compute(data);
        }

        #endregion Misc

    }
}
