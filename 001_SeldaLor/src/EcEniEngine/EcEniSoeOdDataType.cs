namespace EcEniEngine
{
	/// <summary>
	/// Data types of SoE object dictionary entries. EUnknown is zero: a type name that Parse does
	/// not know gives it.
	/// </summary>
	public enum EcEniSoeOdDataType
	{
		EUnknown,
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
		EArrayOfInteger8,
		EArrayOfInteger16,
		EArrayOfInteger32,
		EArrayOfUnsigned32
	}

	public enum EcEniSoeOdAccessFlags
	{
		ENoAccess,
		EReadOnly,
		EWriteOnly,
		EReadWrite
	}
}
