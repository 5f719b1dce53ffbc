/*
 * Six byte-backed values, 0 to 5, each stored in one byte.
 */
namespace EniImport
{
    internal enum ByteKind : byte
    {
        Zero = 0,
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5
    }
}
