/*
 * Reads sectioned key/value text held in a LineSource, one line at a time. A cursor in ParseState
 * marks where searches resume: each successful Find moves it to just past the found line. Each
 * search starts one line before the cursor, so callers use Advance to step past a found line, or
 * assign a saved ParseState clone to rewind. Header lines are recognised by a leading string and
 * sectionPattern, and entry lines by entryPattern. The numeric readers add parsing and range
 * checks on top of the string lookup, and MatchOptions choose between exact and prefix section
 * names and say which matching header counts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using App.Engine.Codec;

namespace App.Engine
{
	internal class ConfigParser
	{
		public ConfigParser(LineSource source)
		{
			this.source = source;
		}

		public LineSource Source
		{
			get
			{
				return this.source;
			}
		}

		/// <summary>
		/// Replaces the state with a copy of itself, so its Parts list is no longer shared with any
		/// ParseState captured earlier.
		/// </summary>
		public void SaveState()
		{
			this.state = this.state.Clone();
		}

		/// <summary>
		/// Puts the cursor back to 0, so the next Find scans from the first line.
		/// </summary>
		public void ResetState()
		{
			this.state = new ParseState();
		}

		public void Advance()
		{
			this.state.LineIndex++;
		}

		/// <summary>
		/// Compares the header's captured name with sectionName, ignoring case under the invariant
		/// culture. The whole name must be equal, or only its start when options.PrefixMatch is
		/// set. On a match the name is split at backslashes into state.Parts, so "ab\cd" gives two
		/// parts. A failed match leaves section and Parts unchanged.
		/// </summary>
		public bool MatchSection(string line, string sectionName, ref string section)
		{
			Match match = ConfigParser.sectionPattern.Match(line);
			if (match.Success)
			{
				string value = match.Groups[Localization.Messages.rG()].Value;
				if (this.options.PrefixMatch ? value.StartsWith(sectionName, StringComparison.InvariantCultureIgnoreCase) : (string.Compare(value, sectionName, StringComparison.InvariantCultureIgnoreCase) == 0))
				{
					section = value;
					string[] parts = section.Split(new char[]
					{
						'\\'
					});
					this.state.Parts = new List<string>(parts);
					return true;
				}
			}
			return false;
		}

		public bool SeekLine(string sectionName)
		{
			string text = Localization.Messages.N();
			return this.Find(sectionName, null, ref text);
		}

		public bool SeekNext()
		{
			string text = Localization.Messages.N();
			return this.Find(null, null, ref text);
		}

		/// <summary>
		/// Tries three notations in turn. After the Rs() prefix, the text minus its first two
		/// characters is read as hex, so hex 1A gives 26. After the S() prefix, the whole text is
		/// read as base 8, and a conversion error returns false. Otherwise the text is read as
		/// plain decimal. A hex text that fails to parse falls through to the later forms.
		/// </summary>
		public bool TryReadUInt32(string sectionName, string key, ref uint value)
		{
			string text = Localization.Messages.N();
			if (!this.Find(sectionName, key, ref text))
			{
				return false;
			}
			if (text.StartsWith(Localization.Messages.Rs()) && uint.TryParse(text.Substring(2), NumberStyles.AllowHexSpecifier, null, out value))
			{
				return true;
			}
			try
			{
				if (text.StartsWith(Localization.Messages.S()))
				{
					value = Convert.ToUInt32(text, 8);
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
			return uint.TryParse(text, out value);
		}

		/// <summary>
		/// Reads 32 bits, then checks the range: 70000 returns false and leaves value unchanged.
		/// </summary>
		public bool TryReadUInt16(string sectionName, string key, ref ushort value)
		{
			uint number = 0U;
			if (!this.TryReadUInt32(sectionName, key, ref number))
			{
				return false;
			}
			if (number <= 65535U)
			{
				value = (ushort)number;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Works like TryReadUInt16 but with a limit of 255, so 300 is rejected.
		/// </summary>
		public bool TryReadByte(string sectionName, string key, ref byte value)
		{
			uint number = 0U;
			if (!this.TryReadUInt32(sectionName, key, ref number))
			{
				return false;
			}
			if (number <= 255U)
			{
				value = (byte)number;
				return true;
			}
			return false;
		}

		public bool TryReadString(string sectionName, string key, ref string value)
		{
			return this.Find(sectionName, key, ref value);
		}

		/// <summary>
		/// The key comparison ignores case. state.Name and state.Value change only on a match, and
		/// the returned value is trimmed.
		/// </summary>
		private bool MatchEntry(string line, string key, ref string value)
		{
			Match match = ConfigParser.entryPattern.Match(line);
			if (match.Success && string.Compare(match.Groups[Localization.Messages.KP()].Value, key, StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				this.state.Name = match.Groups[Localization.Messages.rg()].Value;
				this.state.Value = match.Groups[Localization.Messages.CI()].Value;
				value = match.Groups[Localization.Messages.CC()].Value.Trim();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Scans forward from one line before the cursor, skipping lines that start with Fe(). With
		/// no section given, the search stays inside the current block. On reaching a header line,
		/// a key lookup returns false, while a plain seek with no key returns true there. With a
		/// section given, headers are matched until the RequiredCount-th match, and from then on
		/// each line is tried only as an entry. Success sets LineIndex to the found line plus one;
		/// failure leaves it unchanged.
		/// </summary>
		private bool Find(string sectionName, string key, ref string value)
		{
			int matchCount = 0;
			bool noSection = sectionName == null;
			bool noKey = key == null;
			bool inSection = noSection;
			for (int i = ((this.state.LineIndex >= 1) ? (this.state.LineIndex - 1) : 0); i < this.source.Lines.Count; i++)
			{
				string line = this.source.Lines[i].Trim();
				if (!line.StartsWith(Localization.Messages.Fe()))
				{
					if (noSection && line.StartsWith(Localization.Messages.rH()))
					{
						if (!noKey)
						{
							break;
						}
						this.state.LineIndex = i + 1;
						return true;
					}
					else
					{
						if (inSection)
						{
							if (this.MatchEntry(line, key, ref value))
							{
								this.state.LineIndex = i + 1;
								return true;
							}
						}
						else if (line.StartsWith(Localization.Messages.rH()))
						{
							string section = Localization.Messages.N();
							if (this.MatchSection(line, sectionName, ref section))
							{
								matchCount++;
							}
							// With the default RequiredCount of 1, the first matching header opens
							// the section; with 2, the first one is passed over.
							inSection = ((long)matchCount == (long)((ulong)this.options.RequiredCount));
							if (inSection && noKey)
							{
								this.state.LineIndex = i + 1;
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		public const string Indent = "    ";

		private static readonly Regex sectionPattern = new Regex(Localization.Messages.rh(), RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

		private static readonly Regex entryPattern = new Regex(Localization.Messages.rI(), RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

		private readonly LineSource source;

		public MatchOptions options = new MatchOptions();

		public ParseState state = new ParseState();
	}
}
