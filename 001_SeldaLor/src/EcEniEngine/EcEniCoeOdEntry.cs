/*
 * Holds the description of one object-dictionary subentry (subindex, name, data type index, bit
 * size, unit, enum description) together with value and flags objects. The base update methods do
 * no transfer and return false, so derived classes override them. ConvertMasterString turns a
 * fixed-size byte buffer into a string.
 */
namespace EcEniEngine
{
	using System;

	public class EcEniCoeOdEntry
	{
		private uint subIndex = 0;
		private string name;
		private uint coEDataTypeIdx = 0;
		private EcEniCoeOdEnumDtor coeOdEnumDescription;
		private uint bitSize = 0; // BitSize
		private EcEniCoeOdValue value;
		private uint? unit = null;
		private EcEniCoeOdFlags flags;

		public uint SubIndex
		{
			get { return subIndex; }
			set { subIndex = value; }
		}
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		public uint CoEDataTypeIdx
		{
			get { return coEDataTypeIdx; }
			set { coEDataTypeIdx = value; }
		}
		public EcEniCoeOdEnumDtor CoeOdEnumDescription
		{
			get { return coeOdEnumDescription; }
			set { coeOdEnumDescription = value; }
		}
		public uint BitSize
		{
			get { return bitSize; }
			set { bitSize = value; }
		}
		public EcEniCoeOdValue Value
		{
			get { return this.value; }
			protected set { this.value = value; }
		}
		public uint? Unit
		{
			get { return unit; }
			set { unit = value; }
		}
		public EcEniCoeOdFlags Flags
		{
			get { return flags; }
			protected set { flags = value; }
		}

		public EcEniCoeOdEntry()
		{
			// Creating both objects here means Value and Flags are set after construction, and
			// their protected setters let only derived classes replace them.
			this.Value = new EcEniCoeOdValue();
			this.Flags = new EcEniCoeOdFlags();
		}

        public override string ToString()
		{
			return this.Name;
		}

		public virtual bool UpdateEntryFromSlave()
		{
			return false;
		}

		public virtual bool UpdateEntryToSlave(out uint errorCode, out string errorText)
		{
			errorCode = 0;
			errorText = za.aoq.d();
			return false;
		}

		public virtual string ConvertMasterString(byte[] text, bool isUnicode)
		{
			// Null or empty input returns early, without decoding.
			if (text == null || text.Length == 0)
			{
				return za.aoq.d();
			}

			// CoE strings are 0-terminated
			// we support UTF-8 as well as Unicode (UTF-16)
			// the byte[] is filled up to max count, so all string which differ in length
			// contain bytes with '0' at end
			if (isUnicode)
			{
				// Unicode -> UTF-8
				text = System.Text.Encoding.Convert(
					System.Text.Encoding.Unicode, System.Text.Encoding.UTF8, text);
			}

			// UTF-16 input was already converted to UTF-8 above, so one UTF-8 decode covers both
			// cases.
			System.Text.Encoding enc = new System.Text.UTF8Encoding();
			string s = enc.GetString(text);

			// slave strings are 0-terminated, remove 0-termination
			if (s.IndexOf('\0') != -1)
			{
				// Cuts at the first NUL, so the buffer's padding is dropped: the bytes 'A','B',0,0
				// give "AB".
				s = s.Substring(0, s.IndexOf('\0'));
			}
			return s;
		}

	}
}
