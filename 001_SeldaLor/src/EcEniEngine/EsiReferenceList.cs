using EcResources.Logger;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Logger = EcResources.Logger;

namespace EcEniEngine
{
	/// <summary>
	/// An EsiReferenceList represents a list of named streams containing content of the esi files of this ENI.
	/// </summary>
	public class EsiReferenceList
	{
		/// <summary>
		/// Stored keys compare in the current culture ignoring case, while suffix lookups use the
		/// invariant culture.
		/// </summary>
		readonly Dictionary<string, Stream> elements =
			new Dictionary<string, Stream>(StringComparer.CurrentCultureIgnoreCase);

		private String CoerceKey(String pth)
		{
			// Turns "dir/x.xml" into "dir\x.xml" so both separators find the same entry.
			return (pth.IndexOf('/') != -1) ? pth.Replace('/', '\\') : pth;
		}

		/// <summary>
		/// Gets the <see cref="Stream"/> of a file contained in this EniFile, matched by the end of its name.
		/// </summary>
		/// <value>
		/// The stream.
		/// </value>
		/// <param name="id">The name of file to get.</param>
		/// <returns></returns>
		public Stream this[string id]
		{
			get
			{
				if (Logger.InternalError.AssertArgument(id != null))
					return null;

				id = CoerceKey(id);
				var found = elements.Keys.FirstOrDefault(e => e.EndsWith(id, StringComparison.InvariantCultureIgnoreCase));
				// The end-of-name match is tried first, even when an exact key exists, so the
				// first matching key in dictionary order wins. If nothing matches, the dictionary
				// indexer throws KeyNotFoundException.
				return (found != null) ? elements[found] : elements[id];
			}
		}

		/// <summary>
		/// Gets an array of the names of all stored elements in this referenceList.
		/// </summary>
		/// <value>
		/// The keys.
		/// </value>
		public string[] Keys { get { return elements.Keys.ToArray(); } }

		/// <summary>
		/// Returns true if a given name matches an element in this referencelist, or the end of an element's name
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public bool ContainsKey(string id)
		{
			if (Logger.InternalError.AssertArgument(id != null))
				return false;

			id = CoerceKey(id);
			if (elements.ContainsKey(id))
			   return true;

			// The suffix test is plain text, not path-aware, so "b.xml" also matches "ab.xml".
			if (elements.Keys.FirstOrDefault(e => e.EndsWith(id, StringComparison.InvariantCultureIgnoreCase)) != null)
				return true;

			return false;
		}

		/// <summary>
		/// Adds a named stream to this referenceList.
		/// </summary>
		/// <param name="key">the name to store the stream</param>
		/// <param name="value">the value</param>
		public void Add(string key, Stream value)
		{
			if (Logger.InternalError.AssertArgument(key != null))
				return;

			if (Logger.InternalError.AssertArgument(value != null))
				return;

			// Keys are normalized before storing, so "A/b.xml" and "a\b.xml" collide, and
			// Dictionary.Add throws on the duplicate.
			elements.Add(CoerceKey(key), value);
		}
	}
}
