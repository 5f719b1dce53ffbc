/*
 * Settings read by ConfigParser.Find: which matching header counts, and whether prefix matching is
 * used.
 */
namespace App.Engine
{
	internal class MatchOptions
	{
		public MatchOptions Clone()
		{
			return (MatchOptions)base.MemberwiseClone();
		}

		public uint RequiredCount = 1u;

		public bool PrefixMatch;
	}
}
