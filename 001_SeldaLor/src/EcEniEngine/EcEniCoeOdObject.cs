namespace EcEniEngine
{
	using System.Collections.Generic;

	/// <summary>
	/// One object of a CoE object dictionary; entries are keyed and ordered by sub-index through
	/// the sorted dictionary.
	/// </summary>
	public class EcEniCoeOdObject
	{
		private EcEniCoeOd coeOd;
		private uint index = 0;
		private string name;
		private uint coEDataTypeIdx = 0;
		private uint bitSize = 0; // BitSize
		private bool dependOnSlot = false;
		private bool dependOnSlotGroup = false;
		/// <summary>
		/// Created empty in the constructor and never replaced from outside, so callers may add to
		/// it directly.
		/// </summary>
		private SortedDictionary<uint, EcEniCoeOdEntry> entries;
        
        internal EcEniCoeOd Od
        {
            get { return coeOd; }
            set { this.coeOd = value; }
        }

        #region Properties

        public uint Index
		{
			get { return index; }
			set { index = value; }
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
		public uint BitSize
		{
			get { return bitSize; }
			set { bitSize = value; }
		}
		public bool DependOnSlot
		{
			get { return dependOnSlot; }
			set { dependOnSlot = value; }
		}
		public bool DependOnSlotGroup
		{
			get { return dependOnSlotGroup; }
			set { dependOnSlotGroup = value; }
		}
		public SortedDictionary<uint, EcEniCoeOdEntry> Entries
		{
			get { return entries; }
			private set { entries = value; }
		}

		#endregion // Properties

		/// <summary>
		/// The owning dictionary is kept so an object can reach its container; it is stored as
		/// given, even null.
		/// </summary>
		public EcEniCoeOdObject(EcEniCoeOd od)
		{
			this.Od = od;
			Entries = new SortedDictionary<uint, EcEniCoeOdEntry>();
		}

		public override string ToString()
		{
			return string.Format(za.aoq.Bs(),
				this.Index, this.Name, Entries.Count);
		}

		/// <summary>
		/// Does nothing here; a subclass that reads from a device fills Entries.
		/// </summary>
		public virtual void UpdateEntriesFromSlave()
		{
		}
	}
}
