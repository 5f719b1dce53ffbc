/*
 * Holds the cursor and last match results shared by ConfigParser and ModuleBuilder. Clone copies
 * Parts into a new list, so a saved state is unaffected by later reads.
 */
using System.Collections.Generic;
using App.Engine.Codec;

namespace App.Engine
{
	internal class ParseState
	{
		public ParseState Clone()
		{
			ParseState copy = (ParseState)base.MemberwiseClone();
			copy.Parts = new List<string>(this.Parts);
			return copy;
		}

		public int LineIndex;

		public string Name = Localization.Messages.N();

		public string Value = Localization.Messages.N();

		public List<string> Parts = new List<string>();
	}
}
