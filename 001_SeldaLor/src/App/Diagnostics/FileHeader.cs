/*
 * Holds one file's header values as plain get/set properties over private fields, with no
 * validation and no links between them.
 */
using System;
namespace App.Diagnostics
{
	internal class FileHeader
	{
		public uint Version
		{
			get { return version; }
			set { version = value; }
		}
		private uint version;

		public uint Flags
		{
			get { return flags; }
			set { flags = value; }
		}
		private uint flags;

		public uint Checksum
		{
			get { return checksum; }
			set { checksum = value; }
		}
		private uint checksum;

		/// <summary>
		/// Label and Comment stay null until set, since their string fields get no initial value.
		/// </summary>
		public string Label
		{
			get { return label; }
			set { label = value; }
		}
		private string label;

		/// <summary>
		/// Size and Offset are unsigned, so they can't hold negatives, and this class never checks
		/// that Offset plus Size stays within any bound.
		/// </summary>
		public uint Size
		{
			get { return size; }
			set { size = value; }
		}
		private uint size;

		public uint Offset
		{
			get { return offset; }
			set { offset = value; }
		}
		private uint offset;

		public string Comment
		{
			get { return comment; }
			set { comment = value; }
		}
		private string comment;

		public bool IsCompressed
		{
			get { return isCompressed; }
			set { isCompressed = value; }
		}
		private bool isCompressed;

		public bool IsEncrypted
		{
			get { return isEncrypted; }
			set { isEncrypted = value; }
		}
		private bool isEncrypted;
	}
}
