using System.Collections.Generic;

namespace EcEniEngine
{
	public class EcEniCoeOd
	{
		/// <summary>
		/// Sorted by object index so objects enumerate in ascending index order.
		/// </summary>
		private SortedDictionary<uint, EcEniCoeOdObject> m_Objects;

		public SortedDictionary<uint, EcEniCoeOdObject> Objects {
			get { return m_Objects; }
			private set { m_Objects = value; }
		}

		internal EcEniFile m_AppFile { get; set; }

		internal uint m_FoldedStateId { get; private set; }

		internal EcInfoOd m_EcInfoOd { get; private set; }

		internal EcEniCoeOd(EcEniFile appFile, uint stateId, EcInfoOd ecInfoOd)
		{
			Objects = new SortedDictionary<uint, EcEniCoeOdObject>();
			m_AppFile = appFile;
			m_FoldedStateId = stateId;
			m_EcInfoOd = ecInfoOd;
		}

		/// <summary>
		/// Empty here; subclasses provide the refresh.
		/// </summary>
		public virtual void UpdateObjectsFromSlave() { }

		/// <summary>
		/// Returns false here; subclasses decide what updating means.
		/// </summary>
		public virtual bool UpdateSubIndices(uint index, bool onFirstRowExpandOnly) { return false; }
	}
}
