/*
 * Seven ushort-backed codes with fixed, non-contiguous values from 1 to 135.
 */
namespace App.Outline
{
    internal enum FrameKind : ushort
    {
        First = 1,
        Second = 2,
        Third = 15,
        Fourth = 16,
        Fifth = 24,
        Sixth = 134,
        Seventh = 135
    }
}
