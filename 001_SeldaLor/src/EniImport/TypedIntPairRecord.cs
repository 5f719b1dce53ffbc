/*
 * Reads an IntPairRecord followed by one byte cast to ItemKind, nine bytes per Read call,
 * replacing any earlier pair and kind. An enum cast does not validate, so a byte with no named
 * ItemKind member is kept as it is.
 */
using App.Diagnostics;

namespace EniImport
{
    internal class TypedIntPairRecord
    {
        private IntPairRecord pair;
        public IntPairRecord GetPair() { return pair; }
        internal void SetPair(IntPairRecord value) { pair = value; }
        private ItemKind kind;
        public ItemKind GetKind() { return kind; }
        internal void SetKind(ItemKind value) { kind = value; }
        internal void Read(System.IO.BinaryReader reader)
        {
            SetPair(new IntPairRecord());
            GetPair().Read(reader);
            SetKind((ItemKind)reader.ReadByte());
        }

    }
}
