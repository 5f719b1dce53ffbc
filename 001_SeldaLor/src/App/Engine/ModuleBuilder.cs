/*
 * Builds a DictionaryDefinition from sectioned definition text. BuildModule reads three list
 * sections that name object indexes. For each index, ReadObjectList seeks the header written with
 * RR(), and ReadObject reads that block's keys into an ObjectDefinition; record kinds also read
 * their sub-index sections through ReadSubIndexes. Every lookup goes through one ConfigParser,
 * whose cursor is reset, saved and restored between reads; ReadSubIndexes turns its PrefixMatch
 * option on and ReadObject turns it off. Load failures are published as a warning on root and
 * turned into a null result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using App.Engine.Codec;
using App.Engine.Models;
using EcEniEngine;
using Topology;

namespace App.Engine
{
	internal class ModuleBuilder
	{
		/// <summary>
		/// A missing stream becomes a FileNotFoundException, so it is reported by the same warning
		/// as other errors. The stream is released in finally on every path, and null is returned
		/// after any failure.
		/// </summary>
		public static DictionaryDefinition LoadRelative(CoreRoot root, string fileName, string basePath)
		{
			Stream stream = null;
			try
			{
				stream = CoreSession.GetDataIo().GetReadRelativeFileStream(fileName, basePath);
				if (stream == null)
				{
					throw new FileNotFoundException();
				}
				return ModuleBuilder.LoadStream(root, stream, fileName);
			}
			catch (Exception ex)
			{
				root.Publish(EcEniEngineCode.EWrnProcessingExtModuleFailed, new object[]
				{
					fileName,
					ex.Message
				});
			}
			finally
			{
				CoreSession.GetDataIo().ReleaseStream(stream);
			}
			return null;
		}

		/// <summary>
		/// If FromStream fails it returns null, and the first search over that source throws inside
		/// BuildModule. The catch here publishes that error and returns null.
		/// </summary>
		public static DictionaryDefinition LoadStream(CoreRoot root, Stream stream, string fileName)
		{
			try
			{
				LineSource source = LineSource.FromStream(stream);
				ModuleBuilder builder = new ModuleBuilder(source);
				return builder.BuildModule();
			}
			catch (Exception ex)
			{
				root.Publish(EcEniEngineCode.EWrnProcessingExtModuleFailed, new object[]
				{
					fileName,
					ex.Message
				});
			}
			return null;
		}

		internal ModuleBuilder(LineSource source)
		{
			this.parser = new ConfigParser(source);
		}

		/// <summary>
		/// Lists are read in a fixed order. An index already stored by an earlier list keeps its
		/// first definition.
		/// </summary>
		internal DictionaryDefinition BuildModule()
		{
			DictionaryDefinition dictionary = new DictionaryDefinition();
			this.ReadObjectList(dictionary, Localization.Messages.Rm());
			this.ReadObjectList(dictionary, Localization.Messages.RN());
			this.ReadObjectList(dictionary, Localization.Messages.Rn());
			return dictionary;
		}

		/// <summary>
		/// Expects the cursor on the line after the object's header. Each key read first restores
		/// the saved state, so keys may appear in any order within the block. Without the RO() name
		/// the object is skipped entirely.
		/// </summary>
		private void ReadObject(DictionaryDefinition dictionary, ushort index)
		{
			ushort value = 0;
			string name = Localization.Messages.N();
			ParseState saved = this.parser.state.Clone();
			if (!this.parser.TryReadString(null, Localization.Messages.RO(), ref name))
			{
				return;
			}
			// A missing or unparsable Ro() key leaves the kind as Nested. A code outside the six
			// kinds passes none of the checks below, so such an object is stored with only its
			// name and index.
			ItemKind kind = ItemKind.Nested;
			this.parser.state = saved.Clone();
			if (this.parser.TryReadUInt16(null, Localization.Messages.Ro(), ref value))
			{
				kind = (ItemKind)value;
			}
			// Simple defaults to Bytes when no CM() code is given; the other kinds start at None.
			DataType dataType = (kind == ItemKind.Simple) ? DataType.Bytes : DataType.None;
			if (((kind == ItemKind.Simple || kind == ItemKind.Repeated) || kind == ItemKind.Indexed) || (((kind == ItemKind.Nested || kind == ItemKind.Linked) || kind == ItemKind.Cyclic)))
			{
				this.parser.state = saved.Clone();
				if (this.parser.TryReadUInt16(null, Localization.Messages.CM(), ref value))
				{
					dataType = (DataType)value;
				}
			}
			string sourceText = null;
			if (kind == ItemKind.Simple || kind == ItemKind.Repeated || kind == ItemKind.Nested)
			{
				this.parser.state = saved.Clone();
				// A Simple object without RP() gets KA(), which ResolveSource maps to
				// Priority.Second.
				if (!this.parser.TryReadString(null, Localization.Messages.RP(), ref sourceText) && kind == ItemKind.Simple)
				{
					sourceText = Localization.Messages.KA();
				}
			}
			string defaultText = null;
			if (kind == ItemKind.Simple || kind == ItemKind.Repeated || kind == ItemKind.Nested)
			{
				this.parser.state = saved.Clone();
				this.parser.TryReadString(null, Localization.Messages.Rp(), ref defaultText);
			}
			ushort flags = 0;
			if (kind == ItemKind.Repeated || kind == ItemKind.Nested)
			{
				this.parser.state = saved.Clone();
				this.parser.TryReadUInt16(null, Localization.Messages.RQ(), ref flags);
			}
			// Read as a byte: a count over 255 fails and stays 0, and ReadSubIndexes then returns
			// at once.
			byte subCount = 0;
			if (((kind == ItemKind.Indexed || kind == ItemKind.Linked) || kind == ItemKind.Cyclic))
			{
				this.parser.state = saved.Clone();
				this.parser.TryReadByte(null, Localization.Messages.Rq(), ref subCount);
			}
			ObjectDefinition newDefinition = new ObjectDefinition(dictionary);
			newDefinition.Name = name;
			newDefinition.Index = index;
			ObjectDefinition definition = newDefinition;
			// An index already present keeps its earlier definition; the one built here is filled
			// in but never stored.
			if (!dictionary.Objects.ContainsKey((uint)index))
			{
				dictionary.Objects.Add((uint)index, definition);
			}
			if (kind == ItemKind.Nested || kind == ItemKind.Repeated || kind == ItemKind.Simple)
			{
				definition.DataType = this.RegisterDataType(dictionary, dataType);
				// Length 0 is passed, so Text gives 0 bits, FixedBytes 8 and FixedChars 16.
				definition.BitSize = FieldTypeExtensions.GetBitSize(dataType, 0);
				if (!string.IsNullOrEmpty(sourceText))
				{
					ObjectFlags info = new ObjectFlags();
					AccessRights detail = new AccessRights();
					detail.Access = FieldTypeExtensions.ResolveSource(Priority.First, sourceText);
					info.Access = detail;
					definition.Flags = info;
				}
				if (!string.IsNullOrEmpty(defaultText))
				{
					definition.DefaultValue = new DefaultValueDefinition();
					this.SetDefaultValue(definition.DefaultValue, dataType, defaultText);
				}
				if (flags != 0)
				{
					if (definition.Flags == null)
					{
						definition.Flags = new ObjectFlags();
					}
					// Any nonzero flags value has the same effect. An m is created first when Flags
					// is null.
					definition.Flags.PdoMapping = new Encoding2?(Encoding2.Fourth);
					return;
				}
			}
			else
			{
				if (kind == ItemKind.Cyclic || kind == ItemKind.Indexed)
				{
					definition.DataType = Localization.Messages.pI() + index.ToString(Localization.Messages.RR());
					RecordType newRecord = new RecordType(dictionary);
					newRecord.Name = definition.DataType;
					RecordType record = newRecord;
					// ReadSubIndexes hangs sub items on definition.DefaultValue, so the
					// DefaultValueDefinition must be attached before it runs.
					definition.DefaultValue = new DefaultValueDefinition();
					this.ReadSubIndexes(dictionary, definition, record, subCount);
					// ReadSubIndexes leaves PrefixMatch on; turning it off makes later header
					// searches require the exact name again.
					this.parser.options.PrefixMatch = false;
					// The record size is the last member's offset plus its width. Example: UInt8,
					// UInt16 and UInt32 members put the last one at offset 32, so the depth is 32
					// + 32 = 64.
					KeyValuePair<uint, StructDefinition> last = record.Elements.LastOrDefault<KeyValuePair<uint, StructDefinition>>();
					if (last.Value != null)
					{
						record.Depth = last.Value.BitOffset + (uint)last.Value.Type.Depth;
					}
					if (!dictionary.Layouts.ContainsKey(definition.DataType))
					{
						dictionary.Layouts.Add(definition.DataType, record);
						return;
					}
				}
				else if (kind == ItemKind.Linked)
				{
					definition.DataType = Localization.Messages.pI() + index.ToString(Localization.Messages.RR());
					RecordType newRecord = new RecordType(dictionary);
					newRecord.Name = definition.DataType;
					RecordType record = newRecord;
					PageLayout layout = new PageLayout(dictionary);
					((LayoutItem)layout).Name = definition.DataType + Localization.Messages.eP();
					definition.DefaultValue = new DefaultValueDefinition();
					this.ReadSubIndexes(dictionary, definition, record, subCount);
					this.parser.options.PrefixMatch = false;
					// With fewer than two members nothing goes into dictionary.Layouts. The object
					// itself is already stored.
					if (record.Elements.Count < 2)
					{
						return;
					}
					// Members after the first are treated as an array of the last member's type.
					// Example: 5 members with a UInt16 last member give layout depth 16 × 4 = 64,
					// Tma 5 (the full count) and record depth 16 + 64 = 80.
					StructDefinition lastMember = record.Elements.Last<KeyValuePair<uint, StructDefinition>>().Value;
					this.AddPrimitiveType(dictionary, lastMember.Type.Name, lastMember.Type.Depth);
					layout.FamilyName = lastMember.TypeName;
					((LayoutItem)layout).Depth = (uint)((long)((ulong)lastMember.Type.Depth) * (long)(record.Elements.Count - 1));
					layout.PageSizes[0].Tma = (uint)record.Elements.Count;
					layout.PageSizes[0].Ima = 1u;
					record.Depth = 16u + layout.Depth;
					StructDefinition firstMember = record.Elements.First<KeyValuePair<uint, StructDefinition>>().Value;
					// The record is rebuilt with two entries: the first member at key 0, and a
					// member at offset 16 with sub-index 1, typed by the layout. The dropped
					// members remain only in the object's DefaultValue.SubItems.
					record.Elements.Clear();
					record.Elements.Add(0u, firstMember);
					StructDefinition countMember = new StructDefinition(record);
					countMember.Name = Localization.Messages.nL();
					countMember.SubIndex = new uint?(1u);
					countMember.TypeName = ((LayoutItem)layout).Name;
					countMember.BitOffset = 16u;
					record.Elements.Add(1u, countMember);
					// Both names are checked first, so the record and the layout are stored
					// together or not at all.
					if (!dictionary.Layouts.ContainsKey(record.Name) && !dictionary.Layouts.ContainsKey(((LayoutItem)layout).Name))
					{
						dictionary.Layouts.Add(record.Name, record);
						dictionary.Layouts.Add(((LayoutItem)layout).Name, layout);
					}
				}
			}
		}

		private string RegisterDataType(DictionaryDefinition dictionary, DataType dataType)
		{
			string typeName = FieldTypeExtensions.GetIndexedResourceKey(dataType, 0);
			this.AddPrimitiveType(dictionary, typeName, FieldTypeExtensions.GetBitSize(dataType, 0));
			return typeName;
		}

		/// <summary>
		/// The first registration of a name wins; a later call with another width leaves it
		/// unchanged.
		/// </summary>
		private void AddPrimitiveType(DictionaryDefinition dictionary, string typeName, uint bitSize)
		{
			if (!dictionary.Layouts.ContainsKey(typeName))
			{
				PrimitiveType primitive = new PrimitiveType(dictionary);
				primitive.Name = typeName;
				primitive.Depth = bitSize;
				dictionary.Layouts.Add(typeName, primitive);
			}
		}

		/// <summary>
		/// Each pass seeks the next header that starts with the index plus Rr(), searching from the
		/// cursor, and Advance then steps past it so the following pass finds the next one. The
		/// loop ends early, keeping the members read so far, when no header is found, when the
		/// header contains a backslash, when the sub-index text is not a byte, or when the name or
		/// the CM() type key is missing.
		/// </summary>
		private void ReadSubIndexes(DictionaryDefinition dictionary, ObjectDefinition definition, RecordType record, ushort count)
		{
			if (count == 0)
			{
				return;
			}
			this.parser.options.PrefixMatch = true;
			string prefix = definition.Index.ToString(Localization.Messages.RR()) + Localization.Messages.Rr();
			byte subIndex = 0;
			ushort value = 0;
			DataType previousType = DataType.None;
			for (int i = 0; i < (int)count; i++)
			{
				if (!this.parser.SeekLine(prefix))
				{
					break;
				}
				if (this.parser.state.Parts.Count != 1)
				{
					return;
				}
				Match match = ModuleBuilder.subIndexPattern.Match(this.parser.state.Parts[0]);
				// If the pattern does not match, subIndex keeps the previous member's value, which
				// is 0 for the first member.
				if (match.Success && !byte.TryParse(match.Groups[Localization.Messages.RS()].Value, out subIndex))
				{
					return;
				}
				this.parser.Advance();
				ParseState saved = this.parser.state.Clone();
				string memberName = Localization.Messages.N();
				if (!this.parser.TryReadString(null, Localization.Messages.RO(), ref memberName))
				{
					return;
				}
				this.parser.state = saved.Clone();
				if (!this.parser.TryReadUInt16(null, Localization.Messages.CM(), ref value))
				{
					return;
				}
				DataType memberType = (DataType)value;
				string sourceText = Localization.Messages.N();
				this.parser.state = saved.Clone();
				this.parser.TryReadString(null, Localization.Messages.RP(), ref sourceText);
				string defaultText = Localization.Messages.N();
				this.parser.state = saved.Clone();
				this.parser.TryReadString(null, Localization.Messages.Rp(), ref defaultText);
				ushort flags = 0;
				this.parser.state = saved.Clone();
				this.parser.TryReadUInt16(null, Localization.Messages.RQ(), ref flags);
				// Any member with nonzero flags sets PdoMapping on the parent object, not on the
				// member.
				if (flags != 0)
				{
					if (definition.Flags == null)
					{
						definition.Flags = new ObjectFlags();
					}
					definition.Flags.PdoMapping = new Encoding2?(Encoding2.Fourth);
				}
				SubItemDefinition marker = new SubItemDefinition(definition.DefaultValue);
				marker.Name = memberName;
				marker.DefaultValue = new DefaultValueDefinition();
				if (!string.IsNullOrEmpty(defaultText))
				{
					this.SetDefaultValue(marker.DefaultValue, memberType, defaultText);
				}
				definition.DefaultValue.SubItems.Add(marker);
				// The type is registered in the dictionary, while the member gets its own new
				// PrimitiveType with the same name and width.
				this.RegisterDataType(dictionary, memberType);
				StructDefinition member = new StructDefinition(record);
				member.SubIndex = new uint?((uint)subIndex);
				member.Name = memberName;
				member.TypeName = FieldTypeExtensions.GetIndexedResourceKey(memberType, 0);
				PrimitiveType primitive = new PrimitiveType(dictionary);
				primitive.Depth = FieldTypeExtensions.GetBitSize(memberType, 0);
				primitive.Name = FieldTypeExtensions.GetIndexedResourceKey(memberType, 0);
				member.Type = (LayoutItem)primitive;
				if (!string.IsNullOrEmpty(sourceText))
				{
					StructDefinition target = member;
					ObjectFlags info = new ObjectFlags();
					AccessRights detail = new AccessRights();
					detail.Access = FieldTypeExtensions.ResolveSource(Priority.First, sourceText);
					info.Access = detail;
					target.Flags = info;
				}
				// The first member is given no offset here. The second is always placed at 16,
				// whatever the first one's width, and each later member at the previous offset
				// plus the previous member's width. Example: UInt8, UInt16 and UInt32 give 16,
				// then 16 + 16 = 32.
				KeyValuePair<uint, StructDefinition> last = record.Elements.LastOrDefault<KeyValuePair<uint, StructDefinition>>();
				if (last.Value != null)
				{
					if (record.Elements.Count == 1)
					{
						member.BitOffset = 16u;
					}
					else
					{
						member.BitOffset = last.Value.BitOffset + FieldTypeExtensions.GetBitSize(previousType, 0);
					}
				}
				record.Elements.Add((uint)subIndex, member);
				// Remembers this width for the next member's offset.
				previousType = memberType;
			}
		}

		/// <summary>
		/// Returns true when a prefixed form was read into value, false when no prefix applies so
		/// the caller should try decimal, and null for null or empty text or for an invalid base-8
		/// text. A hex text that fails to parse is then checked for the S() prefix. The trim
		/// affects only the checks in this method; the caller's decimal parse sees the untrimmed
		/// text.
		/// </summary>
		private bool? TryParsePrefixed(string text, ref ulong value)
		{
			if (string.IsNullOrEmpty(text))
			{
				return default(bool?);
			}
			text = text.Trim();
			if (text.StartsWith(Localization.Messages.Rs()) && ulong.TryParse(text.Substring(2), NumberStyles.AllowHexSpecifier, null, out value))
			{
				return new bool?(true);
			}
			bool? result;
			try
			{
				if (text.StartsWith(Localization.Messages.S()))
				{
					value = Convert.ToUInt64(text, 8);
					result = new bool?(true);
				}
				else
				{
					result = new bool?(false);
				}
			}
			catch (Exception)
			{
				result = default(bool?);
			}
			return result;
		}

		/// <summary>
		/// Null or empty text, failed conversions and invalid decimal all give 0.
		/// </summary>
		private ulong ParseUnsigned(string text)
		{
			ulong result = 0UL;
			bool? parsed = this.TryParsePrefixed(text, ref result);
			if (parsed == null || parsed.GetValueOrDefault())
			{
				return result;
			}
			if (!ulong.TryParse(text, out result))
			{
				return 0UL;
			}
			return result;
		}

		/// <summary>
		/// Prefixed values are reinterpreted as signed, so hex FFFFFFFFFFFFFFFF gives -1. Failures
		/// give 0.
		/// </summary>
		private long ParseSigned(string text)
		{
			ulong value = 0UL;
			bool? parsed = this.TryParsePrefixed(text, ref value);
			if (parsed == null || parsed.GetValueOrDefault())
			{
				return (long)value;
			}
			long result;
			if (!long.TryParse(text, out result))
			{
				return 0L;
			}
			return result;
		}

		/// <summary>
		/// Nothing is set for empty text, or for None and the reserved codes. Signed values are
		/// stored as their unsigned bit pattern, so -5 becomes 18446744073709551611. Bool is read
		/// as an unsigned number.
		/// </summary>
		private void SetDefaultValue(DefaultValueDefinition target, DataType dataType, string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			switch (dataType)
			{
			case DataType.Int8:
			case DataType.Int16:
			case DataType.Int32:
			case DataType.Int24:
			case DataType.Int40:
			case DataType.Int48:
			case DataType.Int56:
			case DataType.Int64:
				target.DefaultNumber = new ulong?((ulong)this.ParseSigned(text));
				break;
			case DataType.Bool:
			case DataType.UInt8:
			case DataType.UInt16:
			case DataType.UInt32:
			case DataType.UInt24:
			case DataType.UInt40:
			case DataType.UInt48:
			case DataType.UInt56:
			case DataType.UInt64:
				target.DefaultNumber = new ulong?(this.ParseUnsigned(text));
				break;
			case DataType.Float32:
			case DataType.Float64:
			{
				double value;
				// Parsed with the current culture; on failure DefaultData stays unset.
				// BitConverter supplies the bytes in the machine's byte order: 4 for Float32 and 8
				// for Float64.
				if (double.TryParse(text, out value))
				{
					target.DefaultData = (dataType == DataType.Float32) ? BitConverter.GetBytes((float)value) : BitConverter.GetBytes(value);
				}
				break;
			}
			case DataType.Text:
				target.DefaultString = text;
				break;
			case DataType.FixedBytes:
			case DataType.FixedChars:
			case DataType.Bytes:
				target.DefaultData = EniFileWriter.DecodeBytes(text);
				break;
			}
		}

		/// <summary>
		/// Each object header is first searched from the cursor, so indexes listed in file order
		/// are found in one forward pass. A miss triggers one search of the whole text, and an
		/// index still not found is skipped. Advance then puts the cursor after the header, as
		/// ReadObject expects.
		/// </summary>
		private void ReadObjectList(DictionaryDefinition dictionary, string section)
		{
			this.parser.ResetState();
			IEnumerable<ushort> indexes = this.ReadIndexList(section);
			if (indexes == null)
			{
				return;
			}
			this.parser.ResetState();
			foreach (ushort index in indexes)
			{
				if (!this.parser.SeekLine(index.ToString(Localization.Messages.RR())))
				{
					this.parser.ResetState();
					if (!this.parser.SeekLine(index.ToString(Localization.Messages.RR())))
					{
						continue;
					}
				}
				this.parser.Advance();
				this.ReadObject(dictionary, index);
			}
		}

		/// <summary>
		/// Returns null if the section or its RT() count key is missing. Entries are keyed 1 to
		/// count in decimal and read without rewinding, so each must come after the previous one
		/// found. A missing, misplaced or out-of-range entry is skipped.
		/// </summary>
		private IEnumerable<ushort> ReadIndexList(string section)
		{
			if (!this.parser.SeekLine(section))
			{
				return null;
			}
			List<ushort> list = new List<ushort>();
			this.parser.Advance();
			ushort count = 0;
			if (!this.parser.TryReadUInt16(null, Localization.Messages.RT(), ref count))
			{
				return null;
			}
			for (int i = 1; i <= (int)count; i++)
			{
				ushort item = 0;
				if (this.parser.TryReadUInt16(null, i.ToString(), ref item))
				{
					list.Add(item);
				}
			}
			return list;
		}

		private static readonly Regex subIndexPattern = new Regex(Localization.Messages.Rt(), RegexOptions.Compiled | RegexOptions.CultureInvariant);

		private readonly ConfigParser parser;

		/// <summary>
		/// Codes read from the Ro() key; any other number can still be cast in.
		/// </summary>
		private enum ItemKind
		{
			Simple = 2,
			Repeated = 5,
			Indexed = 6,
			Nested = 7,
			Linked = 8,
			Cyclic = 9
		}

		/// <summary>
		/// Codes read from CM(). No member has the value 14 or 23, so such codes reach the default
		/// branches of the switches.
		/// </summary>
		internal enum DataType
		{
			None,
			Bool,
			Int8,
			Int16,
			Int32,
			UInt8,
			UInt16,
			UInt32,
			Float32,
			Text,
			FixedBytes,
			FixedChars,
			Reserved12,
			Reserved13,
			Bytes = 15,
			Int24,
			Float64 = 17,
			Int40,
			Int48 = 19,
			Int56,
			Int64 = 21,
			UInt24 = 22,
			UInt40 = 24,
			UInt48,
			UInt56 = 26,
			UInt64 = 27
		}
	}
}
