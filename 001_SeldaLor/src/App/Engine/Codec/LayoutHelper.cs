/*
 * Holds layout items sorted by string key.
 */
using Topology;
using System.Collections.Generic;

namespace App.Engine.Codec
{
	/// <summary>
	/// Layout Class
	/// </summary>
	internal class LayoutHelper : SortedDictionary<string, LayoutItem>
	{
		public LayoutHelper() : base()
		{
		}

		/// <summary>
		/// Copies entries; the layout items themselves stay shared with the source.
		/// </summary>
		public LayoutHelper(LayoutHelper source) : base(source)
		{
		}
	}
}
