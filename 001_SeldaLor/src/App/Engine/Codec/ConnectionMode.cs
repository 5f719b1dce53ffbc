/*
 * Three ordinal values, 0 to 2, named only by position; First is the default.
 */
namespace App.Engine.Codec
{
    internal enum ConnectionMode
    {
        First = 0,
        Second = 1,
        Third = 2
    }
}
