using System;
using System.Text;
using System.Collections.Generic;
using App.Engine;
using App.Engine.Codec;
using Localization;

namespace App.Outline
{
    internal class Folder
    {

        /// <summary>
        /// Keyed by uint and kept sorted, so enumerating Entries yields records in ascending key
        /// order regardless of insertion order.
        /// </summary>
        public SortedDictionary<uint, FileRecord> Entries { get; private set; }

        internal CoreSession Source { get; set; }

        internal uint Id { get; private set; }

        internal DictionaryDefinition Options { get; private set; }

        internal Folder(CoreSession session, uint id, DictionaryDefinition options)
        {
            this.Entries = new SortedDictionary<uint, FileRecord>();
            this.Source = session;
            this.Id = id;
            this.Options = options;
        }

        /// <summary>
        /// The base version does nothing; overrides decide what state to clear.
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// The base version leaves Entries untouched and reports false whatever the key or force
        /// flag.
        /// </summary>
        public virtual bool Remove(uint key, bool force)
        {
            return false;
        }

    }

    internal class FileRecord
    {

        /// <summary>
        /// Back-reference to the owning folder, set from the constructor argument.
        /// </summary>
        internal Folder Folder { get; set; }

        public uint Key { get; set; }

        public string Name { get; set; }

        public uint Size { get; set; }

        public uint Checksum { get; set; }

        public bool IsCompressed { get; set; }

        public bool IsEncrypted { get; set; }

        /// <summary>
        /// Sorted by uint key, like Folder.Entries, so segments enumerate in ascending key order.
        /// </summary>
        public SortedDictionary<uint, Segment> Segments { get; private set; }

        public FileRecord(Folder folder)
        {
            this.Folder = folder;
            this.Segments = new SortedDictionary<uint, Segment>();
        }

        public override string ToString()
        {
            // Formats key, name and the current number of segments into the localized template.
            return string.Format(Messages.HN(), this.Key, this.Name, this.Segments.Count);
        }

        public virtual void Validate()
        {
        }
    }

    internal class Segment
    {

        public uint Offset { get; set; }

        public string Description { get; set; }

        public uint Length { get; set; }

        public LabelList Labels { get; set; }

        public uint Alignment { get; set; }

        public PropertyValue Header { get; protected set; }

        public Nullable<uint> OptionalId { get; set; }

        public FileFlags Flags { get; protected set; }

        /// <summary>
        /// Header and Flags are created here and have protected setters, so outside code always
        /// sees them non-null after construction.
        /// </summary>
        public Segment()
        {
            this.Header = new PropertyValue();
            this.Flags = new FileFlags();
        }

        public override string ToString()
        {
            return this.Description;
        }

        public virtual bool IsValid()
        {
            return false;
        }

        /// <summary>
        /// The base version fills both outputs with defaults and returns false, so callers must
        /// check the result before using value or text.
        /// </summary>
        public virtual bool TryRead(out uint value, out string text)
        {
            value = 0u;
            text = Messages.N();
            return false;
        }

        /// <summary>
        /// Null or empty input returns the localized default without decoding.
        /// </summary>
        public virtual string ReadText(byte[] bytes, bool isUnicode)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return Messages.N();
            }
            // UTF-16 bytes are re-encoded as UTF-8 so the ASCII decode below sees single-byte
            // characters; for example 68 00 69 00 00 00 becomes 68 69 00.
            if (isUnicode)
            {
                var unicode = Encoding.Unicode;
                var utf8 = Encoding.UTF8;
                bytes = Encoding.Convert(unicode, utf8, bytes);
            }
            // ASCIIEncoding turns any byte above 0x7F into '?', so non-ASCII characters do not
            // survive this decode.
            var text = new ASCIIEncoding().GetString(bytes);
            // Cuts at the first NUL, so the trailing padding or later data in a fixed-size buffer
            // is dropped; "hi\0x" yields "hi".
            if (text.IndexOf('\0') != -1)
            {
                return text.Substring(0, text.IndexOf('\0'));
            }
            return text;
        }

    }
    internal class FileFlags
    {

        public bool IsHidden { get; set; }

        public bool IsReadOnly { get; set; }

        public DateStamp Created { get; set; }

        public DateStamp Modified { get; set; }

        public DateStamp Accessed { get; set; }

        public Nullable<bool> IsArchived { get; set; }

        public Nullable<bool> IsTemporary { get; set; }

        public override string ToString()
        {
            // Builds the text in order: hidden marker, read-only marker, then the created,
            // modified and accessed stamps, with separators between them.
            var ac = Messages.N() + (this.IsHidden ? Messages.nN() : Messages.nm());
            var ad = ac + (this.IsReadOnly ? Messages.nn() : Messages.nm());
            var ae = ad + Messages.nO();
            var ab = ae + CategoryExtensions.ToLabel(this.Created) + Messages.BV();
            var aa = ab + CategoryExtensions.ToLabel(this.Modified) + Messages.BV();
            return aa + CategoryExtensions.ToLabel(this.Accessed) + Messages.no();
        }
    }

    internal class Label
    {

        public string Text { get; set; }

        public int Number { get; set; }

        public override string ToString()
        {
            return this.Text;
        }
    }

    internal class LabelList
    {
        public List<Label> Items { get; set; }

        /// <summary>
        /// Items starts as an empty list, never null, so callers can add labels at once.
        /// </summary>
        public LabelList()
        {
            this.Items = new List<Label>();
        }
    }
}
