/*
 * Decodes one binary record from a reader into its properties, whose setters are internal so only
 * this assembly fills them. Read consumes, in order, an int32 id, a one-byte kind, an int32 count,
 * that many int32 values, a second int32 array of the same length for some kinds, then a one-byte
 * tag that picks at most one trailing field. Fields the tag or kind does not select are not
 * assigned by Read.
 */
namespace EniImport
{
    using App.Diagnostics;
    internal class DataRecord
    {
        private int id;
        private ByteKind kind;
        private int itemCount;
        private int[] values;
        private int[] extras;
        private X payload;
        private ItemKind smallValue;
        private string label;
        private y nested;
        public System.Int32 Id {
            get { return this.id; }
            internal set { this.id = value; }
        }
        public ByteKind Kind {
            get { return this.kind; }
            internal set { this.kind = value; }
        }
        public System.Int32 ItemCount {
            get { return this.itemCount; }
            internal set { this.itemCount = value; }
        }
        public System.Int32[] Values {
            get { return this.values; }
            internal set { this.values = value; }
        }
        public System.Int32[] Extras {
            get { return this.extras; }
            internal set { this.extras = value; }
        }
        public X Payload {
            get { return this.payload; }
            internal set { this.payload = value; }
        }
        public ItemKind SmallValue {
            get { return this.smallValue; }
            internal set { this.smallValue = value; }
        }
        public System.String Label {
            get { return this.label; }
            internal set { this.label = value; }
        }
        public y Nested {
            get { return this.nested; }
            internal set { this.nested = value; }
        }
        internal void Read(System.IO.BinaryReader reader) {
            this.Id = reader.ReadInt32();
            this.Kind = (ByteKind) reader.ReadByte();
            this.ItemCount = reader.ReadInt32();
            // A negative count is rejected before any array is allocated.
            if (this.ItemCount < 0) {
                throw new System.IO.InvalidDataException();
            }
            System.IO.Stream stream = reader.BaseStream;
            // On seekable streams, a count the remaining bytes cannot hold fails early: with 10
            // bytes left, 10 / 4 = 2, so a count of 3 throws. Only the Values array is counted
            // here, not Extras or the trailing tag.
            if (stream.CanSeek && this.ItemCount > (stream.Length - stream.Position) / sizeof(System.Int32)) {
                throw new System.IO.EndOfStreamException();
            }
            this.Values = new System.Int32[this.ItemCount];
            System.Int32 i;
            i = 0;
            while (i < this.ItemCount) {
                this.Values[i] = reader.ReadInt32();
                ++i;
            }
            // Only kinds Three, Four and Five carry the second array; for other kinds Extras is
            // left unassigned.
            if (this.Kind == ByteKind.Three || (this.Kind == ByteKind.Four || this.Kind == ByteKind.Five)) {
                this.Extras = new System.Int32[this.ItemCount];
                System.Int32 j;
                j = 0;
                while (j < this.ItemCount) {
                    this.Extras[j] = reader.ReadInt32();
                    ++j;
                }
            }
            this.Payload = (X) reader.ReadByte();
            // A tag of zero and X.d both read one more byte; a tag matching none of the branches
            // reads nothing further.
            if ((System.Byte) this.Payload == 0 || this.Payload == X.d) {
                this.SmallValue = (ItemKind) reader.ReadByte();
            } else if (this.Payload == X.b) {
                // Reads a length-prefixed string in the reader's encoding.
                this.Label = reader.ReadString();
            } else if (this.Payload == X.C) {
                this.Nested = new y();
                // The nested object reads from the same reader, continuing at the current
                // position.
                this.Nested.A(reader);
            }
        }
    }
}
