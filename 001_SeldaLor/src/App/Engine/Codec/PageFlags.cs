/*
 * One, Two and Four are single bits, so 1 | 4 = 5 matches no member; Negative is -1.
 */
namespace App.Engine.Codec
{
    internal enum PageFlags
    {
        Negative = -1,
        Zero = 0,
        One = 1,
        Two = 2,
        Four = 4
    }
}
