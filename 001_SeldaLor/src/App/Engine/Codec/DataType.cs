/*
 * Seven ordinal values, 0 to 6, named only by their position.
 */
namespace App.Engine.Codec
{
    internal enum DataType
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
        Fifth = 4,
        Sixth = 5,
        Seventh = 6
    }
}
