/*
 * Wraps one IntPairRecord read from a binary stream; each Read call creates a new record and
 * consumes eight bytes.
 */
namespace EniImport
{
    internal class IntPairWrapper
    {
        private IntPairRecord pair;
        public IntPairRecord GetPair() { return pair; }
        internal void SetPair(IntPairRecord value) { pair = value; }
        internal void Read(System.IO.BinaryReader reader)
        {
            SetPair(new IntPairRecord());
            GetPair().Read(reader);
        }
    }
}
