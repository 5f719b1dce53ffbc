/*
 * Four ordinal values, 0 to 3, named only by their position.
 */
namespace App.Engine.Codec
{
    internal enum Encoding2
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3
    }
}
