/*
 * Two 32-bit integers read in order, first then second, as little-endian values by
 * BinaryReader.ReadInt32, consuming eight bytes per Read call.
 */
namespace EniImport
{
    internal class IntPairRecord
    {
        private int first;
        public int GetFirst() { return first; }
        internal void SetFirst(int value) { first = value; }
        private int second;
        public int GetSecond() { return second; }
        internal void SetSecond(int value) { second = value; }
        internal void Read(System.IO.BinaryReader reader)
        {
            SetFirst(reader.ReadInt32());
            SetSecond(reader.ReadInt32());
        }
    }
}
