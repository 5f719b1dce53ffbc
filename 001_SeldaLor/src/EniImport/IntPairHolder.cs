/*
 * Holds one IntPairRecord filled from a binary stream; Read replaces any earlier record with a
 * fresh one before reading.
 */
namespace EniImport
{
    internal class IntPairHolder
    {
        private IntPairRecord inner;
        public IntPairRecord GetInner() { return inner; }
        internal void SetInner(IntPairRecord value) { inner = value; }
        internal void Read(System.IO.BinaryReader reader)
        {
            SetInner(new IntPairRecord());
            GetInner().Read(reader);
        }
    }
}
