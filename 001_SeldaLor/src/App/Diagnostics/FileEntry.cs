using System;
using System.Xml;
using System.Xml.XPath;
using Localization;
using Topology;
using App.Engine.Codec;
namespace App.Diagnostics
{
	/// <summary>
	/// One file record with an id, name, path and kind; only id, name and path go to XML, Kind is
	/// not written or read here.
	/// </summary>
	internal class FileEntry
	{
		public uint Id
		{
			get { return id; }
			set { id = value; }
		}
		private uint id;

		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		private string name;

		public string Path
		{
			get { return path; }
			set { path = value; }
		}
		private string path;

		public Category2 Kind
		{
			get { return kind; }
			set { kind = value; }
		}
		private Category2 kind;

		/// <summary>
		/// Writes this file entry as XML.
		/// </summary>
		/// <param name="overrideRootPath">If <code>true</code>, takes the filename without the root path and sets it as relative.</param>
		public void WriteXml(XmlWriter writer, bool overrideRootPath = false)
		{
			writer.WriteStartElement(Messages.IdTag());
			{
				writer.WriteStartElement(Messages.NameElement());
				{
					writer.WriteAttributeString(Messages.IdTag(), Messages.EmptyString(), this.Id.ToString());
					// A null Name or Path is written as Messages.EmptyString() so the element is
					// still emitted.
					writer.WriteValue(this.Name ?? Messages.EmptyString());
				}
				writer.WriteEndElement();

				// Writing with overrideRootPath reassigns Path to the bare file name, so the entry
				// stays changed after the call, not just in the output.
				if (overrideRootPath && !String.IsNullOrEmpty(this.Path) && System.IO.Path.IsPathRooted(this.Path)) {
					Path = System.IO.Path.GetFileName(this.Path);
				}

				writer.WriteElementString(Messages.PathElement(), this.Path ?? Messages.EmptyString());
			}
			writer.WriteEndElement();
		}

		public void ReadXml(EsiContext context, XPathNavigator navigator)
		{
			XPathNavigator node = navigator.SelectSingleNode(Messages.NameElement());
			if(node == null) {
				// Without the name element nothing else is read, so Path also keeps its previous
				// value.
				EniFileWriter.ReportError(context, navigator, Messages.NameElementMissing());
				return;
			} else {
				string idText = node.GetAttribute(Messages.IdTag(), Messages.EmptyString());
				// The attribute lookup gives an empty string when the attribute is absent, so an
				// empty value counts as missing; Id then keeps its previous value.
				if(idText == String.Empty) {
					EniFileWriter.ReportError(context, node, Messages.IdAttributeMissing());
				} else {
					Id = EniFileWriter.ParseUInt(idText, context, node);
				}
				// Name is taken even when the id was missing or failed to parse, so one error does
				// not discard the name.
				Name = node.Value;
			}

			node = navigator.SelectSingleNode(Messages.PathElement());
			if(node == null) {
				EniFileWriter.ReportError(context, navigator, Messages.PathElementMissing());
				return;
			} else {
				// The writer gives a missing path as Messages.EmptyString().
				Path = node.Value.Equals(Messages.EmptyString()) ? null : node.Value;
			}
		}
	}

	/// <summary>
	/// Extension class for XML related actions on ModeCode.
	/// </summary>
	internal static class FileKindExtensions
	{
		/// <summary>
		/// Gets the string representation of this mode code.
		/// </summary>
		public static string ToName(this ModeCode mode)
		{
			switch (mode) {
				case ModeCode.Mode1:
					return Messages.Mode1Name();
				case ModeCode.Mode2:
					return Messages.Mode2Name();
				case ModeCode.Mode3:
					return Messages.Mode3Name();
				case ModeCode.Mode4:
					return Messages.Mode4Name();
				default:
					return Messages.UnknownName();
			}
		}

		/// <summary>
		/// Gets the mode code from a string.
		/// </summary>
		public static ModeCode Parse(this ModeCode mode, string text)
		{
			// Text that matches no known name yields Mode0, which ToName then writes as the
			// unknown name, so it does not round-trip.
			ModeCode result = ModeCode.Mode0;
			if (text == Messages.Mode1Name()) {
				result = ModeCode.Mode1;
			} else if (text == Messages.Mode2Name()) {
				result = ModeCode.Mode2;
			} else if (text == Messages.Mode3Name()) {
				result = ModeCode.Mode3;
			} else if (text == Messages.Mode4Name()) {
				result = ModeCode.Mode4;
			}
			return result;
		}
	}

	/// <summary>
	/// Extension class for XML related actions on FlagKind.
	/// </summary>
	internal static class ExportModeExtensions
	{
		/// <summary>
		/// Gets the string representation of this flag kind.
		/// </summary>
		public static string ToName(this FlagKind flag)
		{
			switch (flag) {
				case FlagKind.Flag0:
					return Messages.Flag0Name();
				case FlagKind.Flag1:
					return Messages.Flag1Name();
				default:
					return Messages.UnknownName();
			}
		}

		/// <summary>
		/// Gets the flag kind from a string.
		/// </summary>
		public static FlagKind Parse(this FlagKind flag, string text)
		{
			// Unmatched text falls back to Flag0, so a bad value reads back as Flag0 rather than
			// failing.
			FlagKind result = FlagKind.Flag0;

			if (text == Messages.Flag0Name()) {
				result = FlagKind.Flag0;
			} else if (text == Messages.Flag1Name()) {
				result = FlagKind.Flag1;
			}

			return result;
		}
	}
}
