/*
 * Name and integer value of one enum constant; ToString shows the name.
 */
namespace EcEniEngine
{
	public class EcEniCoeOdEnumConstant
	{
		public string Name { get; set; }

		public int Value { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
