namespace EcEniEngine
{
	/// <summary>
	/// Data types of CoE object dictionary entries. ENoEntry is zero and stands for a type name
	/// that is not known.
	/// </summary>
	public enum EcEniCoeOdDataType
	{
		ENoEntry,
		EBoolean,
		EBit,
		EByte,
		EWord,
		EDword,
		EBit1,
		EBit2,
		EBit3,
		EBit4,
		EBit5,
		EBit6,
		EBit7,
		EBit8,
		EBitArr8,
		EBitArr16,
		EBitArr32,
		EInteger8,
		EInteger16,
		EInteger24,
		EInteger32,
		EInteger40,
		EInteger48,
		EInteger56,
		EInteger64,
		EUnsigned8,
		EUnsigned16,
		EUnsigned24,
		EUnsigned32,
		EUnsigned40,
		EUnsigned48,
		EUnsigned56,
		EUnsigned64,
		EReal32,
		EReal64,
		EVisibleString,
		EOctetString,
		EUnicodeString,
		ETimeOfDay,
		ETimeDifference,
		EArrayOfInteger8,
		EArrayOfInteger16,
		EArrayOfInteger32,
		EArrayOfUnsigned32,
		EBit9,
		EBit10,
		EBit11,
		EBit12,
		EBit13,
		EBit14,
		EBit15,
		EBit16,
		EUnknown,
		EEnum,
		EPdoMapping
	}

	/// <summary>
	/// ENoAccess is zero, and so it is the value of an unset field.
	/// </summary>
	public enum EcEniCoeOdAccessFlags
	{
		ENoAccess,
		EReadOnly,
		EWriteOnly,
		EReadWrite
	}

	/// <summary>
	/// EInit has no case in ConvertInfoOdAccessFlags, so it is mapped like EOp.
	/// </summary>
	public enum EcEniCoeOdEthercatState
	{
		EPreop,
		ESafeop,
		EOp,
		EInit
	}

	/// <summary>
	/// Names of the CoE data types; the same names as the SoE data types.
	/// </summary>
	public static class EcEniCoeOdDataTypeHelper
	{
		/// <summary>
		/// arrayMemberCnt only affects the string and array types. The visible-string name embeds
		/// the count itself, while the octet, unicode and array names embed the count minus one;
		/// for example, 10 gives 10 and 9. With the default 0, the latter embed -1.
		/// </summary>
		public static string GetName(this EcEniCoeOdDataType input, int arrayMemberCnt = 0)
		{
			switch (input)
			{
				case EcEniCoeOdDataType.EBoolean:           { return za.aoq.im();  }
				case EcEniCoeOdDataType.EBit:               { return za.aoq.iN();  }
				case EcEniCoeOdDataType.EByte:              { return za.aoq.@in();  }
				case EcEniCoeOdDataType.EWord:              { return za.aoq.iO();  }
				case EcEniCoeOdDataType.EDword:             { return za.aoq.io();  }
				case EcEniCoeOdDataType.EBit1:              { return za.aoq.iP();  }
				case EcEniCoeOdDataType.EBit2:              { return za.aoq.ip();  }
				case EcEniCoeOdDataType.EBit3:              { return za.aoq.iQ();  }
				case EcEniCoeOdDataType.EBit4:              { return za.aoq.iq();  }
				case EcEniCoeOdDataType.EBit5:              { return za.aoq.iR();  }
				case EcEniCoeOdDataType.EBit6:              { return za.aoq.ir();  }
				case EcEniCoeOdDataType.EBit7:              { return za.aoq.iS();  }
				case EcEniCoeOdDataType.EBit8:              { return za.aoq.@is();  }
				case EcEniCoeOdDataType.EBitArr8:           { return za.aoq.iT();  }
				case EcEniCoeOdDataType.EBitArr16:          { return za.aoq.it();  }
				case EcEniCoeOdDataType.EBitArr32:          { return za.aoq.iU();  }
				case EcEniCoeOdDataType.EInteger8:          { return za.aoq.iu();  }
				case EcEniCoeOdDataType.EInteger16:         { return za.aoq.iV();  }
				case EcEniCoeOdDataType.EInteger24:         { return za.aoq.iv();  }
				case EcEniCoeOdDataType.EInteger32:         { return za.aoq.iW();  }
				case EcEniCoeOdDataType.EInteger40:         { return za.aoq.iw();  }
				case EcEniCoeOdDataType.EInteger48:         { return za.aoq.iX();  }
				case EcEniCoeOdDataType.EInteger56:         { return za.aoq.ix();  }
				case EcEniCoeOdDataType.EInteger64:         { return za.aoq.iY();  }
				case EcEniCoeOdDataType.EUnsigned8:         { return za.aoq.iy();  }
				case EcEniCoeOdDataType.EUnsigned16:        { return za.aoq.iZ();  }
				case EcEniCoeOdDataType.EUnsigned24:        { return za.aoq.iz();  }
				case EcEniCoeOdDataType.EUnsigned32:        { return za.aoq.JA();  }
				case EcEniCoeOdDataType.EUnsigned40:        { return za.aoq.Ja();  }
				case EcEniCoeOdDataType.EUnsigned48:        { return za.aoq.JB();  }
				case EcEniCoeOdDataType.EUnsigned56:        { return za.aoq.Jb();  }
				case EcEniCoeOdDataType.EUnsigned64:        { return za.aoq.JC();  }
				case EcEniCoeOdDataType.EReal32:            { return za.aoq.Jc();  }
				case EcEniCoeOdDataType.EReal64:            { return za.aoq.JD();  }
				case EcEniCoeOdDataType.EVisibleString:     { return za.aoq.Jd() + arrayMemberCnt.ToString() + za.aoq.FB(); }
				case EcEniCoeOdDataType.EOctetString:       { return za.aoq.JE() + (arrayMemberCnt - 1) + za.aoq.Je(); }
				case EcEniCoeOdDataType.EUnicodeString:     { return za.aoq.JE() + (arrayMemberCnt - 1) + za.aoq.JF(); }
				case EcEniCoeOdDataType.EArrayOfInteger16:  { return za.aoq.JE() + (arrayMemberCnt - 1) + za.aoq.Jf(); }
				case EcEniCoeOdDataType.EArrayOfInteger8:   { return za.aoq.JE() + (arrayMemberCnt - 1) + za.aoq.JG(); }
				case EcEniCoeOdDataType.EArrayOfInteger32:  { return za.aoq.JE() + (arrayMemberCnt - 1) + za.aoq.Jg(); }
				case EcEniCoeOdDataType.EArrayOfUnsigned32: { return za.aoq.JE() + (arrayMemberCnt - 1) + za.aoq.JH(); }

				// This also covers ENoEntry, EUnknown, EEnum, EPdoMapping, the time types and
				// EBit9 to EBit16, which get no name of their own here.
				default:                                    { return za.aoq.Bm();  }
			}
		}

		/// <summary>
		/// The name with the element count taken from the bit length: one byte per element for
		/// visible and octet strings and arrays of Integer8, two for unicode strings and arrays of
		/// Integer16, four for arrays of Integer32 and Unsigned32.
		/// </summary>
		public static string GetNameWithBitLen(this EcEniCoeOdDataType input, uint bitLen)
		{
			// For example, 80 bits give 10 elements for a visible string, 5 for a unicode string
			// and 2 for an array of Unsigned32. Integer division drops any partial element.
			switch (input)
			{
				case EcEniCoeOdDataType.EVisibleString:
				case EcEniCoeOdDataType.EOctetString:
				case EcEniCoeOdDataType.EArrayOfInteger8:
					return GetName(input, (int)bitLen / 8);
				case EcEniCoeOdDataType.EUnicodeString:
				case EcEniCoeOdDataType.EArrayOfInteger16:
					return GetName(input, (int)bitLen / 8 / 2);
				case EcEniCoeOdDataType.EArrayOfInteger32:
				case EcEniCoeOdDataType.EArrayOfUnsigned32:
					return GetName(input, (int)bitLen / 8 / 4);
				default:
					return GetName(input, 0);
			}
		}

		/// <summary>
		/// A type name that is not known gives the input value back.
		/// </summary>
		public static EcEniCoeOdDataType Parse(this EcEniCoeOdDataType input, string dtString)
		{
			// Assert returns true when the condition fails, so null or empty input gives the input
			// back.
			if (EcResources.Logger.InternalError.Assert(!string.IsNullOrEmpty(dtString), za.aoq.LE()))
				{ return input; }

			// Surrounding whitespace is ignored, but the comparison itself is case-sensitive.
			dtString = dtString.Trim();

			// Exact names are tried first, so a name equal to a simple type never reaches the
			// prefix tests below.
			switch (dtString)
			{
				case var s when s == za.aoq.im():  { return EcEniCoeOdDataType.EBoolean; }
				case var s when s == za.aoq.iN():  { return EcEniCoeOdDataType.EBit; }
				case var s when s == za.aoq.@in():  { return EcEniCoeOdDataType.EByte; }
				case var s when s == za.aoq.iO():  { return EcEniCoeOdDataType.EWord; }
				case var s when s == za.aoq.io():  { return EcEniCoeOdDataType.EDword; }
				case var s when s == za.aoq.iP():  { return EcEniCoeOdDataType.EBit1; }
				case var s when s == za.aoq.ip():  { return EcEniCoeOdDataType.EBit2; }
				case var s when s == za.aoq.iQ():  { return EcEniCoeOdDataType.EBit3; }
				case var s when s == za.aoq.iq():  { return EcEniCoeOdDataType.EBit4; }
				case var s when s == za.aoq.iR():  { return EcEniCoeOdDataType.EBit5; }
				case var s when s == za.aoq.ir():  { return EcEniCoeOdDataType.EBit6; }
				case var s when s == za.aoq.iS():  { return EcEniCoeOdDataType.EBit7; }
				case var s when s == za.aoq.@is():  { return EcEniCoeOdDataType.EBit8; }
				case var s when s == za.aoq.iT():  { return EcEniCoeOdDataType.EBitArr8; }
				case var s when s == za.aoq.it():  { return EcEniCoeOdDataType.EBitArr16; }
				case var s when s == za.aoq.iU():  { return EcEniCoeOdDataType.EBitArr32; }
				case var s when s == za.aoq.iu():  { return EcEniCoeOdDataType.EInteger8; }
				case var s when s == za.aoq.iV():  { return EcEniCoeOdDataType.EInteger16; }
				case var s when s == za.aoq.iv():  { return EcEniCoeOdDataType.EInteger24; }
				case var s when s == za.aoq.iW():  { return EcEniCoeOdDataType.EInteger32; }
				case var s when s == za.aoq.iw():  { return EcEniCoeOdDataType.EInteger40; }
				case var s when s == za.aoq.iX():  { return EcEniCoeOdDataType.EInteger48; }
				case var s when s == za.aoq.ix():  { return EcEniCoeOdDataType.EInteger56; }
				case var s when s == za.aoq.iY():  { return EcEniCoeOdDataType.EInteger64; }
				case var s when s == za.aoq.iy():  { return EcEniCoeOdDataType.EUnsigned8; }
				case var s when s == za.aoq.iZ():  { return EcEniCoeOdDataType.EUnsigned16; }
				case var s when s == za.aoq.iz():  { return EcEniCoeOdDataType.EUnsigned24; }
				case var s when s == za.aoq.JA():  { return EcEniCoeOdDataType.EUnsigned32; }
				case var s when s == za.aoq.Ja():  { return EcEniCoeOdDataType.EUnsigned40; }
				case var s when s == za.aoq.JB():  { return EcEniCoeOdDataType.EUnsigned48; }
				case var s when s == za.aoq.Jb():  { return EcEniCoeOdDataType.EUnsigned56; }
				case var s when s == za.aoq.JC():  { return EcEniCoeOdDataType.EUnsigned64; }
				case var s when s == za.aoq.Jc():  { return EcEniCoeOdDataType.EReal32; }
				case var s when s == za.aoq.JD():  { return EcEniCoeOdDataType.EReal64; }
			}

			// The visible-string test needs only its prefix; the others need the shared prefix
			// plus a type-specific suffix, tried in this order.
			if (dtString.StartsWith(za.aoq.Jd())) { return EcEniCoeOdDataType.EVisibleString; }
			if (dtString.StartsWith(za.aoq.JE()) && dtString.EndsWith(za.aoq.Je())) { return EcEniCoeOdDataType.EOctetString; }
			if (dtString.StartsWith(za.aoq.JE()) && dtString.EndsWith(za.aoq.JF())) { return EcEniCoeOdDataType.EUnicodeString; }
			if (dtString.StartsWith(za.aoq.JE()) && dtString.EndsWith(za.aoq.Jf())) { return EcEniCoeOdDataType.EArrayOfInteger16; }
			if (dtString.StartsWith(za.aoq.JE()) && dtString.EndsWith(za.aoq.JG())) { return EcEniCoeOdDataType.EArrayOfInteger8; }
			if (dtString.StartsWith(za.aoq.JE()) && dtString.EndsWith(za.aoq.Jg())) { return EcEniCoeOdDataType.EArrayOfInteger32; }
			if (dtString.StartsWith(za.aoq.JE()) && dtString.EndsWith(za.aoq.JH())) { return EcEniCoeOdDataType.EArrayOfUnsigned32; }

			// Returning the input lets the caller choose the value for an unknown name; the
			// creator passes ENoEntry.
			return input;
		}
	}

	public static class EcEniCoeOdAccessFlagsHelper
	{
		/// <summary>
		/// The default branch covers ENoAccess and any undefined value.
		/// </summary>
		public static string GetName(this EcEniCoeOdAccessFlags input)
		{
			switch (input)
			{
				case EcEniCoeOdAccessFlags.EReadOnly:   { return za.aoq.JJ();  }
				case EcEniCoeOdAccessFlags.EWriteOnly:  { return za.aoq.Jj();  }
				case EcEniCoeOdAccessFlags.EReadWrite:  { return za.aoq.JK();  }
				default:                                { return za.aoq.Jk();  }
			}
		}
	}
}
