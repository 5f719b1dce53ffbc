/*
 * Section is a list of Grid objects carrying optional numeric, flag and kind attributes that it
 * reads from and writes back to one XML element. FromXml reads the attributes first, then imports
 * child grids (handing itself to Grid.Import as the parent), then tag entries, then size specs.
 * WriteXml writes them back in the same order. The nullable backing fields record whether an
 * attribute was present, while the getters supply defaults for Start, End, Size and Offset.
 * FindSegment numbers segments by expanding each grid by its Quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Topology;
using Messages = Localization.Messages;

namespace App.Engine.Codec {
	internal class Section : List<Grid> {
		private uint? _Start;
		public uint Start {
			get { return _Start ?? 0; }
			set { _Start = value; }
		}
		private uint? _End;
		public uint End {
			get { return _End ?? 0; }
			set { _End = value; }
		}
		/// <summary>
		/// The getter reports 16 when unset, but WriteXml passes this backing field, so the writer
		/// gets null rather than 16 for a section that never had a size.
		/// </summary>
		private uint? _Size;
		public uint Size {
			get { return _Size ?? 16; }
			set { _Size = value; }
		}
		private uint? _Offset;
		public uint Offset {
			get { return _Offset ?? 0; }
			set { _Offset = value; }
		}
		private uint? _Minimum;
		public uint? Minimum {
			get { return _Minimum; }
			set { _Minimum = value; }
		}
		private uint? _Maximum;
		public uint? Maximum {
			get { return _Maximum; }
			set { _Maximum = value; }
		}
		private bool _IsLocked;
		public bool IsLocked {
			get { return _IsLocked; }
			set { _IsLocked = value; }
		}
		private bool? _Enabled;
		public bool? Enabled {
			get { return _Enabled; }
			set { _Enabled = value; }
		}
		private BlockKind _Kind;
		public BlockKind Kind {
			get { return _Kind; }
			set { _Kind = value; }
		}
		private List<SizeSpec> _Items;
		public List<SizeSpec> Items {
			get { return _Items; }
			set { _Items = value; }
		}
		private List<GridEntry> _Tags;
		public List<GridEntry> Tags {
			get { return _Tags; }
			set { _Tags = value; }
		}

		/// <summary>
		/// Returns null for a null navigator. XPathNavigator.GetAttribute yields an empty string
		/// for a missing attribute, so each absent attribute leaves its property unset and its
		/// getter default in effect.
		/// </summary>
		public static Section FromXml(EsiContext context, XPathNavigator xpNav) {
			if (xpNav == null) { return null; }
			Section section = new Section();
			string minimumString = xpNav.GetAttribute(Messages.MinimumAttribute(), Messages.Namespace());
			if (minimumString != string.Empty) {
				section.Minimum = EniFileWriter.ReadUInt(minimumString, context, xpNav);
				// A parsed value equal to uint.MaxValue is still stored; the only effect is the
				// warning.
				if (section.Minimum == uint.MaxValue) {
					EniFileWriter.ReportWarning(context, xpNav, Messages.MinimumWarning());
				}
			}
			string maximumString = xpNav.GetAttribute(Messages.MaximumAttribute(), Messages.Namespace());
			if (maximumString != string.Empty) {
				section.Maximum = EniFileWriter.ReadUInt(maximumString, context, xpNav);
				if (section.Maximum == uint.MaxValue) {
					EniFileWriter.ReportWarning(context, xpNav, Messages.MaximumWarning());
				}
			}
			string startString = xpNav.GetAttribute(Messages.StartAttribute(), Messages.Namespace());
			if (startString != string.Empty) {
				section.Start = EniFileWriter.ReadUInt(startString, context, xpNav);
				if (section.Start == uint.MaxValue) {
					EniFileWriter.ReportWarning(context, xpNav, Messages.StartWarning());
				}
			}
			string endString = xpNav.GetAttribute(Messages.EndAttribute(), Messages.Namespace());
			if (endString != string.Empty) {
				section.End = EniFileWriter.ReadUInt(endString, context, xpNav);
				if (section.End == uint.MaxValue) {
					EniFileWriter.ReportWarning(context, xpNav, Messages.EndWarning());
				}
			}
			string sizeString = xpNav.GetAttribute(Messages.SizeAttribute(), Messages.Namespace());
			if (sizeString != string.Empty) {
				section.Size = EniFileWriter.ReadUInt(sizeString, context, xpNav);
				if (section.Size == uint.MaxValue) {
					EniFileWriter.ReportWarning(context, xpNav, Messages.SizeWarning());
				}
			}
			string offsetString = xpNav.GetAttribute(Messages.OffsetAttribute(), Messages.Namespace());
			if (offsetString != string.Empty) {
				section.Offset = EniFileWriter.ReadUInt(offsetString, context, xpNav);
				if (section.Offset == uint.MaxValue) {
					EniFileWriter.ReportWarning(context, xpNav, Messages.OffsetWarning());
				}
			}
			string lockedString = xpNav.GetAttribute(Messages.IsLockedAttribute(), Messages.Namespace());
			if (lockedString != string.Empty) {
				// IsLocked is a plain bool, so it stays false unless the attribute is present.
				section.IsLocked = EniFileWriter.ReadBool(context, lockedString);
			}
			string enabledString = xpNav.GetAttribute(Messages.EnabledAttribute(), Messages.Namespace());
			if (enabledString != string.Empty) {
				section.Enabled = EniFileWriter.ReadBool(context, enabledString);
			}
			string kindString = xpNav.GetAttribute(Messages.KindAttribute(), Messages.Namespace());
			if (kindString != string.Empty) {
				// Only Block1, Block4 and Block5 are kept. Any other result, including a label
				// that parses to Block0, is reset to Block0 with a warning.
				section.Kind = KindExtensions.ParseLabel(BlockKind.Block0, kindString);
				if (!new[] { BlockKind.Block1, BlockKind.Block4, BlockKind.Block5 }.Contains(section.Kind)) {
					section.Kind = BlockKind.Block0;
					EniFileWriter.ReportWarning(context, xpNav, Messages.KindWarning());
				}
			}
			// Grids are imported while Tags and Items are still null, so Grid.Import sees the
			// parsed attributes of its parent section but no tags or size specs yet.
			XPathNodeIterator gridNav = xpNav.Select(Messages.GridPath());
			while (gridNav.MoveNext()) {
				Grid grid = Grid.Import(context, gridNav.Current, section);
				section.Add(grid);
			}
			// Tags and Items are only assigned here. WriteXml enumerates both, so a Section built
			// any other way needs them set before writing.
			section.Tags = new List<GridEntry>();
			XPathNodeIterator entryNav = xpNav.Select(Messages.GridEntryPath());
			while (entryNav.MoveNext()) {
				GridEntry entry = GridEntry.Import(context, entryNav.Current);
				section.Tags.Add(entry);
			}
			section.Items = new List<SizeSpec>();
			XPathNodeIterator sizeSpecNav = xpNav.Select(Messages.SizeSpecPath());
			while (sizeSpecNav.MoveNext()) {
				SizeSpec sizeSpec = SizeSpec.Read(context, sizeSpecNav.Current);
				section.Items.Add(sizeSpec);
			}
			return section;
		}
		public void WriteXml(XmlWriter xmlWriter) {
			xmlWriter.WriteStartElement(Messages.XPathFilters());
			EniFileWriter.WriteAttribute(xmlWriter, Messages.MinimumAttribute(), Minimum);
			EniFileWriter.WriteAttribute(xmlWriter, Messages.MaximumAttribute(), Maximum);
			EniFileWriter.WriteAttribute(xmlWriter, Messages.StartAttribute(), _Start);
			EniFileWriter.WriteAttribute(xmlWriter, Messages.EndAttribute(), _End);
			EniFileWriter.WriteAttribute(xmlWriter, Messages.SizeAttribute(), _Size);
			EniFileWriter.WriteAttribute(xmlWriter, Messages.OffsetAttribute(), _Offset);
			// The cast always hands the writer a value, so false is passed as well as true.
			EniFileWriter.WriteAttribute(xmlWriter, Messages.IsLockedAttribute(), (bool?)IsLocked);
			EniFileWriter.WriteAttributeValue(xmlWriter, Messages.EnabledAttribute(), Enabled);
			// Block0 is the fallback FromXml uses, so omitting it here keeps a round trip stable.
			if (Kind != BlockKind.Block0) {
				xmlWriter.WriteAttributeString(Messages.KindAttribute(), KindExtensions.ToLabel(Kind));
			}
			foreach (Grid grid in this) {
				grid.Export(xmlWriter);
			}
			foreach (GridEntry entry in Tags) {
				entry.Export(xmlWriter);
			}
			foreach (SizeSpec sizeSpec in Items) {
				sizeSpec.Write(xmlWriter);
			}
			xmlWriter.WriteEndElement();
		}
		/// <summary>
		/// Segment numbers start at 1 and run across grids in list order, each grid covering
		/// Quantity numbers. With quantities 2 and 3, numbers 1 and 2 give the first grid, 3 to 5
		/// the second, and 0 or 6 give null.
		/// </summary>
		public Grid FindSegment(uint segmentNumber) {
			uint count = 1;
			foreach (Grid grid in this) {
				for (uint i = 0; i < grid.Quantity; i++) {
					// The comparison uses count before the post-increment, so the first step
					// checks 1 against segmentNumber.
					if (count++ == segmentNumber) {
						return grid;
					}
				}
			}
			return null;
		}
	}
}
