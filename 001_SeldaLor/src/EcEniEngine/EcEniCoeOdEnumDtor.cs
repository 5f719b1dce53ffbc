/*
 * Holds the enum constants of a CoE entry, starting from an empty list.
 */
using System.Collections.Generic;

namespace EcEniEngine
{
	public class EcEniCoeOdEnumDtor 
	{
		public List<EcEniCoeOdEnumConstant> Constants { get; set; }

		public EcEniCoeOdEnumDtor()
		{
			Constants = new List<EcEniCoeOdEnumConstant>();
		}
	}
}
